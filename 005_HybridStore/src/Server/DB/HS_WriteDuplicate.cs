/*
 * Calls a stored procedure that adds a new file entry for an existing shared id with its own
 * scheme, name and dates. It returns the new file id from an output parameter.
 */
using Pam.DB;
using System;
using System.Data;

namespace HybridStore.Server.DB
{
    /// <summary>
    /// PROCEDURE hs_WriteDuplicate(
    ///  vSharedId IN NUMBER, 
    ///  vSchemeId IN NUMBER,
    ///  vName IN VARCHAR2,
    ///  vCreationDate IN DATE,
    ///  vRetentionDate IN DATE,
    ///  vHsFileId OUT NUMBER
    /// )
    /// </summary>
    public class HS_WriteDuplicate : HS_StoredProcBase
    {
        public HS_WriteDuplicate(HsDbConnection dbConn, String name)
            : base(dbConn, name)
        {
        }

        /// <summary>
        /// Five inputs at indices 0 to 4 and the output at 5. There is no cursor, so
        /// ExecuteNonQuery suffices.
        /// </summary>
        protected override void CreateParameter(DBAccess.PamDBCommand dbCmd)
        {
            dbCmd.AddParameterInType("SharedId", DbType.Int64);
            dbCmd.AddParameterInType("SchemeId", DbType.Int32);
            dbCmd.AddParameterInType("Name", DbType.String, 250);
            dbCmd.AddParameterInType("CreationDate", DbType.DateTime);
            dbCmd.AddParameterInType("RetentionDate", DbType.DateTime);
            dbCmd.AddParameterOut("HsFileId", DbType.Int64);
        }
        public long Execute(long sharedId, int schemeId, String name, DateTime creationDate, DateTime retentionDate)
        {
            EnsureInit();
            dbCmd.SetParamValue(0, sharedId);
            dbCmd.SetParamValue(1, schemeId);
            dbCmd.SetParamValue(2, name);
            dbCmd.SetParamValue(3, creationDate);
            dbCmd.SetParamValue(4, retentionDate);
            dbCmd.ExecuteNonQuery();
            // 0 is the fallback passed to the conversion. The value is both stored in HsFileId and
            // returned, so the property matches the most recent call.
            HsFileId = dbCmd.GetParameterValueEx(5).ConvertValue<long>(0);

            return HsFileId;
        }

        public long HsFileId { get; private set; }

    }
}
