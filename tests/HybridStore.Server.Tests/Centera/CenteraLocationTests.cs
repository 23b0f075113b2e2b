/*
 * Tests CenteraLocation against a pool kept in a temporary folder. Each test opens a location on
 * its own node folder, writes random content with its MD5 and a retention time, and checks
 * reading, ranges, verification, deletion under retention, retention changes, embedded blobs and
 * pool errors. The constructor creates the folder tree and Dispose removes it; xUnit makes a new
 * instance for each test, so no two tests share files.
 */
using HybridStore.API;
using HybridStore.API.HsLocation;
using HybridStore.Server.HsLocation;
using System;
using System.IO;
using System.Linq;
using Xunit;
using static HybridStore.Server.Tests.Locations.LocationTestData;

namespace HybridStore.Server.Tests.Centera
{
    /// <summary>
    /// CenteraLocation through the Centera stand-in: the pool is a temporary folder.
    /// </summary>
    public class CenteraLocationTests : IDisposable
    {
        /// <summary>
        /// A new GUID for each instance, so no test sees another test's clips.
        /// </summary>
        private readonly string root = Path.Combine(Path.GetTempPath(), "centera-" + Guid.NewGuid().ToString("N"));
        private readonly string node;

        public CenteraLocationTests()
        {
            node = Path.Combine(root, "node1");
            Directory.CreateDirectory(node);
        }

        public void Dispose()
        {
            Directory.Delete(root, true);
        }

        /// <summary>
        /// Uses node as the only address unless addresses are given; Init receives the settings as
        /// XML and root for both common folders, and EmbeddedBlobs is the size limit below which
        /// blob data stays in the clip.
        /// </summary>
        private CenteraLocation Open(int embeddedBlobs = 0, string authentication = null, params string[] addresses)
        {
            var settings = new CenteraLocationSettings
            {
                Addresses = addresses.Length > 0 ? addresses : new[] { node },
                Authentication = authentication,
                EmbeddedBlobs = embeddedBlobs,
                MaxMemStream = 1024,
            };
            var location = new CenteraLocation();
            location.Init("centera", Utils.WriteXmlData(settings), new CommonSettings(root, root));
            return location;
        }

        private static byte[] Content(int size)
        {
            var data = new byte[size];
            // Seeded with the size, so equal sizes give equal bytes and different sizes give
            // different bytes.
            new Random(size).NextBytes(data);
            return data;
        }

        private static string Write(CenteraLocation location, byte[] data, DateTime retention)
        {
            return location.WriteFile(new MemoryStream(data), "file.bin", Md5(data), data.Length, retention);
        }

        [Fact]
        public void WriteFile_ThenReadFile_GivesTheContentBack()
        {
            using var location = Open();
            var data = Content(5000);

            string clipId = Write(location, data, DateTime.UtcNow);

            // ReadFile gets the MD5 to check the content against.
            Assert.Equal(data, ReadAll(location.ReadFile(clipId, Md5(data))));
        }

        [Fact]
        public void ReadFileRange_GivesThePart()
        {
            using var location = Open();
            var data = Content(3000);
            string clipId = Write(location, data, DateTime.UtcNow);

            // Offset 1000 and length 1500 select bytes 1000 to 2499; null passes no checksum.
            Assert.Equal(data.Skip(1000).Take(1500), ReadAll(location.ReadFileRange(clipId, null, 1000, 1500)));
        }

        [Fact]
        public void VerifyFile_FindsADamagedBlob()
        {
            using var location = Open();
            var data = Content(2000);
            string clipId = Write(location, data, DateTime.UtcNow);
            Assert.Equal(HybridStoreStatus.Success, location.VerifyFile(clipId, Md5(data)).Single().StatusCode);

            string blob = Directory.GetFiles(Path.Combine(node, "blobs")).Single();
            // Content(2001) uses another seed, so its first 2000 bytes make a blob of the same
            // length with other bytes, which only the checksum can catch.
            File.WriteAllBytes(blob, Content(2001).Take(2000).ToArray());

            Assert.Equal(HybridStoreStatus.CheckSumError, location.VerifyFile(clipId, Md5(data)).Single().StatusCode);
        }

        [Fact]
        public void DeleteFile_RemovesTheClip_OnlyAfterItsRetention()
        {
            using var location = Open();
            string expired = Write(location, Content(100), DateTime.UtcNow.AddMinutes(-1));
            string protectedClip = Write(location, Content(200), DateTime.UtcNow.AddDays(1));

            // A second delete of the same clip returns false instead of throwing; a clip still
            // under retention throws FileIsProtected.
            Assert.True(location.DeleteFile(expired));
            Assert.False(location.DeleteFile(expired));
            var ex = Assert.Throws<HybridStoreException>(() => location.DeleteFile(protectedClip));
            Assert.Equal(HybridStoreStatus.FileIsProtected, ex.ErrorCode);
        }

        [Fact]
        public void ChangeRetentionTime_StoresANewClip()
        {
            using var location = Open();
            var data = Content(700);
            string clipId = Write(location, data, DateTime.UtcNow);

            // The new retention goes into a new clip with its own id; the old clip keeps its
            // retention, already past, so it can still be deleted.
            Assert.True(location.ChangeRetentionTime(clipId, DateTime.UtcNow.AddDays(1), out string newId));

            Assert.NotEqual(clipId, newId);
            Assert.Equal(data, ReadAll(location.ReadFile(newId, null)));
            Assert.Throws<HybridStoreException>(() => location.DeleteFile(newId));
            Assert.True(location.DeleteFile(clipId));
        }

        [Fact]
        public void EmbeddedBlobs_KeepsSmallerBlobsInTheClip()
        {
            using var location = Open(embeddedBlobs: 100);
            var data = Content(99);

            string clipId = Write(location, data, DateTime.UtcNow);

            // 99 bytes is under the limit of 100, so no blob file is written and the data comes
            // from the clip itself.
            Assert.Empty(Directory.GetFiles(Path.Combine(node, "blobs")));
            Assert.Equal(data, ReadAll(location.ReadFile(clipId, null)));
        }

        [Fact]
        public void ReadFile_OfAnUnknownClip_IsFileNotFound()
        {
            using var location = Open();

            // A well-formed id that was never written.
            var ex = Assert.Throws<HybridStoreException>(() => location.ReadFile("0123456789ABCDEF0123456789ABCDEF", null));

            Assert.Equal(HybridStoreStatus.FileNotFound, ex.ErrorCode);
        }

        [Fact]
        public void Init_FailsWhenThePoolCannotBeOpened()
        {
            // A single unreachable address or a missing authentication file makes Init throw; with
            // an unreachable address listed before the node, opening succeeds, so one reachable
            // address is enough.
            Assert.Throws<HybridStoreException>(() => Open(addresses: Path.Combine(root, "unreachable")));
            Assert.Throws<HybridStoreException>(() => Open(authentication: Path.Combine(root, "missing.pea")));
            using var location = Open(0, null, Path.Combine(root, "unreachable"), node);
        }
    }
}
