/*
 * Stores each file through a native client library reached by P/Invoke. Init joins the addresses
 * into one pool address, opens the pool and sets its options, and every later call shares that
 * pool handle until Dispose closes it. A write creates a clip, sets its retention period, streams
 * the content into the blob of one tag through BlobWriteStream, and writes the clip; the returned
 * clip id becomes the location reference. Reads, deletes and retention changes open the clip by
 * that id again. Every native result passes through Check, which turns a zero handle or a negative
 * code into a HybridStoreException built from the library's last error.
 */
using HybridStore.API;
using HybridStore.API.HsLocation;
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace HybridStore.Server.HsLocation
{
    /// <summary>
    /// Location on a Centera device: each file is a clip holding the content as the blob of one
    /// tag, embedded in the clip below the EmbeddedBlobs size; the clip id is the location
    /// reference. A clip keeps the retention period it was written with.
    /// </summary>
    public class CenteraLocation : HybridStoreLocationBase
    {
        /// <summary>
        /// Writes create the tag under this name and ReadBlob looks it up by the same name, so both
        /// sides must use one value.
        /// </summary>
        private const string BlobTag = "HybridStore";
        /// <summary>
        /// Error maps these last-error codes to FileNotFound and FileIsProtected, and
        /// DeleteFileIntern compares against the first one to report "not deleted" instead of
        /// throwing.
        /// </summary>
        private const int ErrorClipNotFound = -10002;
        private const int ErrorRetention = -10003;

        /// <summary>
        /// Holds the handle opened in Init. IntPtr.Zero means the pool is not open yet or is
        /// already closed, which lets Dispose run more than once.
        /// </summary>
        private IntPtr pool = IntPtr.Zero;

        public CenteraLocationSettings Settings { get; private set; }

        #region client library
        private const string ClientLibrary = "centera";

        /// <summary>
        /// The code treats IntPtr.Zero from the handle-returning calls and a negative value from
        /// the int-returning calls as failure; these are the two cases the Check overloads test.
        /// </summary>
        [DllImport(ClientLibrary)] private static extern IntPtr centera_pool_open(string address);
        [DllImport(ClientLibrary)] private static extern void centera_pool_close(IntPtr pool);
        [DllImport(ClientLibrary)] private static extern int centera_pool_set_option(IntPtr pool, string name, long value);
        [DllImport(ClientLibrary)] private static extern int centera_last_error();
        [DllImport(ClientLibrary)] private static extern void centera_last_error_text(StringBuilder text, int size);
        [DllImport(ClientLibrary)] private static extern IntPtr centera_clip_create(IntPtr pool, string name);
        [DllImport(ClientLibrary)] private static extern IntPtr centera_clip_open(IntPtr pool, string clipId);
        [DllImport(ClientLibrary)] private static extern int centera_clip_set_retention(IntPtr clip, long seconds);
        [DllImport(ClientLibrary)] private static extern int centera_clip_write(IntPtr clip, StringBuilder clipId, int size);
        [DllImport(ClientLibrary)] private static extern void centera_clip_close(IntPtr clip);
        [DllImport(ClientLibrary)] private static extern int centera_clip_delete(IntPtr pool, string clipId);
        [DllImport(ClientLibrary)] private static extern IntPtr centera_tag_create(IntPtr clip, string name);
        [DllImport(ClientLibrary)] private static extern IntPtr centera_clip_get_tag(IntPtr clip, string name);
        [DllImport(ClientLibrary)] private static extern int centera_tag_blob_write(IntPtr tag, byte[] buffer, int offset, int count);
        [DllImport(ClientLibrary)] private static extern long centera_tag_blob_size(IntPtr tag);
        [DllImport(ClientLibrary)] private static extern int centera_tag_blob_read(IntPtr tag, [Out] byte[] buffer, int offset, int count, long position);
        #endregion

        public override string ClassFullName()
        {
            return typeof(CenteraLocation).FullName;
        }

        public override bool SupportRetentionTime => true;

        public override bool SupportRetentionTimeChange => true;

        public override bool SupportRangeRead => true;

        public override void Init(string name, byte[] config)
        {
            if (config == null)
            {
                throw new HybridStoreException(HybridStoreStatus.ConfigInvalidError, $"No configuration data found for Location '{name}'!");
            }
            // Parses the XML bytes into settings, then continues in the typed overload, which
            // makes all further checks.
            Init(name, Utils.ReadXmlForStore<CenteraLocationSettings>(name, config));
        }

        public void Init(string name, CenteraLocationSettings settings)
        {
            InitBase(name, settings);
            Settings = settings;
            if (settings.Addresses == null || settings.Addresses.Length == 0)
            {
                throw new HybridStoreException(HybridStoreStatus.ConfigInvalidError, $"The location '{name}' has no addresses!");
            }

            // The pool address lists the access nodes, then '?' and the authentication file if set.
            string address = string.Join(",", settings.Addresses);
            // For example, addresses n1 and n2 with authentication file f give "n1,n2?f"; without
            // an authentication file the address is just "n1,n2".
            if (!string.IsNullOrEmpty(settings.Authentication))
            {
                address += "?" + settings.Authentication;
            }
            log.Information("Open the pool {Address} (EmbeddedBlobs: {EmbeddedBlobs})", address, settings.EmbeddedBlobs);

            // Check throws on a zero handle, so pool keeps IntPtr.Zero unless the open succeeds.
            // The options below need the open pool.
            pool = Check(centera_pool_open(address), "open the pool " + address);
            try
            {
                Check(centera_pool_set_option(pool, "embedded_threshold", settings.EmbeddedBlobs), "set the embedded blob size");
                Check(centera_pool_set_option(pool, "connection_cache_size", settings.MaxConnectionCacheSize), "set the connection cache size");
                Check(centera_pool_set_option(pool, "connection_cache_timeout", settings.MaxConnectionCacheTimeSeconds), "set the connection cache time");
            }
            catch
            {
                // A location whose Init fails is dropped undisposed (HybridStoreServer), so the pool is closed here.
                Dispose();
                throw;
            }
        }

        /// <summary>
        /// The retention period is set before the tag is created. The clip is written only after
        /// the blob stream is disposed. The finally block closes the clip handle whether or not the
        /// write succeeds, so a failure returns no reference.
        /// </summary>
        public override LocationRef WriteFileIntern(Stream data, string suggestedId, string checkSum, long size, DateTime retentionDate)
        {
            LocationRef locRef = new LocationRef();
            IntPtr clip = Check(centera_clip_create(pool, suggestedId), "create a clip for " + suggestedId);
            try
            {
                Check(centera_clip_set_retention(clip, RetentionPeriod(retentionDate)), "set the retention of " + suggestedId);
                IntPtr tag = Check(centera_tag_create(clip, BlobTag), "create a tag for " + suggestedId);
                using (var blob = new BlobWriteStream(this, tag))
                {
                    // locRef goes by ref into CopyToLocationStream; its Data is set below from the
                    // written clip id.
                    CopyToLocationStream(data, suggestedId, checkSum, size, blob, ref locRef);
                }
                locRef.Data = WriteClip(clip, suggestedId);
                return locRef;
            }
            finally
            {
                centera_clip_close(clip);
            }
        }

        public override Stream ReadFileIntern(LocationRef fileId, string checkSum)
        {
            // A negative length makes ReadBlob read from 0 to the end of the blob.
            return ReadBlob(fileId.Data, 0, -1);
        }

        public override Stream ReadFileRangeInternal(LocationRef fileRef, string checksum, long position, long length)
        {
            return ReadBlob(fileRef.Data, position, length);
        }

        public override bool DeleteFileIntern(LocationRef fileId)
        {
            // A zero result means the clip was deleted. For any other result, the library's last
            // error decides between false and an exception.
            if (centera_clip_delete(pool, fileId.Data) == 0)
            {
                return true;
            }

            // An unknown clip counts as "not deleted", not as an error.
            if (centera_last_error() == ErrorClipNotFound)
            {
                return false;
            }
            throw Error("delete the clip " + fileId.Data);
        }

        /// <summary>
        /// A changed clip is stored as a new clip with an id of its own; the old clip stays under
        /// its old retention.
        /// </summary>
        public override bool ChangeRetentionTimeIntern(string fileId, DateTime newRetDate, out string newId)
        {
            IntPtr clip = Check(centera_clip_open(pool, fileId), "open the clip " + fileId);
            try
            {
                Check(centera_clip_set_retention(clip, RetentionPeriod(newRetDate)), "set the retention of " + fileId);
                // fileId only labels the error message. newId is the id that WriteClip returns for
                // the clip with the new period.
                newId = WriteClip(clip, fileId);
                return true;
            }
            finally
            {
                centera_clip_close(clip);
            }
        }

        public override void Dispose()
        {
            // Resetting to Zero after closing keeps a second Dispose from closing the same handle
            // twice.
            if (pool != IntPtr.Zero)
            {
                centera_pool_close(pool);
                pool = IntPtr.Zero;
            }
        }

        /// <summary>
        /// Seconds from now until the retention date; -1 protects forever, 0 not at all.
        /// </summary>
        private static long RetentionPeriod(DateTime retentionDate)
        {
            // Dates at or beyond ForeverUtc return -1 before any subtraction is done.
            if (retentionDate >= RetentionTime.ForeverUtc)
            {
                return -1;
            }
            // A local date is converted to UTC first. For example, a date 90.2 s ahead rounds up
            // to 91, so the period never ends early; a date now or in the past gives 0.
            double seconds = (retentionDate.ToUniversalTime() - DateTime.UtcNow).TotalSeconds;
            return seconds > 0 ? (long)Math.Ceiling(seconds) : 0;
        }

        private string WriteClip(IntPtr clip, string fileName)
        {
            // The capacity of 128 is passed as the buffer size that the library may fill with the
            // id.
            var clipId = new StringBuilder(128);
            Check(centera_clip_write(clip, clipId, clipId.Capacity), "write the clip for " + fileName);
            return clipId.ToString();
        }

        /// <summary>
        /// Reads the blob from position on (to the end when length is negative); up to
        /// MaxMemStream bytes into memory, more into a temporary file that is deleted on close.
        /// </summary>
        private Stream ReadBlob(string clipId, long position, long length)
        {
            IntPtr clip = Check(centera_clip_open(pool, clipId), "open the clip " + clipId);
            try
            {
                IntPtr tag = Check(centera_clip_get_tag(clip, BlobTag), "find the blob of the clip " + clipId);
                long size = centera_tag_blob_size(tag);
                // For example, with size 1000, position 200 and length 300, end is 500; with
                // length -1, end is 1000. A position beyond the size yields an empty stream,
                // because the loop never runs.
                long end = length < 0 ? size : Math.Min(size, position + length);
                // The boundary is inclusive: a range of exactly MaxMemStream bytes still goes into
                // memory.
                Stream result = end - position <= Settings.MaxMemStream ? new MemoryStream()
                    : new FileStream(ServerUtils.GetTempFile(tempDirRead), FileMode.Create, FileAccess.ReadWrite, FileShare.Read, 32 * 1024, FileOptions.DeleteOnClose);
                try
                {
                    var buffer = new byte[64 * 1024];
                    // Reads in 64 KiB steps at absolute blob positions, and the last request is
                    // cut to end - pos. For example, 150000 bytes from position 0 are read as
                    // 65536, 65536 and 18928.
                    for (long pos = position; pos < end; pos += buffer.Length)
                    {
                        int read = Check(centera_tag_blob_read(tag, buffer, 0, (int)Math.Min(buffer.Length, end - pos), pos), "read the blob of the clip " + clipId);
                        result.Write(buffer, 0, read);
                    }
                    // The stream is rewound so the caller reads from the first byte of the range.
                    result.Position = 0;
                    return result;
                }
                catch
                {
                    // Disposes the partly filled stream; a temporary file is removed on close by
                    // DeleteOnClose.
                    result.Dispose();
                    throw;
                }
            }
            finally
            {
                // The data has already been copied out, so the returned stream does not depend on
                // the clip staying open.
                centera_clip_close(clip);
            }
        }

        private IntPtr Check(IntPtr handle, string action)
        {
            return handle != IntPtr.Zero ? handle : throw Error(action);
        }

        private int Check(int result, string action)
        {
            // Non-negative results pass through unchanged, which is how the byte count of
            // centera_tag_blob_read reaches the read loop.
            return result >= 0 ? result : throw Error(action);
        }

        private HybridStoreException Error(string action)
        {
            // Reads the last error code and its text from the library. Codes other than the two
            // mapped ones become UnknownError, and the message names the location, the action, the
            // text and the code.
            int code = centera_last_error();
            var text = new StringBuilder(512);
            centera_last_error_text(text, text.Capacity);
            var status = code switch
            {
                ErrorClipNotFound => HybridStoreStatus.FileNotFound,
                ErrorRetention => HybridStoreStatus.FileIsProtected,
                _ => HybridStoreStatus.UnknownError,
            };
            return new HybridStoreException(status, "The location {0} is unable to {1}: {2} ({3})", Name, action, text, code);
        }

        /// <summary>
        /// Write-only stream into the blob of a tag.
        /// </summary>
        private class BlobWriteStream : Stream
        {
            private readonly CenteraLocation location;
            private readonly IntPtr tag;
            /// <summary>
            /// Counts the bytes accepted so far; it backs both Length and Position, because the
            /// stream cannot seek.
            /// </summary>
            private long written;

            public BlobWriteStream(CenteraLocation location, IntPtr tag)
            {
                this.location = location;
                this.tag = tag;
            }

            public override void Write(byte[] buffer, int offset, int count)
            {
                // Check throws on a negative return, so count is added only after a successful
                // write. Bytes go straight to the library without buffering here.
                location.Check(centera_tag_blob_write(tag, buffer, offset, count), "write the blob");
                written += count;
            }

            public override bool CanRead => false;
            public override bool CanSeek => false;
            public override bool CanWrite => true;
            public override long Length => written;
            public override long Position { get => written; set => throw new NotSupportedException(); }
            /// <summary>
            /// Flush has nothing to do, since every Write already passes its bytes to the library.
            /// </summary>
            public override void Flush() { }
            public override int Read(byte[] buffer, int offset, int count) => throw new NotSupportedException();
            public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
            public override void SetLength(long value) => throw new NotSupportedException();
        }
    }
}
