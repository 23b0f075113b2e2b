/*
 * Lists the physical locations of a shared file through a stored procedure and keeps the file's
 * name, maximum retention, checksum and size from its output parameters. On Oracle's no-data-found
 * error it sets SharedId to -1 and returns an empty list, so SharedId also serves as a found
 * marker.
 */
using Pam.DB;
using System;
using System.Collections.Generic;
using System.Data;

namespace HybridStore.Server.DB
{
    /// <summary>
    /// PROCEDURE hs_ListFileLocation(
    ///                vSharedId IN NUMBER, 
    ///                vName OUT VARCHAR2,
    ///                vMaxRetention OUT DATE,
    ///                vCheckSum OUT VARCHAR2,
    ///                vFileSize OUT NUMBER,
    ///                RESULT_CUR OUT T_RESULT_CUR
    /// )
    /// </summary>
    public class HS_ListFileLocation : HS_StoredProcBase
    {
        public HS_ListFileLocation(HsDbConnection dbConn, String name)
            : base(dbConn, name)
        {
        }

        protected override void CreateParameter(DBAccess.PamDBCommand dbCmd)
        {
            dbCmd.AddParameterInType("SharedId", DbType.Int64);
            dbCmd.AddParameterOut("Name", DbType.String, 250);
            dbCmd.AddParameterOut("MaxRetention", DbType.DateTime);
            dbCmd.AddParameterOut("CheckSum", DbType.AnsiString, 250);
            dbCmd.AddParameterOut("FileSize", DbType.Int64);
            dbCmd.AddParameterCursor("RESULT_CUR");
        }
        /// <summary>
        /// The SharedId property is assigned only after the call. It becomes the requested id on
        /// success and -1 on no data, and stays unchanged if any other error is thrown.
        /// </summary>
        public List<FileLocationInfoPhysical> Execute(long sharedId)
        {
            EnsureInit();
            List<FileLocationInfoPhysical> locations = new List<FileLocationInfoPhysical>();
            dbCmd.SetParamValue(0, sharedId);
            try
            {
                using (var reader = dbCmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        FileLocationInfoPhysical location = new FileLocationInfoPhysical(reader, 0);
                        locations.Add(location);
                    };
                }
            }
            catch (Pam.DB.DBAccess.PamDBException ex)
            {
                // Name, MaxRetention, CheckSum and FileSize are not reset on this path and keep
                // any values from earlier calls on this instance.
                if (IsNoDataFoundError(ex))
                {
                    SharedId = -1;
                    return new List<FileLocationInfoPhysical>();
                }
                throw;
            }
            // Outputs are read once the reader has been disposed. Index 0 is the input and indices
            // 1 to 4 are the outputs in declaration order.
            SharedId = sharedId;
            Name = dbCmd.GetParameterValueEx(1).ConvertValue<String>("");
            MaxRetention = dbCmd.GetParameterValueEx(2).ConvertValue<DateTime>(DateTime.MaxValue);
            CheckSum = dbCmd.GetParameterValueEx(3).ConvertValue<String>("");
            FileSize = dbCmd.GetParameterValueEx(4).ConvertValue<Int64>(0);

            return locations;
        }

        public long SharedId { get; private set; }
        public String Name { get; private set; }
        public DateTime MaxRetention { get; private set; }
        public String CheckSum { get; private set; }
        public long FileSize { get; private set; }
    }
}
