/*
 * Checks the rules under the location classes without any store behind them: how a LocationRef
 * splits a stored id into data and flag letters, which file names escape compression, when a
 * retention date blocks a change, that AES needs a key, and what ZeroByteLocation and
 * ErrorLocation answer. Most locations are set up through Init from LocationTestData, which gives
 * them the per-test temp folder. In the retention test the ZeroByteLocation is passed to
 * VerifyRetentionDate without Init.
 */
using HybridStore.API;
using HybridStore.API.HsLocation;
using HybridStore.Server.HsLocation;
using System;
using Xunit;

namespace HybridStore.Server.Tests.Locations
{
    /// <summary>
    /// The rules the locations rest on: stored-id flags, compression exclusions, retention
    /// checks, the encryption key, and the zero-byte and error locations.
    /// </summary>
    public class LocationRulesTests : LocationTestData
    {
        [Fact]
        public void LocationRef_SplitsAtTheLastBar_AndKeepsSingleFlags()
        {
            // The id splits at its last bar, so "dir|name" is the data and "gc" the flag part.
            // Both flags read as set, and the step below shows that "c" is the encryption letter
            // and "g" the compression letter.
            var locRef = new LocationRef("dir|name|gc");
            Assert.Equal("dir|name", locRef.Data);
            Assert.True(locRef.GZipCompression && locRef.Encrypted);

            // Setting a flag that is already set adds no second letter, so FullData stays
            // "dir|name|gc".
            locRef.GZipCompression = true;
            Assert.Equal("dir|name|gc", locRef.FullData);
            locRef.Encrypted = false;
            Assert.Equal("dir|name|g", locRef.FullData);
            // With no flags left, reading FullData back yields the plain data "dir|name".
            locRef.ClearFlags();
            Assert.Equal("dir|name", new LocationRef(locRef.FullData).Data);
            // An id with no bar at all carries no flags.
            Assert.False(new LocationRef("plain").Encrypted);
        }

        [Fact]
        public void LocationRef_WithABarInTheIdAndNoFlags_ReadsBackUnflagged()
        {
            // Built with a null second argument, the id has no flags, although its last part
            // follows a bar. The round trip checks that reading FullData back keeps the whole
            // "dir|catalog" as data and sets neither flag.
            var stored = new LocationRef("dir|catalog", null).FullData;

            var read = new LocationRef(stored);
            Assert.Equal("dir|catalog", read.Data);
            Assert.False(read.GZipCompression || read.Encrypted);
        }

        [Fact]
        public void Compression_SkipsTheExcludedExtensions()
        {
            // Excluded extensions are given as one bar-separated string.
            using var location = Init(new FilePathLocation(), new FilePathLocationSettings { PathsAsString = Root, Compression = CompressionType.Zip, CompressionExcludeTypesAsString = ".zip|.pdf" });

            // ".ZIP" matches the ".zip" exclusion, so case is ignored. A name without an extension
            // is not excluded and gets Zip.
            Assert.Equal(CompressionType.None, location.UseCompressionForWrite("a.ZIP"));
            Assert.Equal(CompressionType.Zip, location.UseCompressionForWrite("a.txt"));
            Assert.Equal(CompressionType.Zip, location.UseCompressionForWrite("noextension"));
        }

        [Fact]
        public void RetentionDate_ProtectsUntilItIsReached_AndForever()
        {
            using var location = new ZeroByteLocation();

            // A retention date one minute in the past lets the change through without throwing. A
            // date one minute ahead, or RetentionTime.ForeverUtc, raises FileIsProtected.
            HybridStoreLocationBase.VerifyRetentionDate(location, "f", DateTime.UtcNow.AddMinutes(-1));
            Assert.Equal(HybridStoreStatus.FileIsProtected, Assert.Throws<HybridStoreException>(() => HybridStoreLocationBase.VerifyRetentionDate(location, "f", DateTime.UtcNow.AddMinutes(1))).ErrorCode);
            Assert.Equal(HybridStoreStatus.FileIsProtected, Assert.Throws<HybridStoreException>(() => HybridStoreLocationBase.VerifyRetentionDate(location, "f", RetentionTime.ForeverUtc)).ErrorCode);
        }

        [Fact]
        public void Encryption_WithoutAKey_IsAConfigurationError()
        {
            // AES without an EncryptionKey already fails inside Init, before any file is written.
            var error = Assert.Throws<HybridStoreException>(() => Init(new FilePathLocation(), new FilePathLocationSettings { PathsAsString = Root, Encryption = EncryptionType.AES }));

            Assert.Equal(HybridStoreStatus.ConfigInvalidError, error.ErrorCode);
        }

        [Fact]
        public void ZeroByteLocation_ServesOnlyEmptyFiles_AndIsReadOnly()
        {
            // The only checksum this location accepts. ContentMd5 or any other value gives
            // CheckSumError on read and on verify.
            const string emptyMd5 = "D41D8CD98F00B204E9800998ECF8427E";
            using var location = Init(new ZeroByteLocation(), new FilePathLocationSettings());

            // The id is not looked at: "any" reads back zero bytes.
            Assert.Empty(ReadAll(location.ReadFile("any", emptyMd5)));
            Assert.Equal(HybridStoreStatus.CheckSumError, Assert.Throws<HybridStoreException>(() => location.ReadFile("any", ContentMd5)).ErrorCode);
            Assert.Equal(HybridStoreStatus.CheckSumError, Assert.Single(location.VerifyFile("any", ContentMd5)).StatusCode);
            Assert.Equal(HybridStoreStatus.Success, Assert.Single(location.VerifyFile("any", emptyMd5)).StatusCode);
            // Both writing and deleting raise LocationReadOnly.
            Assert.Equal(HybridStoreStatus.LocationReadOnly, Assert.Throws<HybridStoreException>(() => Write(location, DateTime.UtcNow)).ErrorCode);
            Assert.Equal(HybridStoreStatus.LocationReadOnly, Assert.Throws<HybridStoreException>(() => location.DeleteFile("any")).ErrorCode);
        }

        [Fact]
        public void ZeroByteLocation_ReadsARangeFromTheStart()
        {
            using var location = Init(new ZeroByteLocation(), new FilePathLocationSettings());

            // A range of length zero from position zero reads back nothing.
            Assert.Empty(ReadAll(location.ReadFileRange("any", "D41D8CD98F00B204E9800998ECF8427E", 0, 0)));
        }

        [Fact]
        public void ErrorLocation_ReportsItsMessageOnEveryUse()
        {
            // The message given here becomes the ErrorMessage of each failure below.
            using var location = new ErrorLocation("broken", "The location type Tape is unknown!");
            // Init accepts null settings XML, and the failure shows only when the location is
            // used.
            location.Init("broken", null, new CommonSettings(Root, Root));

            var error = Assert.Throws<HybridStoreException>(() => Write(location, DateTime.UtcNow));
            Assert.Equal(HybridStoreStatus.ConfigInvalidError, error.ErrorCode);
            Assert.Contains("Tape is unknown", error.ErrorMessage);
            Assert.Throws<HybridStoreException>(() => location.ReadFile("id", ContentMd5));
            Assert.Throws<HybridStoreException>(() => location.DeleteFile("id"));
            // VerifyFile reports the error as a single entry instead of throwing, unlike write,
            // read and delete.
            var entry = Assert.Single(location.VerifyFile("id", ContentMd5));
            Assert.Equal(HybridStoreStatus.ConfigInvalidError, entry.StatusCode);
            Assert.Contains("Tape is unknown", entry.ErrorMessage);
        }
    }
}
