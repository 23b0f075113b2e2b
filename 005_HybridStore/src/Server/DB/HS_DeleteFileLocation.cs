/*
 * Calls a stored procedure that removes one location of a shared file. It returns the physical
 * locations listed in the cursor and stores a result code read from an output parameter.
 */
using Pam.DB;
using System;
using System.Collections.Generic;
using System.Data;

namespace HybridStore.Server.DB
{
    /// <summary>
    /// PROCEDURE hs_DeleteFileLocation(
    ///                vSharedId IN NUMBER,
    ///                vLocationId IN NUMBER,
    ///				vResult OUT NUMBER,
    ///                RESULT_CUR OUT T_RESULT_CUR
    /// )
    /// </summary>
    public class HS_DeleteFileLocation : HS_StoredProcBase
    {
        /// <summary>
        /// Values come from the byte output parameter, with Error_LastFile as code 2. Any other
        /// byte casts to an unnamed value.
        /// </summary>
        public enum DeleteResult : int
        {
            Success_NoFile = 0,
            Success_Deleted = 1,
            Error_LastFile = 2
        }
        public DeleteResult Result { get; private set; }

        public HS_DeleteFileLocation(HsDbConnection dbConn, String name)
            : base(dbConn, name)
        {
        }

        /// <summary>
        /// Positional order: indices 0 and 1 are inputs, 2 is the byte result and 3 is the cursor.
        /// Execute relies on these positions.
        /// </summary>
        protected override void CreateParameter(DBAccess.PamDBCommand dbCmd)
        {
            dbCmd.AddParameterInType("SharedId", DbType.Int64);
            dbCmd.AddParameterInType("LocationId", DbType.Int32);
            dbCmd.AddParameterOut("Result", DbType.Byte);
            dbCmd.AddParameterCursor("RESULT_CUR");

        }
        /// <summary>
        /// There is no no-data-found handling here. Any database error reaches the caller, and
        /// Result keeps its previous value.
        /// </summary>
        public List<FileLocationInfoPhysical> Execute(long sharedId, int locationId)
        {
            EnsureInit();
            dbCmd.SetParamValue(0, sharedId);
            dbCmd.SetParamValue(1, locationId);

            List<FileLocationInfoPhysical> locations = new List<FileLocationInfoPhysical>();
            using (var reader = dbCmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    FileLocationInfoPhysical location = new FileLocationInfoPhysical(reader, 0);
                    locations.Add(location);
                };
            }
            // Result is read after the reader is closed: SQL Server fills output values only then.
            Result = (DeleteResult)dbCmd.GetParameterValueEx(2).ConvertValue<byte>(0);

            return locations;
        }
    }
}
