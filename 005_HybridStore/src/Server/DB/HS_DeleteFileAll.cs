/*
 * Calls a stored procedure that deletes a file by id and returns the physical part locations from
 * its cursor as a list. It then exposes the retention date, file size and a result code from the
 * procedure's output parameters. The cursor is drained first and the outputs are read afterwards,
 * so the properties hold the values of the most recent call.
 */
using Pam.DB;
using System;
using System.Collections.Generic;
using System.Data;

namespace HybridStore.Server.DB
{
    /// <summary>
    /// PROCEDURE hs_DeleteFileAll(
    ///                vHsFileId IN NUMBER,
    ///				vRetentionDate OUT DATE,
    ///                vFileSize OUT NUMBER,
    ///			   vResult OUT NUMBER,
    ///                RESULT_CUR OUT T_RESULT_CUR
    /// )
    /// </summary>
    public class HS_DeleteFileAll : HS_StoredProcBase
    {
        /// <summary>
        /// Mapped from the byte in the Result output parameter. A byte outside 0 to 3 still casts,
        /// giving an unnamed enum value.
        /// </summary>
        public enum DeleteResult : int
        {
            Success_NoFile = 0,
            Success_Deleted = 1,
            Error_RetentionDate = 2,
            Error_ContainerInUse = 3
        }
        public DateTime RetentionDate { get; private set; }
        public long FileSize { get; private set; }
        public DeleteResult Result { get; private set; }

        public HS_DeleteFileAll(HsDbConnection dbConn, String name)
            : base(dbConn, name)
        {
        }

        protected override void CreateParameter(DBAccess.PamDBCommand dbCmd)
        {
            dbCmd.AddParameterInType("HsFileId", DbType.Int64);
            dbCmd.AddParameterOut("RetentionDate", DbType.DateTime);
            dbCmd.AddParameterOut("FileSize", DbType.Int64);
            dbCmd.AddParameterOut("Result", DbType.Byte);
            dbCmd.AddParameterCursor("RESULT_CUR");
        }
        /// <summary>
        /// Returns an empty list when the cursor has no rows. Database exceptions are not caught
        /// here, and the properties then keep their earlier values.
        /// </summary>
        public List<FileLocationInfoPhysical> Execute(long hsFileId)
        {
            EnsureInit();
            List<FileLocationInfoPhysical> locations = new List<FileLocationInfoPhysical>();
            dbCmd.SetParamValue(0, hsFileId);

            using (var reader = dbCmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    FileLocationInfoPhysical location = new FileLocationInfoPhysical(reader, 0);
                    locations.Add(location);
                };
            }
            // Outputs are read only after the using block has closed the reader. DateTime.MaxValue
            // and 0 are the fallbacks passed to the conversions.
            RetentionDate = dbCmd.GetParameterValueEx(1).ConvertValue<DateTime>(DateTime.MaxValue);
            FileSize = dbCmd.GetParameterValueEx(2).ConvertValue<Int64>(0);
            Result = (DeleteResult)(dbCmd.GetParameterValueEx(3).ConvertValue<byte>(0));

            return locations;
        }
    }
}
