/*
 * Calls a stored procedure that records one part of a shared file at a location, with its
 * reference, part checksum and part size. It returns nothing.
 */
using Pam.DB;
using System;
using System.Data;

namespace HybridStore.Server.DB
{
    /// <summary>
    /// PROCEDURE hs_WriteFileLocation(
    ///                vSharedId IN NUMBER, 
    ///                vLocationId IN NUMBER, 
    ///                vPartPosition IN NUMBER,
    ///                vLocationRef IN VARCHAR2
    ///)
    /// </summary>
    public class HS_WriteFileLocation : HS_StoredProcBase
    {
        public HS_WriteFileLocation(HsDbConnection dbConn, String name)
            : base(dbConn, name)
        {
        }

        /// <summary>
        /// Six inputs at indices 0 to 5, in the order Execute sets them. Both text parameters are
        /// limited to 250 ANSI characters.
        /// </summary>
        protected override void CreateParameter(DBAccess.PamDBCommand dbCmd)
        {
            dbCmd.AddParameterInType("SharedId", DbType.Int64);
            dbCmd.AddParameterInType("LocationId", DbType.Int32);
            dbCmd.AddParameterInType("PartPosition", DbType.Int64);
            dbCmd.AddParameterInType("LocationRef", DbType.AnsiString, 250);
            dbCmd.AddParameterInType("PartCheckSum", DbType.AnsiString, 250);
            dbCmd.AddParameterInType("PartSize", DbType.Int64);
        }
        public void Execute(long sharedId, int locationId, long partPosition, String locationRef, String partCheckSum, long partSize)
        {
            EnsureInit();
            dbCmd.SetParamValue(0, sharedId);
            dbCmd.SetParamValue(1, locationId);
            dbCmd.SetParamValue(2, partPosition);
            dbCmd.SetParamValue(3, locationRef);
            // The checksum and size go through the HsDatabase helpers DBNullIfEmpty and
            // DBNullIfZero, while the location reference is passed as given.
            dbCmd.SetParamValue(4, HsDatabase.DBNullIfEmpty(partCheckSum));
            dbCmd.SetParamValue(5, HsDatabase.DBNullIfZero(partSize));

            dbCmd.ExecuteNonQuery();
        }
    }
}
