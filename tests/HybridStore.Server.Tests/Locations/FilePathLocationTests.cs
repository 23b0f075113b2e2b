/*
 * Tests FilePathLocation writing each file to two mirror folders, a and b, under Root. Create
 * builds the settings, lets a test change them and initializes the location through the base
 * class, and CreateLocation gives the same setup to the read tests inherited from
 * LocationReadTests. Stored maps a returned id to its file in one mirror through the data part of
 * its LocationRef, so tests can inspect, damage or delete single copies. The tests cover write,
 * verify, read, delete, retention, compression, encryption and read-only mode.
 */
using HybridStore.API;
using HybridStore.API.HsLocation;
using HybridStore.Server.HsLocation;
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace HybridStore.Server.Tests.Locations
{
    /// <summary>
    /// FilePathLocation on two mirrored folders in a temp folder, through the Windows file API
    /// stand-in (stubs/native/winapi).
    /// </summary>
    public class FilePathLocationTests : LocationReadTests
    {
        private FilePathLocation Create(Action<FilePathLocationSettings> configure = null)
        {
            // The paths are joined by "|" in the order a, b, which is also the order VerifyFile
            // reports the copies in.
            var settings = new FilePathLocationSettings { PathsAsString = Path.Combine(Root, "a") + "|" + Path.Combine(Root, "b") };
            // configure runs before Init, so changed settings take effect.
            configure?.Invoke(settings);
            return Init(new FilePathLocation(), settings);
        }

        /// <summary>
        /// The data part of the id's LocationRef is the file's path relative to each mirror folder.
        /// </summary>
        private string Stored(string mirror, string id) => Path.Combine(Root, mirror, new LocationRef(id).Data);

        private void Corrupt(string mirror, string id)
        {
            // The read-only attribute has to be cleared before the file can be overwritten; the
            // reversed content keeps its length.
            File.SetAttributes(Stored(mirror, id), FileAttributes.Normal);
            File.WriteAllBytes(Stored(mirror, id), Content.Reverse().ToArray());
        }

        protected override IHybridStoreLocation CreateLocation() => Create();

        [Fact]
        public void Write_StoresTheContentInEveryPath()
        {
            using var location = Create();
            var id = Write(location, Past);

            // Each mirror holds the full content, byte for byte.
            Assert.Equal(Content, File.ReadAllBytes(Stored("a", id)));
            Assert.Equal(Content, File.ReadAllBytes(Stored("b", id)));
            // Without a retention type the file is created read-only through CreateFile.
            Assert.True(new FileInfo(Stored("a", id)).IsReadOnly);
        }

        [Fact]
        public void Verify_ReportsEveryPath_AndTheCorruptedCopy()
        {
            using var location = Create();
            var id = Write(location, Past);
            // Before any damage, every copy verifies as Success.
            Assert.All(location.VerifyFile(id, ContentMd5), entry => Assert.Equal(HybridStoreStatus.Success, entry.StatusCode));

            Corrupt("b", id);
            var result = location.VerifyFile(id, ContentMd5);

            // One entry per path in order: a intact, b corrupted.
            Assert.Equal(new[] { HybridStoreStatus.Success, HybridStoreStatus.CheckSumError }, result.Select(entry => entry.StatusCode));
        }

        [Fact]
        public void Delete_RemovesEveryCopyAndTheEmptyFolders()
        {
            using var location = Create();
            var id = Write(location, Past);

            // Deleting removes both copies and the folders made for them, so both mirrors end up
            // empty; a second delete returns false.
            Assert.True(location.DeleteFile(id));

            Assert.Empty(Directory.GetFileSystemEntries(Path.Combine(Root, "a")));
            Assert.Empty(Directory.GetFileSystemEntries(Path.Combine(Root, "b")));
            Assert.False(location.DeleteFile(id));
        }

        [Fact]
        public void Delete_InARelativePath_KeepsThePathFolder()
        {
            // A folder beside the test program, named relative to the current folder.
            var relative = "hs-loc-" + Guid.NewGuid().ToString("N");
            try
            {
                // Only one path, given relative to the current folder.
                using var location = Init(new FilePathLocation(), new FilePathLocationSettings { PathsAsString = relative });
                var id = Write(location, Past);

                Assert.True(location.DeleteFile(id));

                // The path folder itself stays, empty; the finally block removes it because it
                // does not lie under Root.
                Assert.Empty(Directory.GetFileSystemEntries(relative));
            }
            finally
            {
                if (Directory.Exists(relative))
                    Directory.Delete(relative, true);
            }
        }

        [Fact]
        public void Retention_IsTheLastAccessTime_ProtectsTheFile_AndChanges()
        {
            // With netAppWorm the retention is kept as the file's last access time.
            using var location = Create(s => s.RetentionType = FilePathRetention.netAppWorm);
            var retention = DateTime.UtcNow.AddDays(2);
            var id = Write(location, retention);
            var file = new FileInfo(Stored("a", id));
            Assert.True(file.IsReadOnly);
            // Compared within one second.
            Assert.Equal(retention, file.LastAccessTimeUtc, TimeSpan.FromSeconds(1));

            Assert.Equal(HybridStoreStatus.FileIsProtected, Assert.Throws<HybridStoreException>(() => location.DeleteFile(id)).ErrorCode);

            var later = retention.AddDays(3);
            Assert.True(location.ChangeRetentionTime(id, later, out var newId));
            // The change is made in place: it returns true with a null new id, updates mirror b
            // too, and the content still reads.
            Assert.Null(newId);
            Assert.Equal(later, new FileInfo(Stored("b", id)).LastAccessTimeUtc, TimeSpan.FromSeconds(1));
            Assert.Equal(Content, ReadAll(location.ReadFile(id, ContentMd5)));
        }

        [Theory]
        [InlineData(CompressionType.Zip, EncryptionType.None, true)]
        [InlineData(CompressionType.None, EncryptionType.AES, true)]
        [InlineData(CompressionType.None, EncryptionType.AESWithSalt, false)]
        public void CompressedOrEncrypted_StoresOtherBytes_AndReadsTheContent(CompressionType compression, EncryptionType encryption, bool sameBytesForSameContent)
        {
            // Key "secret" for every row; the third value says whether two writes of the same
            // content give equal bytes: yes for Zip and AES, no for AESWithSalt.
            using var location = Create(s => { s.Compression = compression; s.Encryption = encryption; s.EncryptionKey = "secret"; });
            var id = Write(location, Past);
            // The same content again, under another name.
            var second = Write(location, Past, "other.txt");

            var stored = File.ReadAllBytes(Stored("a", id));
            Assert.NotEqual(Content, stored);
            Assert.Equal(sameBytesForSameContent, stored.SequenceEqual(File.ReadAllBytes(Stored("a", second))));
            // The id records whether compression and encryption were used.
            Assert.Equal(compression == CompressionType.Zip, new LocationRef(id).GZipCompression);
            Assert.Equal(encryption != EncryptionType.None, new LocationRef(id).Encrypted);
            Assert.Equal(Content, ReadAll(location.ReadFile(id, ContentMd5)));
            Assert.All(location.VerifyFile(id, ContentMd5), entry => Assert.Equal(HybridStoreStatus.Success, entry.StatusCode));
            // Offsets of the content do not match the stored bytes, so ranges are refused.
            Assert.Equal(HybridStoreStatus.NotSupported, Assert.Throws<HybridStoreException>(() => location.ReadFileRange(id, ContentMd5, 0, 5)).ErrorCode);
        }

        [Fact]
        public void CompressedContent_IsReadAfterCompressionIsTurnedOff()
        {
            string id;
            using (var compressing = Create(s => s.Compression = CompressionType.Zip))
                id = Write(compressing, Past);

            // The compression flag in the id makes the read decompress even though this location
            // no longer compresses.
            using var location = Create();
            Assert.Equal(Content, ReadAll(location.ReadFile(id, ContentMd5)));
        }

        [Fact]
        public void EncryptedContent_CannotBeReadWithAnotherKey()
        {
            string id;
            using (var location = Create(s => { s.Encryption = EncryptionType.AESWithSalt; s.EncryptionKey = "secret"; }))
                id = Write(location, Past);

            using var other = Create(s => { s.Encryption = EncryptionType.AESWithSalt; s.EncryptionKey = "other"; });
            // Any exception counts; its type is not pinned.
            Assert.ThrowsAny<Exception>(() => ReadAll(other.ReadFile(id, ContentMd5)));
        }

        [Fact]
        public void ReadOnlyLocation_RefusesWriteAndDelete()
        {
            string id;
            using (var writable = Create())
                id = Write(writable, Past);

            using var location = Create(s => s.ReadOnly = true);
            // A read-only location refuses write and delete with LocationReadOnly but still reads
            // a copy written earlier.
            Assert.Equal(HybridStoreStatus.LocationReadOnly, Assert.Throws<HybridStoreException>(() => Write(location, Past)).ErrorCode);
            Assert.Equal(HybridStoreStatus.LocationReadOnly, Assert.Throws<HybridStoreException>(() => location.DeleteFile(id)).ErrorCode);
            Assert.Equal(Content, ReadAll(location.ReadFile(id, ContentMd5)));
        }

        [Fact]
        public void Write_WithAWrongChecksum_FailsAndLeavesNoFile()
        {
            using var location = Create();

            // A checksum of other bytes makes the write fail with CheckSumError.
            var error = Assert.Throws<HybridStoreException>(() => location.WriteFile(new MemoryStream(Content), "doc.txt", Md5(new byte[1]), Content.Length, Past));

            Assert.Equal(HybridStoreStatus.CheckSumError, error.ErrorCode);
            // The recursive search finds no file left in either mirror.
            Assert.Empty(Directory.GetFiles(Root, "*", SearchOption.AllDirectories));
        }

        [Fact]
        public void Read_UsesTheNextCopy_WhenOneIsCorrupted_AndFailsWhenAllAre()
        {
            using var location = Create();
            var id = Write(location, Past);

            Corrupt("a", id);
            // With a corrupted, the read falls back to b; once both are corrupted, it fails with
            // CheckSumError.
            Assert.Equal(Content, ReadAll(location.ReadFile(id, ContentMd5)));

            Corrupt("b", id);
            Assert.Equal(HybridStoreStatus.CheckSumError, Assert.Throws<HybridStoreException>(() => location.ReadFile(id, ContentMd5)).ErrorCode);
        }

        [Fact]
        public void Read_ThatFailsOnEveryCopy_ClosesThem()
        {
            using var location = Create();
            var id = Write(location, Past);
            Corrupt("a", id);
            Corrupt("b", id);

            // After failing on every copy, ReadFile must have closed them all: the exclusive open
            // below throws if any handle is still open.
            Assert.Throws<HybridStoreException>(() => location.ReadFile(id, ContentMd5));

            // No handle of the location is left, so the copy can be opened exclusively.
            using (new FileStream(Stored("b", id), FileMode.Open, FileAccess.Read, FileShare.None)) { }
        }

        [Fact]
        public void MultipleFileStream_IgnoringCloseCalls_StillClosesTheFilesOnDispose()
        {
            var file = Path.Combine(Root, "doc.txt");
            File.WriteAllBytes(file, Content);

            using (var stream = new MultipleFileStream())
            {
                // IgnoreCloseCalls is set after opening, yet Dispose must still close the file,
                // which the exclusive open below checks.
                stream.OpenForRead(new[] { file });
                stream.IgnoreCloseCalls = true;
            }

            using (new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.None)) { }
        }

        [Fact]
        public void MissingCopy_IsReadFromTheOther_AndReportedByVerify()
        {
            using var location = Create();
            var id = Write(location, Past);
            File.SetAttributes(Stored("a", id), FileAttributes.Normal);
            // The read-only attribute is cleared so the copy in a can be deleted.
            File.Delete(Stored("a", id));

            Assert.Equal(Content, ReadAll(location.ReadFile(id, ContentMd5)));
            // Verify reports FileNotFound for a and Success for b.
            Assert.Equal(new[] { HybridStoreStatus.FileNotFound, HybridStoreStatus.Success }, location.VerifyFile(id, ContentMd5).Select(entry => entry.StatusCode));

            File.SetAttributes(Stored("b", id), FileAttributes.Normal);
            File.Delete(Stored("b", id));
            // With both copies gone, the read throws a plain FileNotFoundException, not a
            // HybridStoreException.
            Assert.Throws<FileNotFoundException>(() => location.ReadFile(id, ContentMd5));
        }
    }
}
