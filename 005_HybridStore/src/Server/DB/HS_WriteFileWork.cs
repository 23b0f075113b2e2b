/*
 * Calls a stored procedure that takes a shared id, a type, a location id and a priority, and
 * returns nothing. The four values are set by position in declaration order.
 */
using Pam.DB;
using System.Data;

namespace HybridStore.Server.DB
{
    /// <summary>
    /// PROCEDURE hs_WriteFileWork(
    ///                vSharedId IN NUMBER,
    ///                vType IN NUMBER,
    ///                vLocationId IN NUMBER,
    ///                vPriority IN NUMBER
    /// )
    /// </summary>
    public class HS_WriteFileWork : HS_StoredProcBase
    {
        public HS_WriteFileWork(HsDbConnection dbConn, string name)
            : base(dbConn, name)
        {
        }

        /// <summary>
        /// All four are plain inputs, so Execute uses ExecuteNonQuery and reads nothing back.
        /// </summary>
        protected override void CreateParameter(DBAccess.PamDBCommand dbCmd)
        {
            dbCmd.AddParameterInType("SharedId", DbType.Int64);
            dbCmd.AddParameterInType("Type", DbType.Int32);
            dbCmd.AddParameterInType("LocationId", DbType.Int32);
            dbCmd.AddParameterInType("Priority", DbType.Int32);
        }
        /// <summary>
        /// Any database error propagates to the caller.
        /// </summary>
        public void Execute(long sharedId, int type, int locationId, int priority)
        {
            EnsureInit();
            dbCmd.SetParamValue(0, sharedId);
            dbCmd.SetParamValue(1, type);
            dbCmd.SetParamValue(2, locationId);
            dbCmd.SetParamValue(3, priority);

            dbCmd.ExecuteNonQuery();
        }
    }
}
