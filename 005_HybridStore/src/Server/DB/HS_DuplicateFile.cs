/*
 * Calls a stored procedure that creates a new file entry from an existing file id with a new
 * scheme, name and dates, returning the part locations from its cursor. After the cursor is read,
 * the new file id, shared id, maximum retention, checksum, size and an update-retention flag are
 * copied from output parameters into properties. If Oracle reports no data found, the call returns
 * an empty list and sets HsFileIdNew to -1.
 */
using Pam.DB;
using System;
using System.Collections.Generic;
using System.Data;

namespace HybridStore.Server.DB
{
    /// <summary>
    /// PROCEDURE hs_DuplicateFile(
    ///                vHsFileIdOld IN NUMBER,
    ///                vSchemeId IN NUMBER,
    ///                vName IN VARCHAR2, 
    ///                vCreationDate IN DATE, 
    ///                vRetentionDate IN DATE,
    ///                vAllLocations IN NUMBER,
    ///                vHsFileIdNew OUT NUMBER,
    ///                vSharedId OUT NUMBER,
    ///                vMaxRetention OUT DATE,
    ///				   vCheckSum OUT VARCHAR2,
    ///                vFileSize OUT NUMBER,
    ///				vUpdateRetention OUT NUMBER,
    ///                RESULT_CUR OUT T_RESULT_CUR
    /// )
    /// </summary>
    public class HS_DuplicateFile : HS_StoredProcBase
    {
        public HS_DuplicateFile(HsDbConnection dbConn, String name)
            : base(dbConn, name)
        {
        }

        /// <summary>
        /// The declaration order fixes the indices. Inputs are 0 to 5, outputs 6 to 11 and the
        /// cursor 12, and Execute reads exactly these positions.
        /// </summary>
        protected override void CreateParameter(DBAccess.PamDBCommand dbCmd)
        {
            dbCmd.AddParameterInType("HsFileIdOld", DbType.Int64);
            dbCmd.AddParameterInType("SchemeId", DbType.Int32);
            dbCmd.AddParameterInType("Name", DbType.String, 250);
            dbCmd.AddParameterInType("CreationDate", DbType.DateTime);
            dbCmd.AddParameterInType("RetentionDate", DbType.DateTime);
            dbCmd.AddParameterInType("AllLocations", DbType.Boolean);
            dbCmd.AddParameterOut("HsFileIdNew", DbType.Int64);
            dbCmd.AddParameterOut("SharedId", DbType.Int64);
            dbCmd.AddParameterOut("MaxRetention", DbType.DateTime);
            dbCmd.AddParameterOut("CheckSum", DbType.AnsiString, 250);
            dbCmd.AddParameterOut("FileSize", DbType.Int64);
            dbCmd.AddParameterOut("UpdateRetention", DbType.Boolean);
            dbCmd.AddParameterCursor("RESULT_CUR");
        }
        public List<FileLocationInfoFull> Execute(long hsFileIdOld, int schemeId, String name, DateTime creationDate, DateTime retentionDate, bool allLocations)
        {
            EnsureInit();
            List<FileLocationInfoFull> locations = new List<FileLocationInfoFull>();

            dbCmd.SetParamValue(0, hsFileIdOld);
            dbCmd.SetParamValue(1, schemeId);
            dbCmd.SetParamValue(2, name);
            dbCmd.SetParamValue(3, creationDate);
            dbCmd.SetParamValue(4, retentionDate);
            // The flag is sent as 1 or 0.
            dbCmd.SetParamValue(5, (allLocations ? 1 : 0));

            try {
                using (var reader = dbCmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        FileLocationInfoFull location = new FileLocationInfoFull(reader, 0);
                        locations.Add(location);
                    };
                }
            } catch (DBAccess.PamDBException ex)
            {
                // Only Oracle error 1403 is treated as a missing source file. Any other database
                // error is rethrown by the bare throw with its stack intact.
                if (IsNoDataFoundError(ex))
                {
                    // -1 is the marker callers can test. SharedId, MaxRetention, CheckSum,
                    // FileSize and UpdateRetention are not touched on this path and keep any
                    // values from an earlier call on this instance.
                    HsFileIdNew = -1;
                    return new List<FileLocationInfoFull>();
                }
                throw;
            }

            // Fallbacks passed here: 0 for the ids and the size, DateTime.MaxValue for retention,
            // an empty checksum and true for UpdateRetention. All are read after the reader is
            // closed.
            HsFileIdNew = dbCmd.GetParameterValueEx(6).ConvertValue<long>(0);
            SharedId = dbCmd.GetParameterValueEx(7).ConvertValue<long>(0);
            MaxRetention = dbCmd.GetParameterValueEx(8).ConvertValue<DateTime>(DateTime.MaxValue);
            CheckSum = dbCmd.GetParameterValueEx(9).ConvertValue<String>("");
            FileSize = dbCmd.GetParameterValueEx(10).ConvertValue<long>(0);
            UpdateRetention = dbCmd.GetParameterValueEx(11).ConvertValue<bool>(true);

            return locations;
        }

        public long HsFileIdNew { get; private set; }
        public long SharedId { get; private set; }
        public DateTime MaxRetention { get; private set; }
        public String CheckSum { get; private set; }
        public long FileSize { get; private set; }
        public bool UpdateRetention { get; private set; }
    }
}
