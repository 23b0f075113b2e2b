/*
 * Calls a stored procedure that raises a file's retention date to a given value. It returns the
 * physical locations from the cursor and a Changed flag from an output parameter.
 */
using HybridStore.API;
using Pam.DB;
using System;
using System.Collections.Generic;
using System.Data;

namespace HybridStore.Server.DB
{
    /// <summary>
    /// PROCEDURE hs_IncreaseRetentionDate(
    ///      vHsFileId IN NUMBER,
    ///      vNewDateTime IN DATE,
    ///      vChanged OUT NUMBER
    ///)
    /// </summary>
    public class HS_IncreaseRetentionDate : HS_StoredProcBase
    {
        public HS_IncreaseRetentionDate(HsDbConnection dbConn, String name)
            : base(dbConn, name)
        {
        }

        /// <summary>
        /// Changed is declared at index 2 and the cursor at 3, matching the reads in Execute.
        /// </summary>
        protected override void CreateParameter(DBAccess.PamDBCommand dbCmd)
        {
            dbCmd.AddParameterInType("HsFileId", DbType.Int64);
            dbCmd.AddParameterInType("NewRetentionDate", DbType.DateTime);
            dbCmd.AddParameterOut("Changed", DbType.Boolean);
            dbCmd.AddParameterCursor("RESULT_CUR");
        }

        /// <summary>
        /// Database errors are not caught here, and Changed keeps its previous value when one
        /// occurs.
        /// </summary>
        public List<FileLocationInfoPhysical> Execute(long hsFileId, DateTime newDateTime)
        {
            EnsureInit();
            List<FileLocationInfoPhysical> locations = new List<FileLocationInfoPhysical>();
            dbCmd.SetParamValue(0, hsFileId);
            dbCmd.SetParamValue(1, newDateTime);

            using (var reader = dbCmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    FileLocationInfoPhysical location = new FileLocationInfoPhysical(reader, 0);
                    locations.Add(location);
                };
            }
            // Read after the reader is closed. true is the fallback passed to the conversion.
            Changed = dbCmd.GetParameterValueEx(2).ConvertValue<bool>(true);

            return locations;
        }

        public bool Changed { get; private set; }

    }
}
