/*
 * Serves the server interface from the local file system instead of a database. Each write takes
 * the next free id, stores the content as a .bin file and its metadata as JSON, and reads,
 * verification, retention changes and deletes find the file through GetInfo, which throws
 * FileNotFound when the JSON is missing. Writes, retention changes and deletes take one static
 * lock shared by all instances, so id allocation and metadata updates in one process do not
 * interleave. Uploads collect their parts in a per-client file under the upload folder;
 * WriteUploads turns that file into a stored file, and DuplicateFile likewise feeds an existing
 * file back through WriteFile.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using HybridStore.API;
using Pam.Archive;
using Pam.DB;

namespace HybridStore.Server
{
    /// <summary>
    /// The built-in test tenant (<see cref="Tenant"/>): no database, locations or jobs. Each file
    /// is kept under RootDir as &lt;id&gt;.bin with its information in &lt;id&gt;.json; the id is
    /// both HsFileId and SharedId, and every scheme id is accepted.
    /// </summary>
    public class HybridStoreFake : IHybridStoreServer
    {
        public static readonly Guid Tenant = new Guid("11111111-1111-1111-1111-111111111111");

        /// <summary>
        /// Static, so every instance in the process shares it. Reads take no lock.
        /// </summary>
        private static readonly object writeLock = new object();

        /// <summary>
        /// Defaults to the system temp path; Init replaces it only with a non-empty temp directory.
        /// </summary>
        public string RootDir { get; set; } = Path.GetTempPath();

        private string Folder => Path.Combine(RootDir, "HybridStoreFake");
        /// <summary>
        /// For example, id 5 is stored as 5.bin and 5.json in Folder.
        /// </summary>
        private string DataFile(long id) => Path.Combine(Folder, id + ".bin");
        private string InfoFile(long id) => Path.Combine(Folder, id + ".json");

        private string UploadFile(Guid clientId, string uploadId)
        {
            // Only a bare file name passes: an id with a directory part, such as "a/b", differs
            // from its GetFileName result and is rejected, as are null and empty ids.
            if (string.IsNullOrEmpty(uploadId) || uploadId != Path.GetFileName(uploadId))
                throw new HybridStoreException(HybridStoreStatus.ArgumentError, "The upload id '{0}' is invalid!", uploadId);
            // Prefixing the client id in "N" form keeps uploads of different clients apart even
            // when their upload ids are equal.
            return Path.Combine(Folder, "upload", clientId.ToString("N") + "_" + uploadId);
        }

        public void Init(string name, string tempDirectory, DatabaseType dbType, string owner, string connectionString, bool allowJobs, bool readOnly, bool disableSingleInstance)
        {
            // Only the temp directory is used; all other arguments are ignored.
            if (!string.IsNullOrEmpty(tempDirectory)) RootDir = tempDirectory;
        }

        /// <summary>
        /// Counts only the .json files, so a .bin file without its info file is not counted. A
        /// missing folder gives 0.
        /// </summary>
        public long GetFileCount() => Directory.Exists(Folder) ? Directory.EnumerateFiles(Folder, "*.json").LongCount() : 0;

        private HsInfoResponse GetInfo(long id)
        {
            if (!File.Exists(InfoFile(id)))
                throw new HybridStoreException(HybridStoreStatus.FileNotFound, "The file with the HsFileId {0} was not found in HybridStore!", id);
            return Utils.FromJSON<HsInfoResponse>(File.ReadAllText(InfoFile(id)));
        }

        public HsWriteResponse WriteFile(HsWriteRequest info)
        {
            lock (writeLock)
            {
                Directory.CreateDirectory(Folder);
                // The next id is the largest existing JSON id plus one. For example, 3.json and
                // 7.json give 8, and an empty folder gives 1.
                var id = Directory.EnumerateFiles(Folder, "*.json").Select(f => long.Parse(Path.GetFileNameWithoutExtension(f))).DefaultIfEmpty(0).Max() + 1;
                string checkSum;
                long size;
                using (var file = File.Create(DataFile(id)))
                {
                    // A null Data stream leaves an empty file of size 0.
                    info.Data?.CopyTo(file);
                    size = file.Length;
                    checkSum = Md5Value.CreateMD5(file).AsString;
                }
                // An empty request checksum skips the check, and the comparison ignores case. On a
                // mismatch only the .bin file exists, and deleting it leaves the id free again.
                if (!string.IsNullOrEmpty(info.CheckSum) && !string.Equals(info.CheckSum, checkSum, StringComparison.OrdinalIgnoreCase))
                {
                    File.Delete(DataFile(id));
                    throw new HybridStoreException(HybridStoreStatus.CheckSumError, "The checksum was '{0}', but should have been '{1}'", checkSum, info.CheckSum);
                }
                // A missing name is stored as "unknown.bin", and the creation date is taken at
                // write time in UTC.
                var stored = new HsInfoResponse { Scheme = info.Scheme, RetentionDate = info.RetentionDate, CreationDate = DateTime.UtcNow, Name = info.Name ?? "unknown.bin", Size = size, CheckSum = checkSum, FileType = HsFileType.Normal };
                File.WriteAllText(InfoFile(id), Utils.ToJSON(stored));
                return new HsWriteResponse { Id = id };
            }
        }

        public HsReadResponse ReadFile(HsReadRequest fileid)
        {
            var info = GetInfo(fileid.Id);
            var dontReadData = ((HybridStoreOptions)fileid.Flags).HasFlag(HybridStoreOptions.DontReadData);
            // With DontReadData the response carries an empty read-only stream; otherwise it
            // carries an open file stream that the caller must dispose.
            return new HsReadResponse
            {
                Scheme = info.Scheme, RetentionDate = info.RetentionDate, CreationDate = info.CreationDate, Name = info.Name, Size = info.Size, CheckSum = info.CheckSum, FileType = info.FileType,
                Data = dontReadData ? new MemoryStream(Array.Empty<byte>(), false) : File.OpenRead(DataFile(fileid.Id)),
            };
        }

        private byte[] ReadPart(long id, long offset, long size)
        {
            using (var file = File.OpenRead(DataFile(id)))
            {
                // The part is clamped to the file. For example, with length 100, offset 90 and
                // size 50, 10 bytes are read from 90; an offset of 150 gives an empty part at
                // position 100.
                var part = new byte[Math.Max(0, Math.Min(size, file.Length - offset))];
                file.Position = Math.Min(offset, file.Length);
                file.ReadExactly(part);
                return part;
            }
        }

        public HsReadRangeResponse ReadFileRange(HsReadRangeRequest fileid)
        {
            var info = GetInfo(fileid.Id);
            // A length of 0 or the DontReadData flag returns the metadata with an empty part and
            // RangeSize 0. A negative length also ends up empty, through the clamp in ReadPart.
            var dontReadData = fileid.Length == 0 || ((HybridStoreOptions)fileid.Flags).HasFlag(HybridStoreOptions.DontReadData);
            var part = dontReadData ? Array.Empty<byte>() : ReadPart(fileid.Id, fileid.Position, fileid.Length);
            return new HsReadRangeResponse
            {
                Scheme = info.Scheme, RetentionDate = info.RetentionDate, CreationDate = info.CreationDate, Name = info.Name, Size = info.Size, CheckSum = info.CheckSum, FileType = info.FileType,
                RangeSize = part.Length, Data = new MemoryStream(part, false),
            };
        }

        public HsInfoResponse ReadInfo(HsReadRequest fileid) => GetInfo(fileid.Id);

        public HsVerificationResponse VerifyFile(HsReadRequest fileid)
        {
            var response = new HsVerificationResponse();
            response.SetInfo(GetInfo(fileid.Id));
            string checkSum;
            using (var file = File.OpenRead(DataFile(fileid.Id)))
            {
                // Recomputes the MD5 of the data file and compares it, ignoring case, with the
                // checksum stored at write time.
                checkSum = Md5Value.CreateMD5(file).AsString;
            }
            var isEqual = string.Equals(checkSum, response.CheckSum, StringComparison.OrdinalIgnoreCase);
            response.AddFileVerify(new HsFileVerification
            {
                StatusCode = isEqual ? HybridStoreStatus.Success : HybridStoreStatus.CheckSumError,
                ErrorMessage = isEqual ? null : $"The checksum is '{checkSum}', but should be '{response.CheckSum}'",
                FullPath = DataFile(fileid.Id),
            });
            return response;
        }

        public bool ChangeRetentionTime(Guid clientId, long fileId, DateTime retTime)
        {
            lock (writeLock)
            {
                var info = GetInfo(fileId);
                // Retention can only be extended: an equal or earlier date returns false and
                // leaves the info file untouched.
                if (retTime <= info.RetentionDate) return false;
                info.RetentionDate = retTime;
                File.WriteAllText(InfoFile(fileId), Utils.ToJSON(info));
                return true;
            }
        }

        public bool DeleteFile(Guid clientId, long fileId)
        {
            lock (writeLock)
            {
                // Checking the file first makes a missing id return false instead of the exception
                // that GetInfo would throw.
                if (!File.Exists(InfoFile(fileId))) return false;
                var info = GetInfo(fileId);
                // A protected file throws, so both files stay in place.
                if (RetentionTime.IsProtected(info.RetentionDate))
                    throw new HybridStoreException(HybridStoreStatus.FileIsProtected, "The file {0} can't be deleted, it's protected till '{1}'!", fileId, info.RetentionDate);
                File.Delete(DataFile(fileId));
                File.Delete(InfoFile(fileId));
                return true;
            }
        }

        public HsWriteResponse DuplicateFile(HsDuplicateRequest info)
        {
            var existing = GetInfo(info.ExistingId);
            using (var data = File.OpenRead(DataFile(info.ExistingId)))
            {
                // Passing the stored checksum makes WriteFile verify the copy. The source stream
                // stays open until WriteFile returns.
                return WriteFile(new HsWriteRequest { ClientId = info.ClientId, Scheme = info.Scheme, RetentionDate = info.RetentionDate, Name = info.Name ?? existing.Name, Size = existing.Size, CheckSum = existing.CheckSum, Data = data });
            }
        }

        public string UploadStart(Guid clientId, byte[] data)
        {
            var uploadId = Guid.NewGuid().ToString("N");
            Directory.CreateDirectory(Path.Combine(Folder, "upload"));
            // A null payload creates an empty upload file.
            File.WriteAllBytes(UploadFile(clientId, uploadId), data ?? Array.Empty<byte>());
            return uploadId;
        }

        public void UploadPart(Guid clientId, string uploadId, long offset, byte[] data)
        {
            using (var file = new FileStream(UploadFile(clientId, uploadId), FileMode.Open, FileAccess.Write))
            {
                // A negative offset appends at the current end of the file. A missing upload
                // fails, because FileMode.Open does not create the file.
                file.Seek(offset >= 0 ? offset : file.Length, SeekOrigin.Begin);
                file.Write(data, 0, data.Length);
            }
        }

        public long WriteUploads(Guid clientId, string uploadId, long offset, byte[] data, int scheme, DateTime retentionDate, string name, long size, string checkSum)
        {
            // An empty upload id starts a new upload, so a single call can carry the whole
            // content.
            if (string.IsNullOrEmpty(uploadId)) uploadId = UploadStart(clientId, null);
            var file = UploadFile(clientId, uploadId);
            try
            {
                if (data != null && data.Length > 0) UploadPart(clientId, uploadId, offset, data);
                using (var stream = File.OpenRead(file))
                {
                    return WriteFile(new HsWriteRequest { ClientId = clientId, Scheme = scheme, Name = name, Size = size, RetentionDate = retentionDate, CheckSum = checkSum, Data = stream }).Id;
                }
            }
            finally
            {
                // Runs even when WriteFile throws, so the same upload id cannot be written again
                // after a failure.
                File.Delete(file);
            }
        }

        public HsFilePart DownloadPart(Guid clientId, long fileId, int flags, long offset, int size, bool finish)
        {
            var info = GetInfo(fileId);
            // The metadata is always returned. A size of 0 or less gives a null DataPart, and
            // flags and finish are not used.
            return new HsFilePart
            {
                Scheme = info.Scheme, RetentionDate = info.RetentionDate, CreationDate = info.CreationDate, Name = info.Name, Size = info.Size, CheckSum = info.CheckSum, FileType = info.FileType,
                DataPart = size > 0 ? ReadPart(fileId, offset, size) : null,
            };
        }

        /// <summary>
        /// Every client gets the same single scheme with id 1.
        /// </summary>
        public List<HsSchemeInfo> ListSchemes(Guid clientId) => new List<HsSchemeInfo> { new HsSchemeInfo { SchemeId = 1, Name = "HybridStoreFake" } };
    }
}
