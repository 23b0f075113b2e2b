/*
 * Keeps each stored file under every configured folder path, writing through MultipleFileStream to
 * one file per path, and connects any UNC path that has a password as a Windows network connection
 * for the life of the object. Init reads the settings, logs them with secrets masked and opens
 * those connections, and must run before any other member is used. Writes build a subfolder from
 * the current time and a shared counter, verify the written data and roll back on failure. Reads
 * fall back to the next copy when one fails, deletes remove every copy and prune emptied folders,
 * and verification checks each copy on its own. KeepInside checks every built path so that no id
 * can resolve outside its configured folder.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using HybridStore.API;
using HybridStore.API.HsLocation;
using Pam.Archive;
using Pam.Utils;
using System.Reflection;
using HybridStore.Server.Encryption;

namespace HybridStore.Server.HsLocation
{
    /// <summary>
    /// Holds one Windows network connection to a UNC path, opened by Connect and cancelled by
    /// CloseConnection, Dispose or the finalizer.
    /// </summary>
    internal class UncConnection : IDisposable
    {
        #region IDisposable Members

        /// <summary>
        /// Makes sure Dispose cancels the connection at most once, even when both Dispose and the
        /// finalizer run.
        /// </summary>
        bool disposed = false;

        [Obfuscation(Exclude = true, StripAfterObfuscation = true)]
        public void Dispose()
        {
            if (!disposed)
            {
                CloseConnection();
            }
            disposed = true;
            GC.SuppressFinalize(this);
        }
        #endregion

        #region WinApi

        enum ResourceScope : int
        {
            CONNECTED = 0x00000001,
            GLOBALNET = 0x00000002,
            REMEMBERED = 0x00000003,
            RECENT = 0x00000004,
            CONTEXT = 0x00000005
        }
        enum ResourceType : int
        {
            ANY = 0x00000000,
            DISK = 0x00000001,
            PRINT = 0x00000002,
            RESERVED = 0x00000008,
            UNKNOWN = -1
        }
        enum ResourceDisplayType : int
        {
            GENERIC = 0x00000000,
            DOMAIN = 0x00000001,
            SERVER = 0x00000002,
            SHARE = 0x00000003,
            FILE = 0x00000004,
            GROUP = 0x00000005,
            NETWORK = 0x00000006,
            ROOT = 0x00000007,
            SHAREADMIN = 0x00000008,
            DIRECTORY = 0x00000009,
            TREE = 0x0000000a,
            NDSCONTAINER = 0x0000000b
        }
        enum ResourceUsage : int
        {
            CONNECTABLE = 0x00000001,
            CONTAINER = 0x00000002,
            NOLOCALDEVICE = 0x00000004,
            SIBLING = 0x00000008,
            ATTACHED = 0x00000010,
            ALL = (CONNECTABLE | CONTAINER | ATTACHED)
        }

        /// <summary>
        /// Mirrors the Win32 NETRESOURCE layout that WNetAddConnection2 expects, with strings
        /// marshalled as Unicode to match the Unicode entry points.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        class NETRESOURCE
        {
            public ResourceScope dwScope;
            public ResourceType dwType;
            public ResourceDisplayType dwDisplayType;
            public ResourceUsage dwUsage;
            public string? lpLocalName;
            public string? lpRemoteName;
            public string? lpComment;
            public string? lpProvider;
        }
        [DllImport("Mpr.dll", EntryPoint = "WNetAddConnection2", CharSet = CharSet.Unicode)]
        static extern int WNetAddConnection2(NETRESOURCE netResource, string? password, string? username, uint flags);

        [DllImport("Mpr.dll", EntryPoint = "WNetGetLastError", SetLastError = false, CharSet = CharSet.Unicode)]
        static extern uint WNetGetLastError(ref int lpError, StringBuilder lpErrorBuf, int nErrorBufSize, StringBuilder lpNameBuf, int nNameBufSize);

        [DllImport("Mpr.dll", SetLastError = false, CharSet = CharSet.Unicode)]
        static extern uint WNetCancelConnection2(string lpName, uint dwFlags, int fForce);

        #endregion

        /// <summary>
        /// Set only after WNetAddConnection2 succeeds, so CloseConnection cancels only a connection
        /// this instance actually opened.
        /// </summary>
        string? uncServerName;

        /// <summary>
        /// An empty user name returns early, so no connection is made, uncServerName stays null and
        /// CloseConnection later reports success without calling Windows.
        /// </summary>
        public void Connect(string uncPath, string user, string password)
        {
            if (string.IsNullOrEmpty(user))
            {
                return;
            }
            NETRESOURCE nr = new NETRESOURCE()
            {
                lpLocalName = null,
                lpRemoteName = uncPath,
                lpProvider = null,
                dwType = ResourceType.ANY
            };

            var result = WNetAddConnection2(nr, password, user, 4); // 4 = CONNECT_INTERACTIVE (If set, an error is returned if the call is not interactive.)
            // A nonzero result is a Win32 error code and is raised as a Win32Exception carrying
            // that code, so Init fails for that location.
            if (result != 0)
            {
                throw new Win32Exception(result);
            }
            uncServerName = uncPath;
        }
        /// <summary>
        /// Returns true when there is nothing to cancel or when WNetCancelConnection2 returns 0,
        /// and false for any other result; it never throws.
        /// </summary>
        public bool CloseConnection()
        {
            if (string.IsNullOrEmpty(uncServerName))
            {
                return true;
            }
            var result = WNetCancelConnection2(uncServerName, 0, 0);
            return (result == 0);
        }

        ~UncConnection()
        {
            Dispose();
        }
    }
    /// <summary>
    /// A storage location that keeps each file as a set of copies, one under each entry of Paths,
    /// with optional retention, encryption and compression handled by the base class.
    /// </summary>
    public class FilePathLocation : HybridStoreLocationBase
    {
        public string UserName = null!;
        public string UserPass = null!;
        //Edit: is thread safe
        private static long s_counter = 0;

        public FilePathRetention RetentionType { get; set; }
        /// <summary>
        /// Paths
        /// </summary>
        public string[] Paths { get; set; } = Array.Empty<string>();


        /// <summary>
        /// Stays null until Init meets a UNC path with a password, and is set back to null by
        /// CloseAll and Dispose.
        /// </summary>
        DisposableList<UncConnection>? uncConnections = null;
        #region winapi

        [DllImport("Shlwapi.dll", CharSet = CharSet.Unicode)]
        static extern bool PathIsDirectoryEmpty(
            string directory
        );


        #endregion

        /// <summary>
        /// A null config throws; otherwise the XML is parsed into FilePathLocationSettings and
        /// handed to the typed Init below.
        /// </summary>
        public override void Init([NotNull]string name, byte[]? config)
        {
            if (config == null)
            {
                throw new HybridStoreException(HybridStoreStatus.ConfigInvalidError, $"No configuration data found for Location '{name}'!");
            }
            var settings = Utils.ReadXmlForStore<FilePathLocationSettings>(name, config!);
            Init(name, settings);
        }

        public override string ClassFullName()
        {
            return typeof(FilePathLocation).FullName!;
        }

        public override bool WrapStreamAutomatically => false;

        /// <summary>
        /// InitBase runs first so that base settings such as Compression are set before they are
        /// logged.
        /// </summary>
        public void Init([NotNull]string name, [NotNull]FilePathLocationSettings settings)
        {
            InitBase(name, settings);
            RetentionType = settings.RetentionType;
            UserName = settings.UserName ?? null!;
            UserPass = settings.UserPassDecrypted ?? null!;
            Paths = settings.Paths ?? Array.Empty<string>();
            EncryptionKey = settings.EncryptionKey ?? string.Empty;
            Encryption = settings.Encryption;

            log.InfoFormat("{0,-15} - {1}", "Name", name);
            log.InfoFormat("{0,-15} - {1}", nameof(settings.ReadOnly), settings.ReadOnly);
            log.InfoFormat("{0,-15} - {1}", nameof(Encryption), Encryption);
            // Secrets are logged only as "<empty>" or "<set>", never with their values.
            log.InfoFormat("{0,-15} - {1}", nameof(EncryptionKey), string.IsNullOrEmpty(EncryptionKey) ? "<empty>" : "<set>");
            log.InfoFormat("{0,-15} - {1}", nameof(Compression), Compression);
            log.InfoFormat("{0,-15} - {1}", "CompressionExclude", settings.CompressionExcludeTypesAsString);
            log.InfoFormat("{0,-15} - {1}", nameof(RetentionType), RetentionType);
            log.InfoFormat("{0,-15} - {1}", nameof(UserName), string.IsNullOrEmpty(UserName) ? "<empty>" : UserName);
            log.InfoFormat("{0,-15} - {1}", nameof(UserPass), string.IsNullOrEmpty(UserPass) ? "<empty>" : "<set>");

            // A location with no paths cannot hold new files, so it is made read-only and no
            // connections are opened.
            if (Paths == null || Paths.Length == 0)
            {
                ReadOnly = true;
                log.WarnFormat($"The location '{name}' has no paths defined, setting it to read-only");
                return;
            }

            foreach (var path in Paths)
            {
                log.InfoFormat("{0,-15} - {1}", "Path", path);

                // Only paths that start with two backslashes get a connection, and only when a
                // password is configured; local paths need none.
                if (path.StartsWith(@"\\") && UserPass.IsNotEmpty())
                {
                    uncConnections ??= new DisposableList<UncConnection>();

                    var conn = new UncConnection();
                    conn.Connect(path, UserName, UserPass);
                    uncConnections.Add(conn);
                }
            }
        }

        /// <summary>
        /// Builds the plain path for each configured folder with no pattern expansion;
        /// VerifyFileIntern expands the result itself when needed.
        /// </summary>
        private string[] GeneratePathsForRead(string fileId)
        {
            string[] paths = new string[Paths.Length];
            for (int i = 0; i < Paths.Length; i++)
            {
                paths[i] = KeepInside(Paths[i], Path.Combine(Paths[i], fileId));
            }
            return paths;
        }
        /// <summary>
        /// Rejects a path whose full form does not lie under the full form of basePath, and returns
        /// the path unchanged when it passes. For example, base "D:\s" and id "..\x\f" resolve to
        /// "D:\x\f", which does not start with "D:\s\", so an ArgumentException is thrown.
        /// </summary>
        private static string KeepInside(string basePath, string path)
        {
            if (string.IsNullOrEmpty(path))
                return path;

            string root = Path.GetFullPath(string.IsNullOrEmpty(basePath) ? "." : basePath);
            // The trailing separator stops a sibling folder from matching by prefix, for example
            // "D:\s2\f" against the root "D:\s".
            if (!root.EndsWith(Path.DirectorySeparatorChar) && !root.EndsWith(Path.AltDirectorySeparatorChar))
                root += Path.DirectorySeparatorChar;

            string full = Path.GetFullPath(path);
            if (!full.StartsWith(root, StringComparison.OrdinalIgnoreCase))
                throw new ArgumentException($"The file path '{path}' is outside of the location path '{basePath}'.");

            return path;
        }
        /// <summary>
        /// When MultipleFileStream.ExpandNeeded reports that the id needs expansion, ExpandFilePath
        /// builds each path instead of a plain combine; throwOnExpand is passed through unchanged.
        /// </summary>
        private string[] GeneratePaths(string fileId, bool throwOnExpand)
        {
            bool needExpand = MultipleFileStream.ExpandNeeded(fileId);

            string[] paths = new string[Paths.Length];
            for (int i = 0; i < Paths.Length; i++)
            {
                if (needExpand)
                {
                    //leite expandierten pfad ab
                    paths[i] = KeepInside(Paths[i], MultipleFileStream.ExpandFilePath(Paths[i], fileId, throwOnExpand));
                }
                else
                {
                    paths[i] = KeepInside(Paths[i], Path.Combine(Paths[i], fileId));
                }
            }
            return paths;
        }

        /// <summary>
        /// Used for writes: it creates the target folder under every configured path before
        /// returning the file paths, so opening with CreateNew finds its folder.
        /// </summary>
        private string[] GeneratePaths(string path, string fileName)
        {
            string[] paths = new string[Paths.Length];
            for (int i = 0; i < Paths.Length; i++)
            {
                string p = Path.Combine(Paths[i], path);
                if (!Directory.Exists(p))
                {
                    Directory.CreateDirectory(p);
                }
                paths[i] = KeepInside(Paths[i], Path.Combine(p, fileName));
            }
            return paths;
        }
        /// <summary>
        /// The increment is divided by 1024 and masked to 12 bits, giving 0 to 4095. For example,
        /// the 2048th call yields 2, which is written as "002"; after 4096 times 1024 calls the
        /// value starts again at 0.
        /// </summary>
        private long CounterValue()
        {
            //every 1024 files  the value grows by one
            //it spans over 4096 numbers
            return (Interlocked.Increment(ref s_counter) / 1024) & 0xFFF;
        }
        public override LocationRef WriteFileIntern(Stream data, string suggestedId, string? checkSum, long size, DateTime retentionDate)
        {

            using (var fileStream = new MultipleFileStream(RetentionType, Log))
            {
                var id = new LocationRef();
                DateTime now = DateTime.Now;
                // The relative folder is made of the year, month, day and hour segments plus the
                // counter as three hex digits, so files written in the same hour spread over up to
                // 4096 folders.
                string newDir = string.Format(@"{0:0000}\{1:00}\{2:00}\{3:00}\{4:x3}", now.Year, now.Month, now.Day, now.Hour, CounterValue());

                //redirect the compression check
                if (this.UseCompressionForWrite(suggestedId) == CompressionType.Zip)
                    suggestedId += ".gz";

                var resultId = Path.Combine(newDir, suggestedId);
                LogHelper.DebugLog(log, () => $"WriteFileIntern: Id:'{suggestedId}', Path: {newDir}");

                // FileMode.CreateNew makes the write fail rather than overwrite if a file of that
                // name already exists in any copy.
                fileStream.OpenForWrite(GeneratePaths(newDir, suggestedId),
                    FileMode.CreateNew, FileAccess.ReadWrite, FileShare.Read);

                try
                {
                    id.Data = resultId;
                    // A non-null result means the data is wrapped for encryption or compression,
                    // and the id may be updated to record how it was wrapped.
                    Stream? outStream = CreateStreamForWrite(suggestedId, fileStream, ref id);
                    if (outStream is not null)
                    {
                        #region Wrapped Stream (encrypted or compressed)
                        //wrapped Stream detected, copymd5 and check on the underlying stream
                        var dataCheck = ServerUtils.CopyWithCheck(data, outStream, checkSum, size);
                        FlushStream(outStream);

                        //close the left files
                        fileStream.Flush();
                        // The copies are rewound and their close calls suppressed so that
                        // disposing the read wrapper leaves fileStream open for FinishAndCheck.
                        fileStream.Position = 0;
                        fileStream.IgnoreCloseCalls = true;
                        using (var fileStreamread = this.CreateStreamForRead(id, fileStream, true))
                        {
                            if (fileStreamread is null)
                                throw new HybridStoreException(HybridStoreStatus.CheckSumError, "Error reading file for checksum check (file is null)");

                            // Reads back through the unwrapping stream and compares the result
                            // with the check taken from the source data during the copy.
                            ServerUtils.CheckFile(fileStreamread, dataCheck);
                        }
                        fileStream.IgnoreCloseCalls = false;

                        checkSum = null;  //checksum fits for the encrypted data only
                        #endregion
                    }
                    else
                    {
                        //normal Stream, copy with check if needed
                        checkSum = ServerUtils.CopyWithCheck(data, fileStream, checkSum, size).AsString;
                    }

                    // The retention date is passed to FinishAndCheck only when a retention type is
                    // configured.
                    if (SupportRetentionTime)
                    {
                        fileStream.FinishAndCheck(checkSum, retentionDate);
                    }
                    else
                    {
                        fileStream.FinishAndCheck(checkSum);
                    }
                }
                catch (Exception ex)
                {
                    //remove the remaining file
                    log.WarnFormat("Error writing file: {0} (Error: {1})", fileStream.CurrentFile, ex.Message);
                    // The original exception is rethrown after Rollback, so the caller sees the
                    // real cause of the failure.
                    fileStream.Rollback();
                    throw;
                }

                return id;
            }
        }

        /// <summary>
        /// Opens every copy, then tries them one after another: each attempt is verified against
        /// the checksum when one is given, and a failing copy makes the stream move on to the next
        /// one.
        /// </summary>
        public override Stream ReadFileIntern(LocationRef fileId, string? checkSum)
        {
            var fileStream = new MultipleFileStream(RetentionType, Log);

            Md5Value? checkValue = (checkSum is null) ? null : new(checkSum);

            fileStream.OpenForRead(GeneratePathsForRead(fileId.Data),
                FileMode.Open,
                FileAccess.Read,
                FileShare.Read | FileShare.Write | FileShare.Delete);

            Exception? rethrow = null;
            for (int i = 0; i < Paths.Length; i++)
            {
                try
                {
                    using (Stream? outStream = CreateStreamForRead(fileId, fileStream, true))
                    {
                        // A null wrapper means the file is stored as is, so the raw stream is
                        // verified, rewound and returned directly.
                        if (outStream is null)
                        {
                            if (checkValue is not null)
                            {
                                ServerUtils.CheckFile(fileStream, checkValue);
                                fileStream.Position = 0;
                            }
                            return fileStream;
                        }

                        // Close calls are suppressed while the probe wrapper is disposed, so the
                        // underlying copy stays open for the fresh wrapper that is returned below.
                        fileStream.IgnoreCloseCalls = true;
                        //only client with checksum
                        if (checkValue is not null)
                        {
                            ServerUtils.CheckFile(outStream, checkValue);
                            //ceck file can cause, that the encrypted buffer stream is closed...
                            fileStream.Position = 0;
                        }
                    }
                    fileStream.IgnoreCloseCalls = false;
                    // The wrapper used for the check has already been consumed, so a new one is
                    // created from the rewound stream for the caller.
                    return CreateStreamForRead(fileId, fileStream, false) ?? throw new HybridStoreException(HybridStoreStatus.CheckSumError, "Error reading file (file should be wrapped but is null)");
                }
                catch (Exception ex)
                {
                    rethrow = ex;
                    // With another copy left, the error is logged and reading moves on to it; on
                    // the last copy the stream is disposed and the exception propagates.
                    if (fileStream.HasNextFile)
                    {
                        log.WarnFormat("Error reading file, switch to next file: {0} (Error: {1})", fileStream.CurrentFile, ex.Message);
                        fileStream.UseNextForRead();
                    }
                    else
                    {
                        log.WarnFormat("Error reading file: {0} (Error: {1})", fileStream.CurrentFile, ex.Message);
                        fileStream.Dispose();
                        throw;
                    }
                    continue;
                }
            }

            // rethrow is still null only when the loop never ran, that is when Paths is empty.
            if (rethrow is null)
            {
                throw new Exception($"Unable to read file {fileId}, no more valid paths.");
            }

            throw rethrow;
        }
        /// <summary>
        /// Reads the whole file through ReadFileIntern and then limits it to the requested range
        /// with PartialStream.
        /// </summary>
        public override Stream ReadFileRangeInternal(LocationRef fileRef, string? checksum, long position, long length)
        {
            if (position > 0)
            {
                checksum = null; //checksum based on the while file, a read range does not cover this
            }

            return new PartialStream(ReadFileIntern(fileRef, checksum), position, length, true, false, true);
        }
        /// <summary>
        /// Deletes empty folders upward from the file and stops once the parent is no longer longer
        /// than the configured root. For example, with root "D:\s" (length 4) and file
        /// "D:\s\a\b\f", the folders "D:\s\a\b" and "D:\s\a" may be removed, but "D:\s" is not.
        /// </summary>
        private void DeleteParentDirectory(int rootPathLen, string path)
        {
            var parent = Path.GetDirectoryName(path);

            if (parent is null || rootPathLen >= parent.Length)
                return;

            if (PathIsDirectoryEmpty(parent))
            {
                Directory.Delete(parent);
                DeleteParentDirectory(rootPathLen, parent);
            }
        }
        /// <summary>
        /// Tries every copy and returns true if at least one existing copy was deleted; copies that
        /// are already gone are only logged.
        /// </summary>
        public override bool DeleteFileIntern(LocationRef fileId)
        {
            string[] paths = GeneratePaths(fileId.Data, false);
            bool result = false;
            var currFile = "";
            for (int i = 0; i < paths.Length; i++)
            {
                currFile = paths[i];
                FileInfo? fi = string.IsNullOrEmpty(currFile) ? null : new(currFile);
                try
                {
                    if (fi is not null && fi.Exists)
                    {
                        LogHelper.DebugLog(log, () => $"DeleteFileIntern: Path: '{currFile}' -> file found");

                        //check retention date
                        if (RetentionType != FilePathRetention.none && fi.IsReadOnly)
                        {
                            // The file's last access time is treated as its retention date, and it
                            // is checked only for read-only files when a retention type is set.
                            VerifyRetentionDate(this, currFile, fi.LastAccessTime);
                        }

                        //delete readonly files
                        if (fi.IsReadOnly)
                        {
                            // Read-only is cleared first because FileInfo.Delete fails on
                            // read-only files.
                            fi.IsReadOnly = false;
                        }

                        fi.Delete();

                        //delete empty directories
                        DeleteParentDirectory(Paths[i].Length, currFile);

                        result = true;
                    }
                    else
                    {
                        LogHelper.DebugLog(log, () => $"DeleteFileIntern: Path: '{currFile}' -> already deleted");
                    }
                }
                catch (IOException)
                {
                    //access denied is probably because of retention time
                    if (this.SupportRetentionTime && fi is not null)
                    {
                        VerifyRetentionDate(this, currFile, fi.LastAccessTime);
                    }
                    // A copy that could not be deleted is an error; a failure only while removing
                    // its empty folders is not.
                    if (File.Exists(currFile))
                        throw;
                }
            }
            return result;
        }
        /// <summary>
        /// Retention is changed on the copies in place, so the id stays the same and newId is null;
        /// the method returns true unless an exception is thrown.
        /// </summary>
        public override bool ChangeRetentionTimeIntern(string fileId, DateTime newRetDate, out string? newId)
        {
            string[] paths = GeneratePaths(fileId, true);

            using (var fileStream = new MultipleFileStream(RetentionType, Log))
            {
                fileStream.ChangeRetention(paths, newRetDate);
            }
            //id can't change
            newId = null;
            return true;
        }
        public override bool SupportRetentionTime { get => RetentionType != FilePathRetention.none; }
        public override bool SupportRetentionTimeChange { get => RetentionType != FilePathRetention.none; }
        public override bool SupportRangeRead => true;

        /// <summary>
        /// Cancels each connection directly and drops the list without disposing its entries.
        /// </summary>
        public void CloseAll()
        {
            if (uncConnections is not null)
            {
                foreach (UncConnection conn in uncConnections)
                {
                    conn.CloseConnection();
                }
                uncConnections = null;
            }
        }
        /// <summary>
        /// Hands the connection list to its own Dispose instead of cancelling each entry here.
        /// </summary>
        public override void Dispose()
        {
            if (uncConnections is not null)
            {
                uncConnections.Dispose();
                uncConnections = null;
            }
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Returns one entry per configured path, with the path index as LocationCounter; per-copy
        /// failures are recorded in the entry and not thrown.
        /// </summary>
        public override List<HsFileVerification> VerifyFileIntern(LocationRef fileId, string checkSum)
        {
            List<HsFileVerification> result = new();

            Md5Value checkValue = new Md5Value(checkSum);
            bool needExpand = MultipleFileStream.ExpandNeeded(fileId.Data);

            var fileList = this.GeneratePathsForRead(fileId.Data);

            for (int i = 0; i < fileList.Length; i++)
            {
                HsFileVerification entry = new();
                entry.LocationCounter = i;

                // The plain path is stored before the try, so an entry still names a file when
                // expansion fails.
                entry.FullPath = fileList[i];

                try
                {
                    string fileName = needExpand ? MultipleFileStream.ExpandFilePath(fileList[i], true)
                                                 : fileList[i];

                    entry.FullPath = fileName;

                    // Each copy is opened on its own as a FileStream, without the fallback that
                    // MultipleFileStream gives ReadFileIntern.
                    using (FileStream readStream = new(fileName, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Write | FileShare.Delete))
                    {
                        using (Stream? outStream = CreateStreamForRead(fileId, readStream, true))
                        {
                            //at decryption an decompression, the dataCheck is done every time
                            Md5Value check = Md5Value.CreateMD5(outStream ?? readStream, false);

                            if (check != checkValue)
                            {
                                entry.StatusCode = HybridStoreStatus.CheckSumError;
                                entry.ErrorMessage = $"Verify failed for file '{fileList[i]}' the checksum was '{check.AsString}', but should have been '{checkValue.AsString}'";
                            }
                            else
                                entry.StatusCode = HybridStoreStatus.Success;

                        }
                    }
                }
                catch (HybridStoreException ex)
                {
                    // Store errors keep their own status code; a missing file maps to FileNotFound
                    // and any other error maps to UnknownError.
                    entry.ErrorMessage = ex.ErrorMessage;
                    entry.StatusCode = ex.ErrorCode;
                }
                catch (FileNotFoundException ex)
                {
                    entry.ErrorMessage = ex.Message;
                    entry.StatusCode = HybridStoreStatus.FileNotFound;
                }
                catch (Exception ex)
                {
                    entry.ErrorMessage = ex.Message;
                    entry.StatusCode = HybridStoreStatus.UnknownError;
                }

                result.Add(entry);
            }
            return result;
        }
    }
}
