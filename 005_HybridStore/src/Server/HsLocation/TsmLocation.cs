using HybridStore.API;
using HybridStore.API.HsLocation;
using HybridStore.TSM;
using System;
using System.IO;
using System.Threading;

namespace HybridStore.Server.HsLocation
{
    /// <summary>
    /// Location on a TSM (Tivoli Storage Manager) server: each file is an archive object in the
    /// file space FileSpaceDirectory, named /yyyy/MM/dd/HH (high level) and /ccc_name (low level),
    /// bound to the configured management class. The stored id is that name without the leading
    /// '/'. Retention is kept by TSM holds and retention events, as the settings name them.
    /// </summary>
    public class TsmLocation : HybridStoreLocationBase
    {
        private static long s_counter = 0;

        private TsmLocationSettings settings;
        private TsmConnectionPool pool;

        public override bool SupportRetentionTime => true;

        public override bool SupportRetentionTimeChange => true;

        public override bool SupportRangeRead => true;

        public override string ClassFullName()
        {
            return typeof(TsmLocation).FullName;
        }

        public override void Init(string name, byte[] config)
        {
            if (config == null)
            {
                throw new HybridStoreException(HybridStoreStatus.ConfigInvalidError, $"No configuration data found for Location '{name}'!");
            }

            settings = Utils.ReadXmlForStore<TsmLocationSettings>(name, config);
            InitBase(name, settings);
            // Legacy mode gives read-only access to objects archived by older TSM versions.
            ReadOnly |= settings.LegacyMode;
            pool = new TsmConnectionPool(() => new TsmConnection(settings));
        }

        public override LocationRef WriteFileIntern(Stream data, string suggestedId, string checkSum, long size, DateTime retentionDate)
        {
            DateTime now = DateTime.UtcNow;
            string hl = $"/{now:yyyy}/{now:MM}/{now:dd}/{now:HH}";
            string ll = $"/{Interlocked.Increment(ref s_counter) % 4096:x3}_{suggestedId.Replace('/', '_').Replace('\\', '_')}";
            LocationRef result = new LocationRef();

            using var conn = pool.GetAutoConnection();
            var objId = conn.Connection.Archive(hl, ll, settings.ManagmentClass, size, target => CopyToLocationStream(data, suggestedId, checkSum, size, target, ref result));
            if (settings.ArchiveSetRetentionActivate)
            {
                conn.Connection.RetentionEvent(objId, dsmEventType_t.eventRetentionActivate);
            }

            if (settings.ArchiveSetRetentionHold)
            {
                conn.Connection.RetentionEvent(objId, dsmEventType_t.eventHoldObj);
            }

            result.Data = (hl + ll).Substring(1);
            return result;
        }

        public override Stream ReadFileIntern(LocationRef fileId, string checkSum)
        {
            return ReadFileRangeInternal(fileId, checkSum, 0, 0);
        }

        /// <summary>
        /// The data (or, with a length above 0, the part) is retrieved into a temporary file that
        /// is deleted when the returned stream is closed.
        /// </summary>
        public override Stream ReadFileRangeInternal(LocationRef fileRef, string checksum, long position, long length)
        {
            using var conn = pool.GetAutoConnection();
            var obj = FindObject(conn.Connection, fileRef);
            var temp = new FileStream(ServerUtils.GetTempFile(tempDirRead), FileMode.Create, FileAccess.ReadWrite, FileShare.None, 81920, FileOptions.DeleteOnClose);
            try
            {
                conn.Connection.Retrieve(obj.Value.objId, temp, position, length);
                temp.Position = 0;
                return temp;
            }
            catch
            {
                temp.Dispose();
                throw;
            }
        }

        /// <summary>
        /// A held object is released first. With the data retention mode off the object is deleted;
        /// otherwise its retention is activated and the server expires it by its management class.
        /// </summary>
        public override bool DeleteFileIntern(LocationRef fileId)
        {
            using var conn = pool.GetAutoConnection();
            var obj = FindObject(conn.Connection, fileId, mustExist: false);
            if (obj == null)
            {
                return false;
            }

            if (obj.Value.objHeld != 0)
            {
                conn.Connection.RetentionEvent(obj.Value.objId, dsmEventType_t.eventReleaseObj);
            }

            if (settings.DataRetentionModeOff)
            {
                conn.Connection.Delete(obj.Value.objId);
            }
            else if (obj.Value.retentionInitiated == 0)
            {
                conn.Connection.RetentionEvent(obj.Value.objId, dsmEventType_t.eventRetentionActivate);
            }

            return true;
        }

        /// <summary>
        /// TSM keeps no date per object: a longer retention puts the object on hold, which lasts
        /// until the file is deleted. The id stays the same.
        /// </summary>
        public override bool ChangeRetentionTimeIntern(string fileId, DateTime newRetDate, out string newId)
        {
            newId = null;
            using var conn = pool.GetAutoConnection();
            var obj = FindObject(conn.Connection, new LocationRef(fileId));
            if (obj.Value.objHeld == 0)
            {
                conn.Connection.RetentionEvent(obj.Value.objId, dsmEventType_t.eventHoldObj);
            }

            return true;
        }

        public override void Dispose()
        {
            pool?.Dispose();
            pool = null;
        }

        private S_qryRespArchiveData? FindObject(TsmConnection conn, LocationRef fileId, bool mustExist = true)
        {
            int split = fileId.Data.LastIndexOf('/');
            var obj = conn.FindArchive("/" + fileId.Data.Substring(0, Math.Max(split, 0)), "/" + fileId.Data.Substring(split + 1));
            if (obj == null && mustExist)
            {
                throw new HybridStoreException(HybridStoreStatus.FileNotFound, "The file '{0}' was not found in the TSM location {1}!", fileId.Data, Name);
            }

            return obj;
        }
    }
}
