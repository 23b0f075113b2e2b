/*
 * Runs AwsS3Location and EmcS3Location against a local S3-compatible server whose address comes
 * from HS_TEST_S3_URL. A direct AmazonS3Client works beside them to read, overwrite or put a legal
 * hold on stored objects without going through the location. Each instance picks a new bucket
 * name, and Settings fills in the address, keys, bucket and SHA-256 checksums before any per-test
 * change. Key turns a location id into its object key. ProbedS3Location forces a single conflict
 * on put and keeps the stream of the last get, and Messages collects rendered Serilog messages.
 */
using Amazon.Runtime;
using Amazon.S3;
using Amazon.S3.Model;
using HybridStore.API;
using HybridStore.API.HsLocation;
using HybridStore.API.HsLocation.S3;
using HybridStore.Server.HsLocation;
using HybridStore.Server.HsLocation.S3;
using Serilog;
using Serilog.Core;
using Serilog.Events;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using Xunit;
using CompressionType = HybridStore.API.HsLocation.CompressionType;

namespace HybridStore.Server.Tests.Locations
{
    /// <summary>
    /// AwsS3Location and EmcS3Location against moto_server, which tests/run.sh starts on
    /// 127.0.0.1 and names in HS_TEST_S3_URL. Each test uses a bucket of its own.
    /// </summary>
    public class S3LocationTests : LocationReadTests
    {
        /// <summary>
        /// Read on each use, so a missing variable fails the test with a message that says what to
        /// start.
        /// </summary>
        private static string Url => Environment.GetEnvironmentVariable("HS_TEST_S3_URL")
            ?? throw new InvalidOperationException("HS_TEST_S3_URL is not set: the S3 tests need moto_server, which 'bash tests/run.sh' starts.");

        /// <summary>
        /// "hs-" plus 16 hex characters of a new Guid, so tests do not share objects.
        /// </summary>
        private readonly string bucket = "hs-" + Guid.NewGuid().ToString("N").Substring(0, 16);
        /// <summary>
        /// Path-style addressing, as in the location settings, so the bucket goes in the URL path
        /// instead of the host name.
        /// </summary>
        private readonly AmazonS3Client client = new(new BasicAWSCredentials("test", "test"), new AmazonS3Config { ServiceURL = Url, ForcePathStyle = true });

        private T Settings<T>(Action<T> configure = null) where T : AwsS3LocationSettings, new()
        {
            // The defaults are set first and configure runs after them, so a test can override any
            // of them, for example ChecksumAlgorithm None.
            var settings = new T { Address = Url, AccessKey = "test", SecretKey = "test", Bucket = bucket, ForcePathStyle = true, ChecksumAlgorithm = S3ChecksumAlgorithm.SHA256 };
            configure?.Invoke(settings);
            return settings;
        }

        private AwsS3Location Create(Action<AwsS3LocationSettings> configure = null) => Init(new AwsS3Location(), Settings(configure));

        /// <summary>
        /// The LocationRef data holds the object key, possibly followed by '#' and further parts.
        /// Only the part before the first '#' is the key.
        /// </summary>
        private static string Key(string id) => new LocationRef(id).Data.Split('#')[0];

        /// <summary>
        /// The raw bytes as the store holds them, without the location's decompression or
        /// decryption.
        /// </summary>
        private byte[] Stored(string id) => ReadAll(client.GetObjectAsync(bucket, Key(id)).GetAwaiter().GetResult().ResponseStream);

        protected override IHybridStoreLocation CreateLocation() => Create();

        /// <summary>
        /// Answers its first put with a conflict, as a store does for a key it already holds
        /// before the data is sent, if asked to; keeps the data stream of the last get.
        /// </summary>
        private sealed class ProbedS3Location : AwsS3Location
        {
            public bool ConflictOnce;
            public Stream LastRead;

            /// <summary>
            /// Throws before calling the base put, so nothing reaches the store on the first
            /// attempt. The exception carries HTTP 409 Conflict.
            /// </summary>
            public override PutObjectResponse ExecPutObject(PutObjectRequest putObj, ref string refKey, string checkSum, long size, DateTime retentionDate)
            {
                if (ConflictOnce)
                {
                    // Cleared before throwing, so the location's retry reaches the base put.
                    ConflictOnce = false;
                    throw new AmazonS3Exception("The object exists.", ErrorType.Sender, "Conflict", "", HttpStatusCode.Conflict);
                }
                return base.ExecPutObject(putObj, ref refKey, checkSum, size, retentionDate);
            }

            public override GetObjectResponse ExecGetObject(GetObjectRequest getObj, LocationRef fileId, string checkSum)
            {
                var response = base.ExecGetObject(getObj, fileId, checkSum);
                // Kept so a test can check afterwards whether this stream was disposed.
                LastRead = response.ResponseStream;
                return response;
            }
        }

        private sealed class Messages : ILogEventSink
        {
            public readonly List<string> All = new();

            public void Emit(LogEvent logEvent)
            {
                // Messages are added and read under the same lock, because the sink may be called
                // from another thread than the test.
                lock (All)
                    All.Add(logEvent.RenderMessage());
            }
        }

        /// <summary>
        /// The data as a stream that cannot seek, as a client's upload reaches the service.
        /// </summary>
        private static Stream Unseekable(byte[] data)
        {
            // The data is compressed into a MemoryStream and handed back through a decompressing
            // GZipStream. Reading it yields the original bytes, but the stream cannot seek or be
            // rewound.
            var packed = new MemoryStream();
            // leaveOpen keeps packed usable after disposing the compressor, and that dispose
            // flushes the compressed data.
            using (var gzip = new GZipStream(packed, CompressionLevel.Fastest, true))
                gzip.Write(data);
            packed.Position = 0;
            return new GZipStream(packed, CompressionMode.Decompress);
        }

        [Fact]
        public void Write_StoresTheObjectUnderADatedKey_WithItsChecksum()
        {
            using var location = Create();
            var id = Write(location, Past);

            // The key is year/month/day/hour, then three hex characters, an underscore and the
            // file name.
            Assert.Matches(@"^\d{4}/\d{2}/\d{2}/\d{2}/[0-9a-f]{3}_doc\.txt$", Key(id));
            // With SHA256 set in Settings, the id carries a "#4:" part after the key.
            Assert.Contains("#4:", id);
            Assert.Equal(Content, Stored(id));
        }

        [Fact]
        public void Verify_ChecksTheContent()
        {
            using var location = Create();
            var id = Write(location, Past);

            Assert.Equal(HybridStoreStatus.Success, Assert.Single(location.VerifyFile(id, ContentMd5)).StatusCode);
            // The checksum of any other bytes gives CheckSumError, not an exception.
            Assert.Equal(HybridStoreStatus.CheckSumError, Assert.Single(location.VerifyFile(id, Md5(new byte[1]))).StatusCode);
        }

        [Fact]
        public void Delete_RemovesTheObject()
        {
            using var location = Create();
            var id = Write(location, Past);

            Assert.True(location.DeleteFile(id));

            // After the delete, a read reports FileNotFound rather than some other error.
            Assert.Equal(HybridStoreStatus.FileNotFound, Assert.Throws<HybridStoreException>(() => location.ReadFile(id, ContentMd5)).ErrorCode);
        }

        [Fact]
        public void Retention_LocksTheObject_AndChanges()
        {
            // With Governance lock mode the store keeps a retention date on the object, which
            // blocks the delete below.
            using var location = Create(s => s.ObjectLockModeValue = S3ObjectLockMode.Governance);
            var retention = DateTime.UtcNow.AddDays(2);
            var id = Write(location, retention);
            // The compare allows one second of difference between the date written and the date
            // the store reports.
            Assert.Equal(retention, location.ReadRetentionDate(Key(id)).ToUniversalTime(), TimeSpan.FromSeconds(1));

            Assert.Equal(HybridStoreStatus.FileIsProtected, Assert.Throws<HybridStoreException>(() => location.DeleteFile(id)).ErrorCode);

            var later = retention.AddDays(3);
            // Extending by three days succeeds, and the store then reports the later date.
            Assert.True(location.ChangeRetentionTime(id, later, out _));
            Assert.Equal(later, location.ReadRetentionDate(Key(id)).ToUniversalTime(), TimeSpan.FromSeconds(1));
        }

        [Theory]
        [InlineData(CompressionType.Zip, EncryptionType.None)]
        [InlineData(CompressionType.None, EncryptionType.AESWithSalt)]
        public void CompressedOrEncrypted_StoresOtherBytes_AndReadsTheContent(CompressionType compression, EncryptionType encryption)
        {
            // Each case turns on one transform. The stored bytes must differ from Content, yet
            // read and verify still give back the original.
            using var location = Create(s => { s.Compression = compression; s.Encryption = encryption; s.EncryptionKey = "secret"; });
            var id = Write(location, Past);

            Assert.NotEqual(Content, Stored(id));
            // Only compressed objects get the ".gz" key.
            Assert.Equal(compression == CompressionType.Zip, Key(id).EndsWith(".gz"));
            Assert.Equal(Content, ReadAll(location.ReadFile(id, ContentMd5)));
            Assert.Equal(HybridStoreStatus.Success, Assert.Single(location.VerifyFile(id, ContentMd5)).StatusCode);
        }

        [Fact]
        public void Read_OfAChangedObject_FailsTheChecksum()
        {
            // With the store's own checksum off, only the location's MD5 compare can notice the
            // overwritten object.
            using var location = Create(s => s.ChecksumAlgorithm = S3ChecksumAlgorithm.None);
            var id = Write(location, Past);
            // Content reversed has the same length but different bytes.
            client.PutObjectAsync(new PutObjectRequest { BucketName = bucket, Key = Key(id), InputStream = new MemoryStream(Content.Reverse().ToArray()) }).GetAwaiter().GetResult();

            Assert.Equal(HybridStoreStatus.CheckSumError, Assert.Throws<HybridStoreException>(() => location.ReadFile(id, ContentMd5)).ErrorCode);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void Read_ThatFailsTheChecksum_ReleasesTheResponse(bool range)
        {
            // ProbedS3Location keeps the stream the failing read opened.
            using var location = Init(new ProbedS3Location(), Settings<AwsS3LocationSettings>(s => s.ChecksumAlgorithm = S3ChecksumAlgorithm.None));
            var id = Write(location, Past);
            client.PutObjectAsync(new PutObjectRequest { BucketName = bucket, Key = Key(id), InputStream = new MemoryStream(Content.Reverse().ToArray()) }).GetAwaiter().GetResult();

            Assert.Throws<HybridStoreException>(() => range ? location.ReadFileRange(id, ContentMd5, 0, 10) : location.ReadFile(id, ContentMd5));

            // A disposed stream reports CanRead false. This shows the response was released after
            // the checksum failed, for both whole and range reads.
            Assert.False(location.LastRead.CanRead);
        }

        [Fact]
        public void Read_WithoutTheStoredChecksum_IsReported()
        {
            var messages = new Messages();
            var logger = Log.Logger;
            // The global logger is swapped for one that writes into messages, and the finally
            // block restores it for the other tests.
            Log.Logger = new LoggerConfiguration().WriteTo.Sink(messages).CreateLogger();
            try
            {
                using var location = Create();
                var id = Write(location, Past);
                // Overwritten with the same Content but without the SHA-256 checksum the location
                // asks for. The read still succeeds, and a message naming the key is logged.
                client.PutObjectAsync(new PutObjectRequest { BucketName = bucket, Key = Key(id), InputStream = new MemoryStream(Content) }).GetAwaiter().GetResult();

                Assert.Equal(Content, ReadAll(location.ReadFile(id, ContentMd5)));

                lock (messages.All)
                    Assert.Contains(messages.All, message => message.Contains(Key(id)) && message.Contains("should have a checksum"));
            }
            finally
            {
                Log.Logger = logger;
            }
        }

        [Fact]
        public void Write_AfterAConflict_SendsTheCompressedContentAgain()
        {
            // The first put fails with Conflict. The retry must send the compressed content again
            // in full under a new key.
            using var location = Init(new ProbedS3Location { ConflictOnce = true }, Settings<AwsS3LocationSettings>(s => s.Compression = CompressionType.Zip));
            var id = Write(location, Past);

            // After the conflict "doc.txt" becomes "doc_01.txt", with ".gz" added for compression.
            Assert.EndsWith("_doc_01.txt.gz", Key(id));
            Assert.Equal(Content, ReadAll(location.ReadFile(id, ContentMd5)));
        }

        [Fact]
        public void Write_OfAStreamThatCannotSeek_IsRetriedAfterAConflict()
        {
            using var location = Init(new ProbedS3Location { ConflictOnce = true }, Settings<AwsS3LocationSettings>());
            // The data cannot be rewound after the first attempt, yet the retry must still store
            // every byte.
            var id = location.WriteFile(Unseekable(Content), "doc.txt", ContentMd5, Content.Length, Past);

            Assert.Equal(Content, Stored(id));
        }

        [Fact]
        public void Write_WithAWrongChecksum_LeavesNoStagedFile()
        {
            // Under Root, so Dispose removes it too.
            var staging = Path.Combine(Root, "staging");
            using var location = new AwsS3Location();
            // This Init takes the settings object itself, and the staging folder comes from
            // TempDirRead.
            location.Init("loc", Settings<AwsS3LocationSettings>(s => { s.Compression = CompressionType.Zip; s.TempDirRead = staging; }));
            // One MiB is sent with ContentMd5, which does not match it, so the write fails. The
            // failure must leave nothing in staging.
            var large = new byte[1024 * 1024];

            var error = Assert.Throws<HybridStoreException>(() => location.WriteFile(new MemoryStream(large), "large.bin", ContentMd5, large.Length, Past));

            Assert.Equal(HybridStoreStatus.CheckSumError, error.ErrorCode);
            Assert.Empty(Directory.GetFiles(staging));
        }

        [Fact]
        public void Read_OfAMissingObject_IsFileNotFound()
        {
            using var location = Create();

            // A key in the dated form that was never written, read with a null checksum.
            Assert.Equal(HybridStoreStatus.FileNotFound, Assert.Throws<HybridStoreException>(() => location.ReadFile("2020/01/01/00/000_none.txt", null)).ErrorCode);
        }

        [Fact]
        public void Emc_SettingsInTheAwsForm_LeaveTheRetentionUnchanged()
        {
            // Settings stored as AwsS3LocationSettings read with RetentionChangeType Ignore.
            using var location = Init(new EmcS3Location(), Settings<AwsS3LocationSettings>(s => s.ObjectLockModeValue = S3ObjectLockMode.Governance));
            // ChangeRetentionTime reports true, yet the date read back afterwards is still the
            // first one.
            var retention = DateTime.UtcNow.AddDays(2);
            var id = Write(location, retention);

            Assert.True(location.ChangeRetentionTime(id, retention.AddDays(3), out _));

            Assert.Equal(retention, location.ReadRetentionDate(Key(id)).ToUniversalTime(), TimeSpan.FromSeconds(1));
        }

        [Fact]
        public void Emc_ResetIfShortened_ShortensTheRetention_AndKeepsTheLegalHold()
        {
            // ResetIfShortened lets the retention move to an earlier date.
            using var location = Init(new EmcS3Location(), Settings<EmcS3LocationSettings>(s => { s.ObjectLockModeValue = S3ObjectLockMode.Governance; s.RetentionChangeType = RetentionChange.ResetIfShortened; }));
            var retention = DateTime.UtcNow.AddDays(5);
            var id = Write(location, retention);
            // The legal hold is put on the object directly, and shortening the retention must
            // leave it on.
            client.PutObjectLegalHoldAsync(new PutObjectLegalHoldRequest { BucketName = bucket, Key = Key(id), LegalHold = new ObjectLockLegalHold { Status = ObjectLockLegalHoldStatus.On } }).GetAwaiter().GetResult();

            // Four days earlier than five days ahead: one day from now.
            var shorter = retention.AddDays(-4);
            Assert.True(location.ChangeRetentionTime(id, shorter, out _));

            Assert.Equal(shorter, location.ReadRetentionDate(Key(id)).ToUniversalTime(), TimeSpan.FromSeconds(1));
            var hold = client.GetObjectLegalHoldAsync(new GetObjectLegalHoldRequest { BucketName = bucket, Key = Key(id) }).GetAwaiter().GetResult();
            Assert.Equal(ObjectLockLegalHoldStatus.On, hold.LegalHold.Status);
        }

        public override void Dispose()
        {
            // The client is disposed first, then the base class removes the temp folder.
            client.Dispose();
            base.Dispose();
        }
    }
}
