using HybridStore.API;
using HybridStore.Server.HsLocation;
using Pam.Archive;
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace HybridStore.Server.Tests.Locations
{
    /// <summary>
    /// Content, checksums and a temp folder for the location tests; locations are set up as
    /// HybridStoreServer does it: Init with the settings XML and the common settings.
    /// </summary>
    public abstract class LocationTestData : IDisposable
    {
        protected static readonly byte[] Content = Encoding.UTF8.GetBytes("HybridStore location test content. " + new string('x', 600) + " end");
        protected static readonly string ContentMd5 = Md5(Content);
        protected readonly string Root = Directory.CreateTempSubdirectory("hs-loc-").FullName;

        protected static string Md5(byte[] data) => new Md5Value(MD5.HashData(data)).AsString;

        protected T Init<T, TSettings>(T location, TSettings settings) where T : IHybridStoreLocation where TSettings : class
        {
            location.Init("loc", Utils.WriteXmlData(settings), new CommonSettings(Path.Combine(Root, "read"), Path.Combine(Root, "write")));
            return location;
        }

        protected static string Write(IHybridStoreLocation location, DateTime retention, string name = "doc.txt") =>
            location.WriteFile(new MemoryStream(Content), name, ContentMd5, Content.Length, retention);

        protected static byte[] ReadAll(Stream stream)
        {
            using (stream)
            {
                var copy = new MemoryStream();
                stream.CopyTo(copy);
                return copy.ToArray();
            }
        }

        public virtual void Dispose()
        {
            foreach (var file in Directory.GetFiles(Root, "*", SearchOption.AllDirectories))
                File.SetAttributes(file, FileAttributes.Normal);
            Directory.Delete(Root, true);
        }
    }
}
