/*
 * Provides the shared frame for storage locations. The public calls (WriteFile, ReadFile,
 * ReadFileRange, VerifyFile, DeleteFile and ChangeRetentionTime) parse the external id string into
 * a LocationRef, time the call, check read-only state and turn data-corruption errors into
 * CheckSumError. They then hand off to the abstract Intern methods that a subclass supplies.
 * Around that, the class builds GZip or AES wrapper streams from the configured compression and
 * encryption, and it records which one was used as flags inside the LocationRef, so the read side
 * can undo it from the id alone. InitBase copies the settings, renames the logger and checks that
 * an encryption key exists; until it runs, the location is writable, unencrypted, uncompressed and
 * uses the system temp folder.
 */
using HybridStore.API;
using HybridStore.API.HsLocation;
using NorneniaStopWatch = Pam.PamStopWatch.PamStopWatch;
using Pam.Archive;
using Pam.PamStopWatch;
using NorneniaDataCorruptionException = Pam.Archive.PamDataCorruptionException;
using Serilog;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

using CompressionType = HybridStore.API.HsLocation.CompressionType;
using EncryptionType = HybridStore.API.HsLocation.EncryptionType;
using GZipStream = System.IO.Compression.GZipStream;
using CompressionMode = System.IO.Compression.CompressionMode;

namespace HybridStore.Server.HsLocation
{
    /// <summary>
    /// Base class for other HybridStore implementations
    /// </summary>
    public abstract class HybridStoreLocationBase : IHybridStoreLocation, IDisposable
    {
        /// <summary>the logger of the implementation </summary>
        protected ILogger log;
        /// <summary>
        /// Timing sink handed to every NorneniaStopWatch block below; both loggers are first
        /// created in the constructor and replaced by InitBase once the location has a name.
        /// </summary>
        protected SwLog swLog;

        /// <summary>
        /// The name of this location as set in setup
        /// </summary>
        public string Name { get; set; } = "<unknown>";

        /// <summary>
        /// Initializes the location
        /// </summary>
        protected HybridStoreLocationBase()
        {
            // Both temp folders start as the system temp path, so a location that never gets
            // settings still has somewhere to buffer; InitBase and Init with CommonSettings
            // overwrite them.
            tempDirWrite = tempDirRead = Path.GetTempPath();
            (log, swLog) = LogHelper.CreateLogger("HybridStore.Server.HsLocation.FilePathLocation");
        }

        /// <summary> 
        /// Provides the full class name used for the logger
        /// </summary>
        public abstract string ClassFullName();

        /// <summary>
        /// Writes the file to the location
        /// </summary>
        public abstract LocationRef WriteFileIntern(Stream data, string suggestedId, string checkSum, long size, DateTime retentionDate);

        /// <summary>
        /// Reads the file from the location
        /// </summary>
        public abstract Stream ReadFileIntern(LocationRef fileId, string checkSum);

        /// <summary>
        /// Deletes the file from the location
        /// </summary>
        public abstract bool DeleteFileIntern(LocationRef fileId);

        /// <summary>
        /// Changes the retention time of the file in the location
        /// </summary>
        public abstract bool ChangeRetentionTimeIntern(string fileId, DateTime newRetDate, out string newId);

        /// <summary>
        /// Reads a range of the file from the location
        /// </summary>
        public abstract Stream ReadFileRangeInternal(LocationRef fileRef, string checksum, long position, long length);

        /// <summary>
        /// Releases the resources of the location
        /// </summary>
        public abstract void Dispose();

        /// <summary>
        /// Initializes the location
        /// </summary>
        public void InitBase(string name, BaseLocationSettings settings)
        {
            (log, swLog) = LogHelper.CreateLogger(ClassFullName() + "." + name);
            // Settings are copied before the key check, so the error message can already show the
            // location's name and encryption type.
            Name = name;
            ReadOnly = settings.ReadOnly;
            this.Encryption = settings.Encryption;
            // A null key becomes empty here, so the single IsNullOrEmpty test below covers both
            // cases.
            this.EncryptionKey = settings.EncryptionKey ?? string.Empty;
            this.CompressionExcludeTypes = settings.CompressionExcludeTypes;
            this.Compression = settings.Compression;
            tempDirRead = settings.TempDirRead ?? Path.GetTempPath();
            tempDirWrite = settings.TempDirWrite ?? Path.GetTempPath();

            // A key is demanded only when some encryption is configured; with EncryptionType.None
            // an empty key is accepted.
            if (Encryption != EncryptionType.None)
            {
                if (string.IsNullOrEmpty(this.EncryptionKey))
                {
                    throw new HybridStoreException(HybridStoreStatus.ConfigInvalidError, $"The location '{Name}' requires an encryption key, but none was provided (Type: {Encryption})!");
                }
            }
        }

        /// <summary>
        /// Initializes the location
        /// </summary>
        public abstract void Init(string name, byte[] config);

        /// <summary>
        /// Gets whether or not the this supports the retention time
        /// </summary>
        public abstract bool SupportRetentionTime { get; }

        /// <summary>
        /// Gets whether or not the this supports changing the retention time
        /// </summary>
        public abstract bool SupportRetentionTimeChange { get; }

        /// <summary>
        /// Is true, if the location is configured to be readonly
        /// </summary>
        public bool ReadOnly { get; set; } = false;

        /// <summary>
        /// Gets or sets the encryption type
        /// </summary>
        public EncryptionType Encryption { get; set; } = EncryptionType.None;

        /// <summary>
        /// Gets or sets the encryption key
        /// </summary>
        public string EncryptionKey { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the compression type
        /// </summary>
        public CompressionType Compression { get; set; } = CompressionType.None;

        /// <summary>
        /// Gets or sets the file extensions to exclude from compression
        /// </summary>
        public string[] CompressionExcludeTypes { get; set; } = null;

        /// <summary>
        /// Gets the logger
        /// </summary>
        public ILogger Log => log;

        /// <summary>
        /// Exposes the timing logger that wraps the public operations.
        /// </summary>
        public SwLog SwLog => swLog;

        /// <summary>
        /// Gets whether or not the wrapping of streams should be done automatically by the base class,
        /// or whether the location takes care of this itself.
        /// </summary>
        public virtual bool WrapStreamAutomatically { get => true; }

        /// <summary>
        /// Defaults to false, so ReadFileRange throws NotSupported unless a subclass overrides
        /// this.
        /// </summary>
        public virtual bool SupportRangeRead { get => false; }

        /// <summary>
        /// Gets the temporary folder for writing stuff
        /// </summary>
        protected string tempDirRead;
        /// <summary>
        /// Folder for write-side temporary data; the buffer files of CreateStreamForWriteWrapSource
        /// are placed in tempDirRead instead.
        /// </summary>
        protected string tempDirWrite;

        /// <summary>
        /// Checks the compression to store the given file
        /// </summary>
        public CompressionType UseCompressionForWrite(string fileName)
        {
            // Returns the configured compression unless the file's extension is on the exclude
            // list. For example, with Zip and excludes [".jpg"], "Photo.JPG" gives ".jpg" after
            // lowering, is found and yields None, while "notes.txt" yields Zip.
            if (Compression != CompressionType.None)
            {
                if (CompressionExcludeTypes == null || CompressionExcludeTypes.Length == 0)
                {
                    return Compression;
                }

                // Only the file-name side is lowered, so exclude entries must be lowercase and
                // include the dot to match; a name without an extension gives an empty string.
                var extension = Path.GetExtension(fileName).ToLower();
                if (Array.IndexOf(CompressionExcludeTypes, extension) < 0)
                {
                    return Compression;
                }
                else
                {
                    return CompressionType.None;
                }
            }

            return CompressionType.None;
        }

        /// <summary>
        /// Reads the stored bytes back, undoes compression or encryption when automatic wrapping is
        /// on, hashes the content with MD5 and compares it to the expected checksum. Errors inside
        /// the try are recorded in the single returned entry instead of thrown, so callers get one
        /// result with a status code either way.
        /// </summary>
        public virtual List<HsFileVerification> VerifyFileIntern(LocationRef fileId, string checkSum)
        {
            List<HsFileVerification> result = new List<HsFileVerification>();
            HsFileVerification fv = new HsFileVerification();

            // The expected value is built before the try block, so a failure while parsing the
            // checksum is not turned into a result entry but propagates.
            var expected = new Md5Value(checkSum);
            fv.FullPath = fileId.Data;
            fv.LocationCounter = 0;

            try
            {
                Md5Value calculatedSum;
                using (var locationStream = ReadFileIntern(fileId, checkSum))
                {
                    // keepOpen false lets disposing the wrapper also close the location stream,
                    // which the outer using disposes as well; when wrapping is off or not needed,
                    // the raw stream is hashed.
                    using (var decrStream = WrapStreamAutomatically ? CreateStreamForRead(fileId, locationStream, false) : null)
                    {
                        calculatedSum = Md5Value.CreateMD5(decrStream ?? locationStream, false);
                    }
                }

                if (calculatedSum != expected)
                {
                    fv.StatusCode = HybridStoreStatus.CheckSumError;
                    fv.ErrorMessage = string.Format("Verify failed for file '{0}' the checksum was '{1}', but should have been '{2}'", fileId, calculatedSum.AsString, expected.AsString);
                }
                else
                {
                    fv.StatusCode = HybridStoreStatus.Success;
                }
            }
            catch (HybridStoreException hsEx)
            {
                // A HybridStoreException keeps its own status code and message; any other error
                // becomes UnknownError.
                fv.ErrorMessage = hsEx.ErrorMessage;
                fv.StatusCode = hsEx.ErrorCode;
            }
            catch (Exception exc)
            {
                fv.ErrorMessage = exc.Message;
                fv.StatusCode = HybridStoreStatus.UnknownError;
            }

            result.Add(fv);
            return result;
        }

        /// <summary>
        /// Flush the stream. But this might take a while in case of compression
        /// </summary>
        public void FlushStream(Stream stream)
        {
            HybridStore.Server.Encryption.Crypto.FinalFlushStream(stream);
        }

        /// <summary>
        /// Copies source data into an already opened location stream. When CreateStreamForWrite
        /// returns a compression or encryption wrapper, the data passes through it, and the
        /// matching flags are set on locationId by reference.
        /// </summary>
        public void CopyToLocationStream(Stream sourceData, string suggestedId, string checkSum, long size, Stream locationStream, ref LocationRef locationId)
        {
            using (new NorneniaStopWatch(SwLog, nameof(CopyToLocationStream), suggestedId, size))
            {
                using var writeStream = CreateStreamForWrite(suggestedId, locationStream, ref locationId);
                // Null means neither compression nor encryption applies, so the bytes go to the
                // location stream unchanged.
                if (writeStream == null)
                {
                    ServerUtils.CopyWithCheck(sourceData, locationStream, checkSum, size);
                }
                else
                {
                    ServerUtils.CopyWithCheck(sourceData, writeStream, checkSum, size);
                    // Flushed before the using block disposes the wrapper, so all buffered output
                    // reaches the location stream.
                    FlushStream(writeStream);
                }
            }
        }

        /// <summary>
        /// Creates a stream for writing (compression, encryption, etc).
        /// </summary>
        /// <params name="fileName">The name of the file (to check extension for excluding)</params>
        /// <returns>Returns null, if there is no need of writestreaming</returns>
        public Stream CreateStreamForWrite(string fileName, Stream data, ref LocationRef locationId)
        {
            using (new NorneniaStopWatch(SwLog, nameof(CreateStreamForWrite), fileName))
            {
                // Flags are cleared first so a reused LocationRef cannot keep a flag from an
                // earlier write.
                locationId.ClearFlags();
                // Compression wins over encryption: a compressed file is not also encrypted, so at
                // most one of the two flags is set, which CreateStreamForRead relies on.
                if (UseCompressionForWrite(fileName) == CompressionType.Zip)
                {
                    locationId.GZipCompression = true;
                    // leaveOpen true keeps the location stream open after the GZip wrapper is
                    // disposed, so the caller still owns it.
                    return new GZipStream(data, CompressionLevel.Optimal, true);
                }
                else if (Encryption == EncryptionType.None)
                {
                    // Null tells callers to write raw data; this branch and the final else leave
                    // locationId without flags.
                    return null;
                }
                else if (Encryption == EncryptionType.AES)
                {
                    locationId.Encrypted = true;
                    // The last argument selects the salted variant; both AES modes set the same
                    // 'c' flag, and the read side passes only the key.
                    return HybridStore.Server.Encryption.Crypto.CreateCryptoStreamAESWrite(EncryptionKey, data, false);
                }
                else if (Encryption == EncryptionType.AESWithSalt)
                {
                    locationId.Encrypted = true;
                    return HybridStore.Server.Encryption.Crypto.CreateCryptoStreamAESWrite(EncryptionKey, data, true);
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Copy the data into a stream. The method takes care about compression and encryption (if the location)
        /// </summary>
        /// <params name="data">The data that is to be copied</params>
        /// <params name="locRef">The location</params>
        /// <return>Returns a memory stream or a filestream that contains the data (caller is responsible for disposing them after use)</return>
        public (Stream storageStream, bool deleteable, long dataLength, string md5Hash)? CreateStreamForWriteWrapSource(string fileName, Stream dataInput, string checksum, long size, ref LocationRef locationId)
        {
            // Buffers the transformed data instead of streaming it: the source is copied through
            // the compression or encryption wrapper into a memory or temp-file buffer, which is
            // returned rewound with its length and an MD5 hex string. Returns null when no
            // wrapping applies, so the caller must then store the source as it is.
            var usrstream = CreateStreamForWriteWrapSource(fileName, size, ref locationId);
            if (!usrstream.HasValue)
                return null;
            var (wrappedStream, wrappedMd5, deleteable) = usrstream.Value;

            try
            {
                ServerUtils.CopyWithCheck(dataInput, wrappedStream, checksum, size);
                FlushStream(wrappedStream);
            }
            catch
            {
                // On failure the buffer is not handed on, so it is released here (a temp file is
                // deleted), after the wrapper that still writes into it.
                wrappedStream.Dispose();
                wrappedMd5.Detach().Dispose();
                throw;
            }
            finally
            {
                // Disposing the wrapper here, before the hash is read and the buffer detached,
                // lets GZip write its final block into the buffer.
                wrappedStream.Dispose();
            }

            // The hash is taken only after the wrapper is closed, so it covers everything the
            // wrapper wrote into the buffer.
            var hash = wrappedMd5.GetHashHex();
            // Detach hands the buffer itself to the caller, who must dispose it from here on; for
            // a temp file, disposing also deletes it because of DeleteOnClose.
            var streamOut = wrappedMd5.Detach();
            // Rewound so the caller reads the stored bytes from the start; dataLength is the
            // transformed size, which can differ from size.
            streamOut.Position = 0;
            return (streamOut, deleteable, streamOut.Length, hash);
        }

        /// <summary>
        /// Builds the buffer and the wrapper that writes into it, setting the locationId flags the
        /// same way as CreateStreamForWrite, and returns null when neither compression nor
        /// encryption applies.
        /// </summary>
        private (Stream storageStream, Md5CalculatingWriteStream wrapped, bool deleteable)? CreateStreamForWriteWrapSource(string fileName, long size, ref LocationRef locationId)
        {
            Md5CalculatingWriteStream GetStream()
            {
                // Inputs below 1 MiB (1,048,576 bytes) are buffered in memory with the capacity
                // preset to size, for example 500,000 bytes, while a 2,000,000-byte input goes to
                // a temp file; this bound keeps the int cast in range.
                if (size < 1024 * 1024)
                    return new Md5CalculatingWriteStream(new MemoryStream((int)size), deleteable: true);

                // The temp file lives in tempDirRead, uses a 32 KiB buffer and is deleted when
                // closed via DeleteOnClose.
                var tempfile = new System.IO.FileStream(ServerUtils.GetTempFile(tempDirRead), FileMode.Create, FileAccess.ReadWrite, FileShare.Read, 32 * 1024,
                    FileOptions.DeleteOnClose);

                return new Md5CalculatingWriteStream(tempfile, deleteable: true);
            }

            using (new NorneniaStopWatch(SwLog, nameof(CreateStreamForWriteWrapSource), fileName))
            {
                locationId.ClearFlags();
                if (UseCompressionForWrite(fileName) == CompressionType.Zip)
                {
                    locationId.GZipCompression = true;
                    var streamUser = GetStream();
                    // leaveOpen true keeps the buffer alive after the GZip wrapper is disposed in
                    // the public overload, so it can still be hashed and detached.
                    return (new GZipStream(streamUser, CompressionLevel.Optimal, leaveOpen: true), streamUser, true);
                }
                else if (Encryption == EncryptionType.None)
                {
                    return null;
                }
                else if (Encryption == EncryptionType.AES)
                {
                    locationId.Encrypted = true;
                    var streamUser = GetStream();
                    return (HybridStore.Server.Encryption.Crypto.CreateCryptoStreamAESWrite(EncryptionKey, streamUser, false), streamUser, false);
                }
                else if (Encryption == EncryptionType.AESWithSalt)
                {
                    locationId.Encrypted = true;
                    var streamUser = GetStream();
                    return (HybridStore.Server.Encryption.Crypto.CreateCryptoStreamAESWrite(EncryptionKey, streamUser, true), streamUser, true);
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Creates a stream for reading (compression, encryption, etc)y.
        /// </summary>
        /// <params name="locRef">The extratag of the file</params>
        /// <returns>Returns null, if there is no need of readstreaming</returns>
        public Stream CreateStreamForRead(LocationRef locRef, Stream data, bool keepOpen = true)
        {
            using (new NorneniaStopWatch(SwLog, nameof(CreateStreamForRead), locRef))
            {
                // Encryption is checked before compression, matching the write side where at most
                // one flag is set. The encrypted flag is honoured only while the location is still
                // configured for encryption; compressed files are decompressed whatever the
                // location's compression setting now is. Otherwise null is returned and the stored
                // bytes are passed through raw.
                if (locRef.Encrypted && (Encryption == EncryptionType.AES || Encryption == EncryptionType.AESWithSalt))
                {
                    return HybridStore.Server.Encryption.Crypto.CreateCryptoStreamAESRead(EncryptionKey, data);
                }

                if (locRef.GZipCompression)
                {
                    // keepOpen decides whether disposing the GZip stream also closes data;
                    // ReadFile and VerifyFileIntern pass false, so the returned stream owns the
                    // location stream.
                    return new GZipStream(data, CompressionMode.Decompress, keepOpen);
                }

                return null;
            }
        }

        /// <summary>
        /// See HybridStoreBase::WriteFile
        /// </summary>
        public string WriteFile(Stream data, string suggestedId, string checkSum, long size, DateTime retentionDate)
        {
            using (new NorneniaStopWatch(swLog, nameof(WriteFile), suggestedId, checkSum))
            {
                try
                {
                    // ReadOnly is checked before anything is written. The returned FullData
                    // carries the flags the subclass set, so they become part of the id that
                    // callers keep and later pass to ReadFile or DeleteFile.
                    VerifyWriteEnabled(this, suggestedId);
                    LocationRef result = WriteFileIntern(data, suggestedId, checkSum, size, retentionDate);
                    return result.FullData;
                }
                catch (NorneniaDataCorruptionException corruptionEx)
                {
                    Log.Error($"Unable write to a file: suggested id'{suggestedId}', CheckSum: {checkSum}, Size: {size}, Retention: {retentionDate}: {corruptionEx}");
                    // Corruption reported while consuming the caller's data becomes CheckSumError
                    // with the location name; every other exception is logged and rethrown
                    // unchanged.
                    throw new HybridStoreException(HybridStoreStatus.CheckSumError, "The location {0} got corrupted data from the caller '{1}'. {2}", Name, suggestedId, corruptionEx.Message);
                }
                catch (Exception exc)
                {
                    Log.Error($"Unable to write to a file: suggested id'{suggestedId}', CheckSum: {checkSum}, Size: {size}, Retention: {retentionDate}: {exc}");
                    throw;
                }
            }
        }

        public Stream ReadFile(string fileId, string checkSum)
        {
            using (new NorneniaStopWatch(swLog, nameof(ReadFile), fileId, checkSum))
            {
                try
                {
                    // Parsing recovers the flags written at store time, for example "abc|g" gives
                    // Data "abc" with GZipCompression set.
                    LocationRef locRef = new LocationRef(fileId);

                    if (WrapStreamAutomatically)
                    {
                        var locStream = ReadFileIntern(locRef, checkSum);
                        // When CreateStreamForRead returns null, the file was stored raw, so the
                        // location stream itself is returned.
                        return CreateStreamForRead(locRef, locStream, false) ?? locStream;
                    }

                    // Subclasses that wrap streams themselves get the raw result of
                    // ReadFileIntern.
                    return ReadFileIntern(locRef, checkSum);
                }
                catch (NorneniaDataCorruptionException corruptionEx)
                {
                    Log.Error($"Unable to read from a file: suggested id'{fileId}', CheckSum: {checkSum}: {corruptionEx}");
                    throw new HybridStoreException(HybridStoreStatus.CheckSumError, "The location {0} has read corrupted data for {1}. {2}", Name, fileId, corruptionEx.Message);
                }
                catch (Exception exc)
                {
                    Log.Error($"Unable to read from a file: suggested id'{fileId}', CheckSum: {checkSum}: {exc}");
                    throw;
                }
            }
        }

        /// <summary>
        /// See HybridStoreLocationBase::ReadFileRange
        /// </summary>
        public Stream ReadFileRange(string fileId, string checksum, long position, long length)
        {
            // Checked before the stopwatch and try block, so this refusal is neither timed nor
            // logged as an error.
            if (!SupportRangeRead)
                throw new HybridStoreException(HybridStoreStatus.NotSupported, $"The location '{Name}' does not support reading of file ranges.");

            using (new NorneniaStopWatch(swLog, nameof(ReadFileRange), fileId, position, length))
            {
                try
                {
                    // Negative positions are rejected; this exception is inside the try, so the
                    // general catch logs and rethrows it, and length is passed on unchecked.
                    if (position < 0)
                    {
                        throw new HybridStoreException(HybridStoreStatus.ConfigInvalidError, $"The location '{Name}' was called with an invalid position for reading (Id: {fileId}, position: {position}), length: {length})");
                    }

                    LocationRef locRef = new LocationRef(fileId);
                    // Offsets into compressed or encrypted bytes do not match offsets in the
                    // content, so only files stored raw can be read by range.
                    if (locRef.Encrypted || locRef.GZipCompression)
                    {
                        throw new HybridStoreException(HybridStoreStatus.NotSupported, $"The location '{Name}' does not support reading of file ranges when using Compression or Encryption. (Id: {fileId})");
                    }

                    return ReadFileRangeInternal(locRef, checksum, position, length);
                }
                catch (NorneniaDataCorruptionException corruptionEx)
                {
                    Log.Error($"Unable to read from a file: id'{fileId}', Position: {position}, Length {length}: {corruptionEx}");
                    throw new HybridStoreException(HybridStoreStatus.CheckSumError, "The location {0} has read corrupted data for {1}. {2}", Name, fileId, corruptionEx.Message);
                }
                catch (Exception exc)
                {
                    Log.Error($"Unable to read from a file: id'{fileId}', Position: {position}, Length {length}: {exc}");
                    throw;
                }
            }
        }
        
        public List<HsFileVerification> VerifyFile(string fileId, string checkSum)
        {
            using (new NorneniaStopWatch(swLog, nameof(VerifyFile), fileId, checkSum))
            {
                try
                {
                    // Most read and hash errors come back inside the list from VerifyFileIntern;
                    // only failures outside its try, such as a null fileId failing while being
                    // parsed, reach this catch.
                    LocationRef locRef = new LocationRef(fileId);
                    return VerifyFileIntern(locRef, checkSum);
                }
                catch (System.Exception exc)
                {
                    this.Log.Error($"Unable to verify file: '{fileId}' with checksum '{checkSum}': {exc}");
                    throw;
                }
            }
        }
        

        public bool DeleteFile(string fileId)
        {
            using (new NorneniaStopWatch(swLog, nameof(DeleteFile), fileId))
            {
                try
                {
                    LocationRef locRef = new LocationRef(fileId);
                    // The read-only check runs before the subclass is asked to delete, and its
                    // message shows the id without flags.
                    VerifyWriteEnabled(this, locRef.Data);
                    return DeleteFileIntern(locRef);
                }
                catch (System.Exception exc)
                {
                    this.Log.Error($"Unable to delete a file: '{fileId}': {exc}");
                    throw;
                }
            }
        }

        public bool ChangeRetentionTime(string fileId, DateTime newRetDate, out string newId)
        {
            using (new NorneniaStopWatch(swLog, nameof(ChangeRetentionTime), fileId, newRetDate))
            {
                try
                {
                    LocationRef locRef = new LocationRef(fileId);
                    VerifyWriteEnabled(this, locRef.Data);

                    // Refused when the location has no retention support at all, and only after
                    // the read-only check has passed.
                    if (!SupportRetentionTime)
                        throw new HybridStoreException(HybridStoreStatus.NotSupported, "The location {0} does not support Retention-Times.", Name);

                    // The subclass sees only the id without flags, and a new id it returns is
                    // joined with the original flags: "x|g" changed to "y" gives newId "y|g".
                    bool res = ChangeRetentionTimeIntern(locRef.Data, newRetDate, out var changedId);
                    if (res && !string.IsNullOrEmpty(changedId))
                    {
                        locRef.Data = changedId;
                        newId = locRef.FullData;
                    }
                    else
                    {
                        // newId is null whenever the change failed or the subclass reported no new
                        // id.
                        newId = null;
                    }

                    return res;
                }
                catch (System.Exception exc)
                {
                    this.Log.Error($"Unable to change the retention time of a file: '{fileId}', new Date {newRetDate} : {exc}");
                    throw;
                }
            }
        }
        
        /// <summary>
        /// Static so it can check any IHybridStoreLocation, not only subclasses of this type.
        /// </summary>
        public static void VerifyWriteEnabled(IHybridStoreLocation location, string fileid)
        {
            if (location.ReadOnly)
            {
                throw new HybridStoreException(HybridStoreStatus.LocationReadOnly, "The location {0} is readonly (FileId: {1})!", location.Name, fileid);
            }
        }

        /// <summary>
        /// Throws FileIsProtected while a file may not be deleted yet and returns normally once its
        /// retention date is past. A date at or beyond RetentionTime.ForeverUtc is compared
        /// unconverted and reported as protected forever; other dates are converted to UTC first,
        /// so a date in the future throws and yesterday passes.
        /// </summary>
        public static void VerifyRetentionDate(IHybridStoreLocation location, string fileid, DateTime retentionDate)
        {
            if (retentionDate >= RetentionTime.ForeverUtc)
            {
                throw new HybridStoreException(HybridStoreStatus.FileIsProtected, "The store {0} cannot delete the file '{1}', it is protected {2}.", location.Name, fileid, "Protected Forever!");
            }

            if (retentionDate.ToUniversalTime() > DateTime.UtcNow)
            {
                throw new HybridStoreException(HybridStoreStatus.FileIsProtected, "The location {0} cannot delete the file '{1}', it is protected until {2} (Utc: ({3}) .", location.Name, fileid, retentionDate, retentionDate.ToUniversalTime());
            }
        }

        /// <summary>
        /// Temp folders from CommonSettings are set before the subclass Init runs, so that Init
        /// sees them; a null setting leaves the current values.
        /// </summary>
        public void Init(string name, byte[] config, CommonSettings setting)
        {
            if(setting != null)
            {
                tempDirRead = setting.TempDirRead;
                tempDirWrite = setting.TempDirWrite;
            }
            Init(name, config);
        }
    }
}
