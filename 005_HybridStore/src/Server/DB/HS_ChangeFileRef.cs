/*
 * Wraps a stored procedure that takes a shared id, location id, part position and a new location
 * reference, and returns nothing. The command is built on first use and reused by later calls.
 */
using Pam.DB;
using System;
using System.Data;

namespace HybridStore.Server.DB
{
    /// <summary>
    /// PROCEDURE hs_ChangeFileRef(
    ///    vSharedId IN NUMBER, 
    ///    vLocationId IN NUMBER, 
    ///    vPartPosition IN NUMBER,
    ///    vLocationRef IN VARCHAR2
    /// )
    /// </summary>
    public class HS_ChangeFileRef : HS_StoredProcBase
    {
        public HS_ChangeFileRef(HsDbConnection dbConn, String name)
            : base(dbConn, name)
        {
        }

        /// <summary>
        /// The declaration order fixes the indices 0 to 3 that Execute sets. LocationRef is limited
        /// to 250 ANSI characters.
        /// </summary>
        protected override void CreateParameter(DBAccess.PamDBCommand dbCmd)
        {
            dbCmd.AddParameterInType("SharedId", DbType.Int64);
            dbCmd.AddParameterInType("LocationId", DbType.Int32);
            dbCmd.AddParameterInType("PartPosition", DbType.Int64);
            dbCmd.AddParameterInType("LocationRef", DbType.AnsiString, 250);
        }
        public void Execute(long sharedId, int locationId, long partPosition, String locationRef)
        {
            EnsureInit();
            dbCmd.SetParamValue(0, sharedId);
            dbCmd.SetParamValue(1, locationId);
            dbCmd.SetParamValue(2, partPosition);
            dbCmd.SetParamValue(3, locationRef);

            // With no outputs and no cursor, ExecuteNonQuery is enough, and any database error
            // reaches the caller.
            dbCmd.ExecuteNonQuery();
        }
    }
}
