/*
 * Presents several files holding the same content as one Stream. After OpenForWrite, every path is
 * created through Win32 CreateFile and each write goes to all copies, in parallel when there are
 * several; reads across several written copies compare the bytes and throw a data-corruption
 * exception on a mismatch. After OpenForRead, only the first path that opens is used and the rest
 * are kept as fallbacks: when an operation on the open copy throws, the next copy is opened at the
 * shared logical position and tried. FinishAndCheck flushes each copy, can verify an MD5 checksum
 * by rereading it, and applies retention as the last access time plus the ReadOnly attribute.
 * Rollback deletes newly created files, and Close releases all handles unless IgnoreCloseCalls is
 * set.
 */
using Pam.Archive;
using NorneniaDataCorruptionException = Pam.Archive.PamDataCorruptionException;
using HybridStore.API;
using HybridStore.API.HsLocation;
using Serilog;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

namespace HybridStore.Server.HsLocation
{
    /// <summary>
    /// Keeps an ordered list of copies and one logical position. Which copies are open depends on
    /// whether OpenForRead or OpenForWrite ran last, and most members act only on the open ones.
    /// </summary>
    public class MultipleFileStream : Stream, IDisposable
    {
        /// <summary>
        /// For the netAppWorm and s3NetAppWorm retention types, ToFileTimeWithCheck rejects
        /// retention dates at or past this value.
        /// </summary>
        private static readonly DateTime NetAppMax = new DateTime(2071, 1, 19, 3, 14, 07); // 39 Bit
        /// <summary>
        /// This is 2^31-1 seconds after UnixEpoch, the largest signed 32-bit Unix time. For those
        /// retention types, dates from here on are shifted back by that span.
        /// </summary>
        private static readonly DateTime UnixMax = new DateTime(2038, 1, 19, 3, 14, 07);
        private static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0);

        private FileMode _mode;
        private FileAccess _access;
        private FileShare _share;

        /// <summary>
        /// Logical byte offset shared by all copies. OpenNext places a newly opened copy here, so a
        /// fallback copy continues where the failed one stopped. Read and Write advance it by the
        /// bytes transferred.
        /// </summary>
        private long _position;
        private FilePathRetention _retentionType;
        /// <summary>
        /// Wildcard characters that make OpenNext resolve a path through a directory search before
        /// opening it.
        /// </summary>
        private static readonly char[] s_ExpandNeeded = new[] { '*', '?' };
        private ILogger _log;

        /// <summary>
        /// In read mode the entries are alternatives, and normally only one is open at a time. In
        /// write mode every entry holds an open stream and receives every write.
        /// </summary>
        private List<MFile> _files;
        /// <summary>
        /// Set by OpenForRead and cleared by OpenForWrite. It chooses between failover reading and
        /// compare-all reading in Read, and it gates HasNextFile and UseNextForRead.
        /// </summary>
        private bool _readMode;
        /// <summary>
        /// Pairs one path with its stream. The file field is null whenever the copy is closed, so
        /// IsOpen carries the whole open/closed state.
        /// </summary>
        private class MFile : IDisposable
        {
            /// <summary>
            /// OpenNext may replace this with the path that ExpandFilePath found.
            /// </summary>
            public string fullPath;
            public FileStream? file;
            
            public MFile()
            {
                this.fullPath = "<not set>";
            }

            public MFile(string path)
            {
                this.fullPath = path;
            }

            [MemberNotNullWhen(true, nameof(file))]
            public bool IsOpen
            {
                [MemberNotNullWhen(true, nameof(file))]
                get => this.file != null;
            }

            /// <summary>
            /// Closing also clears the reference, so a later OpenNext opens the path again and a
            /// second call does nothing. No flush happens unless it is asked for.
            /// </summary>
            public void Close(bool flush = false)
            {
                if (this.file != null)
                {
                    if (flush)
                    {
                        this.file.Flush();
                    }

                    this.file.Close();
                    this.file = null;
                }
            }

            public override string ToString()
            {
                return $"{this.fullPath} (open: {this.file != null})";
            }

            /// <summary>
            /// Closes without flushing.
            /// </summary>
            public void Dispose()
            {
                this.Close();
                GC.SuppressFinalize(this);
            }
        }

        /// <summary>
        /// Binds Win32 SetFileTime under another name. The two nint arguments are passed as zero,
        /// which leaves the creation and last write times unchanged, so only the last access time
        /// is written. A return of zero means failure, and SetLastError makes the code available
        /// through GetLastWin32Error.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "SetFileTime", ExactSpelling = true, SetLastError = true)]
        internal static extern int SetFileLastAccessTime(SafeHandle hFile, nint lpCreationTime, ref long lpLastAccessTimeUnused, nint lpLastWriteTimeUnused);

        [DllImport("kernel32.dll", ExactSpelling = true, SetLastError = true)]
        internal static extern int GetFileTime(SafeHandle hFile, ref long lpCreationTime, ref long lpLastAccessTime, ref long lpLastWriteTime);

        /// <summary>
        /// FileShare, FileMode and FileAttributes are passed as their integer values for the Win32
        /// share, creation disposition and flags parameters. Failure comes back as an invalid
        /// handle.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        public static extern Microsoft.Win32.SafeHandles.SafeFileHandle CreateFile(
            [MarshalAs(UnmanagedType.LPTStr)] string filename,
            [MarshalAs(UnmanagedType.U4)] uint access,
            [MarshalAs(UnmanagedType.U4)] FileShare share,
            nint securityAttributes,
            [MarshalAs(UnmanagedType.U4)] FileMode creationDisposition,
            [MarshalAs(UnmanagedType.U4)] FileAttributes flagsAndAttributes,
            nint templateFile);

        /// <summary>
        /// Logs through the global Serilog logger under a fixed source context.
        /// </summary>
        public MultipleFileStream(FilePathRetention retentionType = FilePathRetention.none)
        {
            this._retentionType = retentionType;
            this._files = new List<MFile>();
            this._log = Log.ForContext(Serilog.Core.Constants.SourceContextPropertyName, "HybridStore.Server.HsLocation.FilePathLocation", false);
        }

        public MultipleFileStream(FilePathRetention retentionType, ILogger log)
        {
            this._retentionType = retentionType;
            this._files = new List<MFile>();
            this._log = log;
        }

        /// <summary>
        /// Opens the first path that succeeds and keeps later paths as unopened fallbacks. Trace
        /// with paths A, B, C where A is missing: OpenNext(A) throws before the Add, so A is
        /// dropped and _files stays empty; B then meets Count == 0, is opened and added; C is added
        /// closed, giving [B open, C closed]. Errors are swallowed as long as one path opened; if
        /// none did, the last exception is rethrown. An empty sequence leaves no files and throws
        /// nothing.
        /// </summary>
        public void OpenForRead(
          IEnumerable<string> filePaths,
          FileMode mode = FileMode.Open,
          FileAccess access = FileAccess.Read,
          FileShare fileShare = FileShare.Write | FileShare.Delete | FileShare.Read)
        {
            // Releases earlier handles and empties the list, so the Count == 0 test below picks
            // the first path that opens.
            this.Close();
            this._position = 0L;
            this._access = access;
            this._share = fileShare;
            this._mode = mode;
            this._readMode = true;
            bool opened = false;
            System.Exception? lastException = null;
            foreach (var path in filePaths)
            {
                try
                {
                    this._log.DebugLog(() => $"OpenForRead: '{path}'");
                    var file = new MFile(path);
                    // A path is opened only while the list is still empty; later paths join as
                    // closed entries.
                    if (this._files.Count == 0)
                    {
                        this.OpenNext(file);
                        opened = true;
                    }

                    _files.Add(file);
                }
                catch (System.Exception ex)
                {
                    lastException = ex;                   
                }
            }

            if (lastException != null)
            {
                if (!opened)
                {
                    throw lastException;
                }
            }

            this._position = 0L;
        }

        /// <summary>
        /// Creates every path with its own Win32 handle. The first failure throws an IOException
        /// carrying the Win32 message, and handles created before it stay in _files, where Rollback
        /// or Close can release them.
        /// </summary>
        public void OpenForWrite(
          IEnumerable<string> filePaths,
          FileMode mode = FileMode.CreateNew,
          FileAccess access = FileAccess.ReadWrite,
          FileShare fileShare = FileShare.Read)
        {
            this.Close();
            this._position = 0L;
            this._access = access;
            this._share = fileShare;
            this._mode = mode;
            this._readMode = false;
            // With retention none the files are created with the ReadOnly attribute. Otherwise no
            // attributes are requested here, and ReadOnly is applied later by
            // SetRetentionAfterClose.
            var attributes = FileAttributes.None;
            if (this._retentionType == FilePathRetention.none)
            {
                attributes = FileAttributes.ReadOnly;
            }

            // Maps FileAccess onto the Win32 access mask. The ReadWrite value is the union of the
            // Read and Write values, and it is also the default for any other input.
            uint win32Access = 0xC0000000;
            switch (access)
            {
                case FileAccess.Read:
                    win32Access = 0x80000000;
                    break;
                case FileAccess.ReadWrite:
                    win32Access = 0xC0000000;
                    break;
                case FileAccess.Write:
                    win32Access = 0x40000000;
                    break;
            }

            foreach (var path in filePaths)
            {
                this._log.DebugLog(() => $"OpenForWrite: '{path}'");
                var file = new MFile(path);
                var fileHandle = MultipleFileStream.CreateFile(
                    path,
                    win32Access,
                    this._share,
                    nint.Zero,
                    this._mode,
                    attributes,
                    nint.Zero);
                if (fileHandle.IsInvalid)
                {
                    var exception = new Win32Exception(Marshal.GetLastWin32Error());
                    throw new IOException(exception.Message, exception.HResult);
                }
                
                // The FileStream takes over the handle, and its access must match the rights
                // requested above.
                file.file = new FileStream(fileHandle, this._access);
                this._files.Add(file);
            }
        }

        public FilePathRetention RetentionType
        {
            get => this._retentionType;
            set => this._retentionType = value;
        }

        /// <summary>
        /// Runs one operation on every entry. With one entry the synchronous action runs; with
        /// several, each stream starts its asynchronous write and Task.WaitAll blocks until all
        /// finish, so a failure on any copy surfaces as an AggregateException. With zero entries
        /// the task array is empty and nothing happens. Every entry must be open, because GetStream
        /// throws otherwise.
        /// </summary>
        private void DoForAllAsync(
            Func<FileStream, Task> funcMultiple,
            Action<FileStream> funcSingle,
            string method)
        {
            int fileCount = this._files.Count;
            if (fileCount == 1)
            {
                funcSingle(GetStream(_files, 0, method));
            }
            else
            {
                var tasks = new Task[fileCount];
                for (int o = 0; o < fileCount; o++)
                {
                    tasks[o] = funcMultiple(GetStream(_files, o, method));
                }

                Task.WaitAll(tasks);
            }
        }

        /// <summary>
        /// Visits every entry, whether it is open or not.
        /// </summary>
        private void DoForAllFiles(Action<MFile> function)
        {
            foreach (var file in this._files)
            {
                function(file);
            }
        }

        /// <summary>
        /// Works like DoForAllAsync but sequentially. The first closed entry throws, and entries
        /// before it have already been changed by then.
        /// </summary>
        private void DoForAll(
            Action<FileStream> function,
            string method)
        {
            foreach (var file in this._files)
            {
                if (file.file == null)
                {
                    throw new HybridStoreException(HybridStoreStatus.InternalProgramError, $"The file should be {method} but it is not opened (Path: {file.fullPath})!");
                }
                function(file.file);
            }
        }

        /// <summary>
        /// Skips closed entries silently, so in read mode only the current copy is touched.
        /// </summary>
        private void DoForAllOpen(Action<FileStream> function)
        {
            foreach (var file in this._files)
            {
                if (file.IsOpen)
                {
                    function(file.file);
                }
            }
        }

        /// <summary>
        /// Opens a closed entry with the mode, access and share stored by the last Open call,
        /// resolving wildcards first; an entry that is already open is only repositioned. Either
        /// way the stream ends up at _position.
        /// </summary>
        private void OpenNext(MFile mfile)
        {
            if (!mfile.IsOpen)
            {
                if (ExpandNeeded(mfile.fullPath))
                {
                    mfile.fullPath = ExpandFilePath(mfile.fullPath);
                }

                mfile.file = new FileStream(
                    mfile.fullPath,
                    this._mode,
                    this._access,
                    this._share);
            }

            mfile.file.Position = this._position;
        }

        /// <summary>
        /// Returns true only when '*' or '?' appears after the first character. For example,
        /// "data*.bin" is expanded but "*.bin" is not, and null gives false.
        /// </summary>
        public static bool ExpandNeeded(string path)
        {
            if (path == null)
            {
                return false;
            }

            return path.IndexOfAny(MultipleFileStream.s_ExpandNeeded) > 0;
        }

        /// <summary>
        /// Splits the path at its last '\' or '/' into directory and name. The path must contain a
        /// separator; with none, idx is -1 and Substring throws.
        /// </summary>
        public static string ExpandFilePath(string fullPath, bool throwException = true)
        {
            int idx = fullPath.LastIndexOfAny(new char[] { '\\', '/' });
            var path = fullPath.Substring(0, idx);
            var name = fullPath.Substring(idx + 1);
            return ExpandFilePath(path, name, throwException);
        }

        /// <summary>
        /// Searches only the given directory for files that share the part of the name before its
        /// first dot. For example, the name "doc?.v2.dat" becomes the pattern "doc?.*". Exactly one
        /// match returns its full path. Zero or several matches throw FileNotFoundException, or
        /// return an empty string when throwException is false.
        /// </summary>
        public static string ExpandFilePath(string path, string name, bool throwException = true)
        {
            var pureName = name.Split('.').First();
            var list = Directory.GetFiles(path, pureName + ".*", SearchOption.TopDirectoryOnly);
            if (list.Length != 1)
            {
                if (throwException)
                {
                    if (list.Length == 0)
                    {
                        throw new FileNotFoundException("Unable to find the specified file.", path + "\\" + name);
                    }
                    else
                    {
                        throw new FileNotFoundException("Unable to find the specified file.(more found)!", $"{path}\\{name}");
                    }
                }
                else
                {
                    return string.Empty;
                }
            }

            return list[0];
        }

        /// <summary>
        /// Finds the first open entry and reports whether any entry follows it. In write mode the
        /// result is false, and when no entry is open it is true.
        /// </summary>
        public bool HasNextFile
        {
            get
            {
                if (!this._readMode)
                {
                    return false;
                }

                for (int i = 0; i < this._files.Count; i++)
                {
                    if (this._files[i].IsOpen)
                    {
                        ++i;
                        return i < this._files.Count;
                    }
                }

                return true;
            }
        }

        /// <summary>
        /// Returns the path of the first open entry, or "" if all are closed. After wildcard
        /// expansion this is the resolved path.
        /// </summary>
        public string CurrentFile
        {
            get
            {
                for (int i = 0; i < this._files.Count; i++)
                {
                    if (this._files[i].IsOpen)
                    {
                        return this._files[i].fullPath;
                    }
                }

                return "";
            }
        }

        /// <summary>
        /// Moves reading from the current copy to the next entry. The first open entry is closed,
        /// the one after it is opened at position 0, and the result is true. If the open entry was
        /// the last one, it is still closed and false is returned, leaving nothing open. With no
        /// open entry the result is also false, and in write mode the call throws.
        /// </summary>
        public bool UseNextForRead()
        {
            if (!this._readMode)
            {
                throw new HybridStoreException(HybridStoreStatus.InternalProgramError, "Unable to switch to the next file for reading, if the files are opened for write!");
            }

            for (int i = 0; i < this._files.Count; i++)
            {
                if (this._files[i].IsOpen)
                {
                    this._files[i].Close();
                    if (i + 1 < this._files.Count)
                    {
                        // Resets the logical position because the next entry is read from its
                        // start.
                        this._position = 0L;
                        this.OpenNext(this._files[++i]);
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Runs function on the first open entry and returns its result. If it throws, that entry
        /// is closed and each later entry is opened through OpenNext at _position and tried in
        /// turn, so reads fail over to the next copy. When every attempt throws, the last exception
        /// is rethrown. When nothing is open and nothing threw, defaultIfNone is returned.
        /// </summary>
        private T DoForAnyOpen<T>(
          Func<FileStream, T> function,
          T defaultIfNone)
        {
            System.Exception? lastException = null;
            var firstRead = false;
            foreach (var file in this._files)
            {
                try
                {
                    // Closed entries are opened only after a failure; before that, the loop just
                    // looks for one that is already open.
                    if (firstRead)
                    {
                        this.OpenNext(file);
                    }

                    if (file.IsOpen)
                    {
                        return function(file.file);
                    }
                }
                catch (System.Exception ex)
                {
                    firstRead = true;
                    lastException = ex;
                    file.Close();
                }
            }

            if (lastException != null)
            {
                throw lastException;
            }

            return defaultIfNone;
        }

        public override bool CanRead => true;

        /// <summary>
        /// Like any DoForAnyOpen call this can trigger failover; with nothing open it returns true.
        /// </summary>
        public override bool CanSeek => DoForAnyOpen(fs => fs.CanSeek, true);

        /// <summary>
        /// Comes from the access given to the last Open call, not from the streams themselves.
        /// </summary>
        public override bool CanWrite => this._access.HasFlag(FileAccess.Write);

        /// <summary>
        /// Flush(true) also writes the operating system's buffers to disk. Closed entries are
        /// skipped.
        /// </summary>
        public override void Flush()
        {
            this.DoForAllOpen(fs => fs.Flush(true));
        }

        /// <summary>
        /// Flushes the entry to disk and optionally closes it. If check is given, the file is
        /// reread by path and its MD5 compared with check, and a mismatch throws a data-corruption
        /// exception with the expected and actual values. A null check skips the reread.
        /// </summary>
        private void FlushVerifyFile(Md5Value? check, MFile file, bool allowClose)
        {
            if (file.file == null)
            {
                throw new HybridStoreException(HybridStoreStatus.InternalProgramError, "The file should be flushed but it is not opened (Path: " + file.fullPath + ")!");
            }

            file.file.Flush(true);
            if (allowClose)
            {
                file.file.Close();
            }

            if (check != null)
            {
                // The share flags include Write, so this read handle can open while allowClose is
                // false and the writing handle is still held.
                using (FileStream fileStream = new FileStream(file.fullPath, FileMode.Open, FileAccess.Read, System.IO.FileShare.Read | System.IO.FileShare.Delete | System.IO.FileShare.Write, 4096, FileOptions.SequentialScan))
                {
                    Md5Value md5Value = Md5Value.CreateMD5(fileStream);
                    if (check != md5Value)
                    {
                        throw new NorneniaDataCorruptionException(this, check.AsString, md5Value.AsString);
                    }
                }
            }
        }

        /// <summary>
        /// Turns a Win32 error code into an IOException with the system message and HResult, as
        /// OpenForWrite does inline.
        /// </summary>
        private IOException CreateIOException(int lastError)
        {
            var exception = new Win32Exception(lastError);
            return new IOException(exception.Message, exception.HResult);
        }

        /// <summary>
        /// Converts a retention date to a UTC file time. For netAppWorm and s3NetAppWorm, dates at
        /// or past NetAppMax throw, and dates at or past UnixMax are moved back by UnixMax -
        /// UnixEpoch. For example, 2038-01-20 03:14:07, one day past UnixMax, becomes 1970-01-02
        /// 00:00:00 before conversion. Other retention types convert unchanged.
        /// </summary>
        private long ToFileTimeWithCheck(DateTime retentionDate)
        {
            if ((this._retentionType == FilePathRetention.netAppWorm) || (this._retentionType == FilePathRetention.s3NetAppWorm))
            {
                // Special handling for NetApps because of a bug with the 39 Bit seconds.
                if (retentionDate >= NetAppMax)
                {
                    throw new ArgumentOutOfRangeException(string.Format("The retention date for a NetApp can not exceed the date of {0}!", NetAppMax.ToShortDateString()));
                }

                if (retentionDate >= UnixMax)
                {
                    var newDate = retentionDate - (UnixMax - UnixEpoch);
                    this._log.DebugLog(() => $"NetApp Time: '{retentionDate}' -> {newDate}");
                    retentionDate = newDate;
                }
            }

            return retentionDate.ToFileTimeUtc();
        }

        /// <summary>
        /// Writes the retention date as the last access time through the still-open handle. Nothing
        /// happens when setTime is false or RetentionTime.IsForever holds. A closed entry throws,
        /// and a failing SetFileTime throws an IOException built from the Win32 error.
        /// </summary>
        private void SetRetentionBeforeClose(MFile file, bool setTime, DateTime retentionDate)
        {
            if (!RetentionTime.IsForever(retentionDate) && setTime)
            {
                if (file.file == null)
                {
                    throw new HybridStoreException(HybridStoreStatus.InternalProgramError, "The retention on the file should be set but it is not opened (Path: " + file.fullPath + ")!");
                }

                var fileTime = ToFileTimeWithCheck(retentionDate);
                if (MultipleFileStream.SetFileLastAccessTime(file.file.SafeFileHandle, nint.Zero, ref fileTime, nint.Zero) == 0)
                {
                    int lastError = Marshal.GetLastWin32Error();
                    throw this.CreateIOException(lastError);
                }
            }
        }

        /// <summary>
        /// Applies the ReadOnly attribute by path after the handle is closed. If the file is not
        /// read-only, the attribute is set. If it is already read-only and resetReadOnly is true,
        /// the attribute is cleared and set again in two separate calls. If it is already read-only
        /// and resetReadOnly is false, nothing changes.
        /// </summary>
        private void SetRetentionAfterClose(MFile file, bool setTime, DateTime retentionDate, bool resetReadOnly)
        {
            var path = file.fullPath;
            var attributes = File.GetAttributes(path);
            if (attributes.HasFlag(FileAttributes.ReadOnly))
            {
                if (!resetReadOnly)
                {
                    // one call is done earlier this time.
                    return;
                }

                attributes &= ~FileAttributes.ReadOnly;
                File.SetAttributes(path, attributes);
            }

            attributes |= FileAttributes.ReadOnly;
            File.SetAttributes(path, attributes);
        }

        /// <summary>
        /// Flushes, closes and optionally verifies every entry without touching retention. A null
        /// or empty checksum skips the MD5 comparison. The first mismatch throws and leaves later
        /// entries open.
        /// </summary>
        public void FinishAndCheck(string? checkSumTxt)
        {
            var checkSum = string.IsNullOrEmpty(checkSumTxt) ? null : new Md5Value(checkSumTxt!);
            foreach (var file in this._files)
            {
                this.FlushVerifyFile(checkSum, file, true);
                file.Close();
            }
        }

        /// <summary>
        /// Changes retention on existing files by path, independent of _files. The time is written
        /// only when a retention type is set and RetentionTime.IsProtected holds for the date. The
        /// ReadOnly attribute is added whenever it is missing. Disposing each temporary MFile
        /// closes its handle even if the change throws.
        /// </summary>
        public void ChangeRetention(IEnumerable<string> filePaths, DateTime retention)
        {
            var setTime = (this._retentionType != HybridStore.API.HsLocation.FilePathRetention.none)
                && HybridStore.API.RetentionTime.IsProtected(retention);
            foreach (var path in filePaths)
            {
                using (var mfile = new MFile(path))
                {
                    this.ChangeRetentionOfFile(retention, setTime, mfile);
                }
            }
        }

        /// <summary>
        /// Opens the path with the attribute read and write rights named below, and wraps the
        /// handle in a FileStream so SetRetentionBeforeClose can reach its SafeFileHandle. It then
        /// writes the time, closes the handle and adds ReadOnly if missing, without the
        /// clear-and-set step.
        /// </summary>
        private void ChangeRetentionOfFile(DateTime retention, bool setTime, MFile mfile)
        {
            this._log.DebugLog(() => $"ChangeRetention: '{mfile.fullPath}' -> {retention}");
            // FILE_READ_ATTRIBUTES (1 << 7) | FILE_WRITE_ATTRIBUTES (1 << 8)
            uint win32Access = (1 << 7) | (1 << 8);
            var fileHandle = MultipleFileStream.CreateFile(
                mfile.fullPath,
                win32Access,
                FileShare.ReadWrite,
                nint.Zero,
                FileMode.Open,
                FileAttributes.None,
                nint.Zero);
            if (fileHandle.IsInvalid)
            {
                var exception = new Win32Exception(Marshal.GetLastWin32Error());
                throw new IOException(exception.Message, exception.HResult);
            }

            // From here on the FileStream owns the handle, and mfile.Close releases it.
            mfile.file = new FileStream(fileHandle, FileAccess.ReadWrite);
            SetRetentionBeforeClose(mfile, setTime, retention);
            mfile.Close();
            SetRetentionAfterClose(mfile, setTime, retention, false);
            this._log.DebugLog(() => $"ChangeRetention: '{mfile.fullPath}' -> {retention} => OK");
        }

        /// <summary>
        /// Compares the window [offset, offset+length) of two buffers and throws a data-corruption
        /// exception describing the first difference. The same reference returns at once, and a
        /// null array or differing total lengths are reported before any byte is compared. For
        /// example, with offset 4, length 4, expected[5] = 3 and current[5] = 7, the report is
        /// "Value: 3, Index 5" against "Value: 7, Index 5".
        /// </summary>
        private void CheckArrays(byte[] expected, byte[] current, int offset, int length)
        {
            if (expected == current)
            {
                return;
            }

            if (expected == null)
            {
                throw new NorneniaDataCorruptionException(this, "<null>", "<set>");
            }

            if (current == null)
            {
                throw new NorneniaDataCorruptionException(this, "<set>", "<null>");
            }

            if (expected.Length != current.Length)
            {
                throw new NorneniaDataCorruptionException(this, $"Length: {expected.Length}", $"Length: {current.Length}");
            }

            // The span comparison is the fast check; the index loop below runs only after it has
            // found a difference.
            var left = new ReadOnlySpan<byte>(expected, offset, length);
            var right = new ReadOnlySpan<byte>(current, offset, length);
            if (!left.SequenceEqual(right))
            {
                // Suche die erste und einzige unterschiedliche Stelle:
                for (int i = offset; i < offset + length; i++)
                {
                    if (expected[i] != current[i])
                    {
                        throw new NorneniaDataCorruptionException(this, $"Value: {expected[i]}, Index {i}", $"Value: {current[i]}, Index {i}");
                    }
                }

                // fallback, wenn das voran gehende nichts gefunden hat.
                throw new NorneniaDataCorruptionException(this, Convert.ToBase64String(left), Convert.ToBase64String(right));
            }
        }

        /// <summary>
        /// Reads from the first copy and checks the same bytes in every other copy before
        /// returning. Every entry must be open, as after OpenForWrite, because a closed entry
        /// throws via GetStream. With one entry or none it is a plain Read, failover included.
        /// </summary>
        public int VerifyRead(byte[] array, int offset, int count)
        {
            if (this._files.Count <= 1)
            {
                return this.Read(array, offset, count);
            }

            // The scratch buffer has the same size as array, so the same offset addresses the same
            // window in both for CheckArrays.
            var toVerify = new byte[array.Length];
            int readBytes = GetStream(_files, 0, "verified").Read(array, offset, count);
            this._position += readBytes;
            for (int i = 1; i < this._files.Count; ++i)
            {
                // Asks each other copy for exactly readBytes, the count the first copy delivered,
                // and compares at the same offset.
                GetStream(_files, i, "verified").Read(toVerify, offset, readBytes);
                CheckArrays(array, toVerify, offset, readBytes);
            }

            return readBytes;
        }

        /// <summary>
        /// Finishes a write: each entry is flushed, optionally MD5-verified, and then given
        /// retention. For s3NetAppWorm, s3DellIsilon and s3DellIsilonCompliance, the stream is
        /// closed first and the path reopened through ChangeRetentionOfFile. The other types write
        /// the time through the still-open handle, close it, then clear and set ReadOnly again.
        /// setTime follows the same rule as in ChangeRetention.
        /// </summary>
        public void FinishAndCheck(string? checkSumTxt, DateTime retention)
        {
            var checkSum = string.IsNullOrEmpty(checkSumTxt) ? null : new Md5Value(checkSumTxt!);
            var setTime = (this._retentionType != HybridStore.API.HsLocation.FilePathRetention.none)
                && HybridStore.API.RetentionTime.IsProtected(retention);
            foreach (var file in this._files)
            {
                this._log.DebugLog(() => $"FinishAndCheck: '{file.fullPath}' -> md5: {checkSumTxt}, ret: {retention} type: {_retentionType}");
                if ((this._retentionType == HybridStore.API.HsLocation.FilePathRetention.s3NetAppWorm)
                    || (this._retentionType == HybridStore.API.HsLocation.FilePathRetention.s3DellIsilon)
                    || (this._retentionType == HybridStore.API.HsLocation.FilePathRetention.s3DellIsilonCompliance))
                {
                    // FlushVerifyFile closes the stream here, and file.Close then drops the
                    // reference, so ChangeRetentionOfFile can attach its own handle to the same
                    // entry.
                    FlushVerifyFile(checkSum, file, true);
                    file.Close();
                    this.ChangeRetentionOfFile(retention, setTime, file);
                }
                else
                {
                    // Verification runs with the write handle still open because
                    // SetRetentionBeforeClose needs that handle.
                    this.FlushVerifyFile(checkSum, file, false);
                    this._log.DebugLog(() => $"FinishAndCheck: '{file.fullPath}' -> {retention}");
                    this.SetRetentionBeforeClose(file, setTime, retention);
                    file.Close();
                    this.SetRetentionAfterClose(file, setTime, retention, true);
                    this._log.DebugLog(() => $"FinishAndCheck: '{file.fullPath}' -> {retention} => OK");
                }
            }
        }

        /// <summary>
        /// Deletes every entry's file, but only when the last Open used Create, CreateNew or
        /// Truncate; in other modes nothing is deleted. The entries stay in _files.
        /// </summary>
        public void Rollback()
        {
            if ((this._mode != FileMode.Create) && (this._mode != FileMode.CreateNew) && (this._mode != FileMode.Truncate))
            {
                // Rollback is only welcome for new and currently created files.
                return;
            }

            DoForAllFiles(mf =>
            {
                this._log.DebugLog(() => $"Rollback: '{mf.fullPath}'");
                mf.Close();
                if (File.Exists(mf.fullPath))
                {
                    // Resetting the attributes to Normal removes ReadOnly, which would otherwise
                    // make File.Delete fail.
                    File.SetAttributes(mf.fullPath, FileAttributes.Normal);
                    File.Delete(mf.fullPath);
                }
            });
        }

        /// <summary>
        /// Returns the length of the first open copy, with failover, or 0 when nothing is open.
        /// </summary>
        public override long Length => this.DoForAnyOpen(fs => fs.Length, 0L);

        public override long Position
        {
            get => this.DoForAnyOpen(fs => fs.Position, 0L);
            set
            {
                // Moves every open copy and records the offset, so copies that failover opens
                // later start there too.
                this.DoForAllOpen(fs => fs.Position = value);
                this._position = value;
            }
        }

        /// <summary>
        /// In read mode, or with a single entry, the open copy is read with failover. In write mode
        /// with several entries, the same compare-all path as VerifyRead is used.
        /// </summary>
        public override int Read(byte[] buffer, int offset, int count)
        {
            if (this._readMode || this._files.Count <= 1)
            {
                var readBytes = this.DoForAnyOpen(fs => fs.Read(buffer, offset, count), 0);
                this._position += readBytes;
                return readBytes;
            }
            else
            {
                var toVerify = new byte[buffer.Length];
                int readBytes = GetStream(_files, 0, "read").Read(buffer, offset, count);
                this._position += readBytes;
                for (int i = 1; i < this._files.Count; ++i)
                {
                    GetStream(_files, i, "read").Read(toVerify, offset, readBytes);
                    CheckArrays(buffer, toVerify, offset, readBytes);
                }

                return readBytes;
            }
        }

        /// <summary>
        /// Seeks every open copy, and _position takes the result of the last one. With nothing
        /// open, the previous _position is returned unchanged.
        /// </summary>
        public override long Seek(long offset, SeekOrigin origin)
        {
            this.DoForAllOpen(fs => this._position = fs.Seek(offset, origin));
            return this._position;
        }

        /// <summary>
        /// Every entry must be open; a closed one throws InternalProgramError.
        /// </summary>
        public override void SetLength(long value)
        {
            this.DoForAll(fs => fs.SetLength(value), "resized");
        }

        /// <summary>
        /// Writes the same buffer to every copy, in parallel when there are several, and advances
        /// the logical position by count rather than by any per-stream result.
        /// </summary>
        public override void Write(byte[] buffer, int offset, int count)
        {
            this.DoForAllAsync(fs => fs.WriteAsync(buffer, offset, count), fs => fs.Write(buffer, offset, count), "written");
            this._position += count;
        }

        /// <summary>
        /// Accesses an entry by index and names both the path and the index in the error when the
        /// entry is closed.
        /// </summary>
        private static FileStream GetStream(List<MFile> files, int idx, string method)
        {
            var file = files[idx];
            if (file.file == null)
            {
                throw new HybridStoreException(HybridStoreStatus.InternalProgramError, $"The file should be {method} but it is not opened (Path: {file.fullPath}, Index: {idx})!");
            }
            return file.file;
        }

        /// <summary>
        /// When true, Close only flushes the open copies and keeps every handle and entry.
        /// Dispose(bool) resets it to false.
        /// </summary>
        public bool IgnoreCloseCalls 
        {
            get => this._ignoreCloseCalls;
            set => this._ignoreCloseCalls = value;
        }

        private bool _ignoreCloseCalls;

        /// <summary>
        /// Clears the flag so that a following Close releases the handles.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            this._ignoreCloseCalls = false;
            base.Dispose(disposing);
        }

        /// <summary>
        /// Stream.Dispose only calls Close, so this one clears the flag through Dispose(bool) first.
        /// A wrapper that disposes this stream as a Stream still reaches Close alone and only
        /// flushes.
        /// </summary>
        public new void Dispose()
        {
            this.Dispose(true);
            base.Dispose();
        }

        /// <summary>
        /// Closes every copy without flushing and empties the list, so the next Open starts from an
        /// empty list. Stream's own Close is not called.
        /// </summary>
        public override void Close()
        {
            if (this._ignoreCloseCalls)
            {
                this.Flush();
                return;
            }

            foreach (var file in this._files)
            {
                file.Close();
            }

            this._files.Clear();
        }

        private int FileCount => this._files.Count;
    }
}
