/*
 * Tests HybridStoreFake, a store that keeps its files under RootDir, through the same request
 * types the service takes. It covers write, read, range read, info, verify, retention change,
 * delete, duplicate, upload in parts and part download. The constructor and Dispose give each test
 * its own temp root. The Write helpers store content in scheme 1 as "a.txt" with a retention one
 * day back unless a date is given. ReadAll comes from LocationTestData through the static import.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using HybridStore.API;
using Xunit;
using static HybridStore.Server.Tests.Locations.LocationTestData;

namespace HybridStore.Server.Tests.Server
{
    public class HybridStoreFakeTests : IDisposable
    {
        private static readonly byte[] content = Encoding.UTF8.GetBytes("HybridStore test content");
        /// <summary>
        /// The checksum the store reports for content in ReadFile and ReadInfo.
        /// </summary>
        private const string contentMd5 = "B46D55CCB86D794629826DE427F27FDC";
        private readonly string root = Directory.CreateTempSubdirectory("hsfake").FullName;
        private readonly HybridStoreFake store;

        public HybridStoreFakeTests()
        {
            store = new HybridStoreFake { RootDir = root };
        }

        public void Dispose() => Directory.Delete(root, true);

        /// <summary>
        /// Sends no checksum, so the store takes the content as it is and returns the new id.
        /// </summary>
        private long Write(DateTime retention) => store.WriteFile(new HsWriteRequest { Scheme = 1, Name = "a.txt", Size = content.Length, RetentionDate = retention, Data = new MemoryStream(content) }).Id;

        private long Write() => Write(DateTime.UtcNow.AddDays(-1));

        [Fact]
        public void WriteFileKeepsTheContentUnderRootDirAndRefusesAWrongChecksum()
        {
            Write();
            Assert.Equal(1, store.GetFileCount());
            // The file is kept somewhere below root with exactly the written bytes.
            Assert.Contains(Directory.EnumerateFiles(root, "*", SearchOption.AllDirectories), f => File.ReadAllBytes(f).SequenceEqual(content));

            // A checksum that does not match the content is refused, and the count stays at 1, so
            // the failed write adds no file.
            var ex = Assert.Throws<HybridStoreException>(() => store.WriteFile(new HsWriteRequest { Name = "b.txt", CheckSum = "00000000000000000000000000000000", Data = new MemoryStream(content) }));
            Assert.Equal(HybridStoreStatus.CheckSumError, ex.ErrorCode);
            Assert.Equal(1, store.GetFileCount());
        }

        [Fact]
        public void ReadFileReturnsTheContentAndItsInformation()
        {
            var id = Write();
            using (var read = store.ReadFile(new HsReadRequest { Id = id }))
            {
                Assert.Equal(content, ReadAll(read.Data));
                Assert.Equal("a.txt", read.Name);
                Assert.Equal(contentMd5, read.CheckSum);
            }
            // DontReadData returns the file information with an empty data stream.
            using (var noData = store.ReadFile(new HsReadRequest { Id = id, Flags = (int)HybridStoreOptions.DontReadData }))
                Assert.Empty(ReadAll(noData.Data));
        }

        [Fact]
        public void ReadFileRangeReturnsThePartUpToTheEnd()
        {
            var id = Write();
            // The content has 24 bytes, so a length of 100 from position 12 is cut to 24 - 12 = 12
            // bytes. Size stays the full 24.
            var range = store.ReadFileRange(new HsReadRangeRequest { Id = id, Position = 12, Length = 100 });
            Assert.Equal(content.Length - 12, range.RangeSize);
            Assert.Equal(content.Skip(12).ToArray(), ReadAll(range.Data));
            Assert.Equal(content.Length, range.Size);
        }

        [Fact]
        public void ReadInfoDescribesTheFileAndAnUnknownIdIsNotFound()
        {
            var id = Write();
            var info = store.ReadInfo(new HsReadRequest { Id = id });
            Assert.Equal(content.Length, info.Size);
            Assert.Equal(1, info.Scheme);
            Assert.Equal(contentMd5, info.CheckSum);

            // id + 1 was never written, so the store reports FileNotFound.
            var ex = Assert.Throws<HybridStoreException>(() => store.ReadInfo(new HsReadRequest { Id = id + 1 }));
            Assert.Equal(HybridStoreStatus.FileNotFound, ex.ErrorCode);
        }

        [Fact]
        public void VerifyFileFindsAChangedContent()
        {
            var id = Write();
            Assert.Equal(HybridStoreStatus.Success, store.VerifyFile(new HsReadRequest { Id = id }).FileVerify.Single().StatusCode);

            // The fake keeps the data as HybridStoreFake/<id>.bin under root. Overwriting that
            // file makes verify fail.
            File.WriteAllText(Path.Combine(root, "HybridStoreFake", id + ".bin"), "changed");
            Assert.Equal(HybridStoreStatus.CheckSumError, store.VerifyFile(new HsReadRequest { Id = id }).FileVerify.Single().StatusCode);
        }

        [Fact]
        public void ChangeRetentionTimeOnlyExtends()
        {
            // A whole-day date, compared exactly once the store reads it back.
            var retention = DateTime.UtcNow.Date.AddDays(2);
            var id = Write(retention);
            // Moving the date earlier returns false. Moving it later returns true and stores the
            // new date.
            Assert.False(store.ChangeRetentionTime(Guid.Empty, id, retention.AddDays(-1)));
            Assert.True(store.ChangeRetentionTime(Guid.Empty, id, retention.AddDays(1)));
            Assert.Equal(retention.AddDays(1), store.ReadInfo(new HsReadRequest { Id = id }).RetentionDate);
        }

        [Fact]
        public void DeleteFileRefusesAProtectedFileAndRemovesAnExpiredOne()
        {
            // Retention one day ahead, so the delete below must refuse it.
            var protectedId = Write(DateTime.UtcNow.AddDays(1));
            var ex = Assert.Throws<HybridStoreException>(() => store.DeleteFile(Guid.Empty, protectedId));
            Assert.Equal(HybridStoreStatus.FileIsProtected, ex.ErrorCode);

            var id = Write();
            Assert.True(store.DeleteFile(Guid.Empty, id));
            // A second delete of the same id returns false instead of throwing. The protected file
            // remains, so the count is 1.
            Assert.False(store.DeleteFile(Guid.Empty, id));
            Assert.Equal(1, store.GetFileCount());
        }

        [Fact]
        public void DuplicateFileMakesANewFileWithTheSameContent()
        {
            var id = Write();
            // The copy gets a new id plus its own name and scheme, and the content is shared with
            // the original.
            var copy = store.DuplicateFile(new HsDuplicateRequest { ExistingId = id, Scheme = 2, Name = "b.txt", RetentionDate = DateTime.UtcNow }).Id;
            Assert.NotEqual(id, copy);
            using (var read = store.ReadFile(new HsReadRequest { Id = copy }))
            {
                Assert.Equal(content, ReadAll(read.Data));
                Assert.Equal("b.txt", read.Name);
                Assert.Equal(2, read.Scheme);
            }
        }

        [Fact]
        public void UploadsInPartsAreWrittenAsOneFile()
        {
            var client = Guid.NewGuid();
            // UploadStart takes the first 5 bytes and returns the upload id. The part with
            // position -1 adds the next 10, and WriteUploads adds the rest at position 15 and
            // writes everything as one file with the given name, size and checksum.
            var uploadId = store.UploadStart(client, content.Take(5).ToArray());
            store.UploadPart(client, uploadId, -1, content.Skip(5).Take(10).ToArray());
            var id = store.WriteUploads(client, uploadId, 15, content.Skip(15).ToArray(), 1, DateTime.UtcNow, "up.txt", content.Length, contentMd5);

            using (var read = store.ReadFile(new HsReadRequest { Id = id }))
                Assert.Equal(content, ReadAll(read.Data));
            // An upload id with a "../" prefix is refused with HybridStoreException.
            Assert.Throws<HybridStoreException>(() => store.UploadPart(client, "../" + uploadId, 0, content));
        }

        [Fact]
        public void DownloadPartReturnsTheRequestedBytes()
        {
            var id = Write();
            // Position 4 and length 8 give bytes 4 to 11, while the checksum is that of the whole
            // file.
            var part = store.DownloadPart(Guid.Empty, id, 0, 4, 8, false);
            Assert.Equal(content.Skip(4).Take(8).ToArray(), part.DataPart);
            Assert.Equal(contentMd5, part.CheckSum);
            // With the last argument true and a length of zero, no data part comes back.
            Assert.Null(store.DownloadPart(Guid.Empty, id, 0, 0, 0, true).DataPart);
        }
    }
}
