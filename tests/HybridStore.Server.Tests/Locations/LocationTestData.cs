/*
 * Shared fixture for the location tests: fixed content with its checksum, a past retention date,
 * and a fresh temp folder for each test instance. Init hands a location its settings as XML
 * through Utils.WriteXmlData, along with CommonSettings that point at "read" and "write" below
 * Root. Write stores Content under a name and returns the location's id, and ReadAll drains and
 * disposes a returned stream. LocationReadTests runs the same read checks on whatever
 * CreateLocation builds, and Dispose removes the folder after each test.
 */
using HybridStore.API;
using HybridStore.Server.HsLocation;
using Pam.Archive;
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Xunit;

namespace HybridStore.Server.Tests.Locations
{
    /// <summary>
    /// Content, checksums and a temp folder for the location tests; locations are set up as
    /// HybridStoreServer does it: Init with the settings XML and the common settings.
    /// </summary>
    public abstract class LocationTestData : IDisposable
    {
        /// <summary>
        /// Tests compare whole byte arrays, so every read must return exactly these bytes.
        /// </summary>
        protected static readonly byte[] Content = Encoding.UTF8.GetBytes("HybridStore location test content. " + new string('x', 600) + " end");
        /// <summary>
        /// The hex string in the Md5Value.AsString form, which is the form the locations are given
        /// as a checksum.
        /// </summary>
        protected static readonly string ContentMd5 = Md5(Content);
        /// <summary>
        /// One day back, so files written with it are not protected by retention and can be deleted
        /// or changed.
        /// </summary>
        protected static readonly DateTime Past = DateTime.UtcNow.AddDays(-1);
        /// <summary>
        /// xUnit creates a new class instance for each test, so each test gets its own folder.
        /// </summary>
        protected readonly string Root = Directory.CreateTempSubdirectory("hs-loc-").FullName;

        internal static string Md5(byte[] data) => new Md5Value(MD5.HashData(data)).AsString;

        protected T Init<T, TSettings>(T location, TSettings settings) where T : IHybridStoreLocation where TSettings : class
        {
            // Settings travel as XML, as the server passes them, and the read and write temp
            // folders stay inside Root so Dispose cleans them up.
            location.Init("loc", Utils.WriteXmlData(settings), new CommonSettings(Path.Combine(Root, "read"), Path.Combine(Root, "write")));
            return location;
        }

        /// <summary>
        /// Size and checksum always match Content. The returned id is what the tests pass on to
        /// read, verify and delete.
        /// </summary>
        protected static string Write(IHybridStoreLocation location, DateTime retention, string name = "doc.txt") =>
            location.WriteFile(new MemoryStream(Content), name, ContentMd5, Content.Length, retention);

        internal static byte[] ReadAll(Stream stream)
        {
            // The using block disposes the source stream even when copying fails, which some tests
            // check through CanRead.
            using (stream)
            {
                var copy = new MemoryStream();
                stream.CopyTo(copy);
                return copy.ToArray();
            }
        }

        public virtual void Dispose()
        {
            // Read-only attributes would stop the recursive delete, so every file is set back to
            // Normal first.
            foreach (var file in Directory.GetFiles(Root, "*", SearchOption.AllDirectories))
                File.SetAttributes(file, FileAttributes.Normal);
            Directory.Delete(Root, true);
        }
    }

    /// <summary>
    /// Read and range read, which the file path and S3 locations serve alike.
    /// </summary>
    public abstract class LocationReadTests : LocationTestData
    {
        /// <summary>
        /// Each derived class supplies a location ready to write and read.
        /// </summary>
        protected abstract IHybridStoreLocation CreateLocation();

        [Fact]
        public void Read_ReturnsTheContent()
        {
            using var location = CreateLocation();
            var id = Write(location, Past);

            Assert.Equal(Content, ReadAll(location.ReadFile(id, ContentMd5)));
        }

        [Fact]
        public void ReadRange_ReturnsThePart()
        {
            using var location = CreateLocation();
            var id = Write(location, Past);

            // Position 5 and length 10 give bytes 5 to 14 of Content.
            Assert.Equal(Content.Skip(5).Take(10).ToArray(), ReadAll(location.ReadFileRange(id, ContentMd5, 5, 10)));
        }
    }
}
