/*
 * Calls a stored procedure that creates a new file record from a scheme, name, dates, checksum,
 * size, optional container data and a file type. It exposes the file id and shared id returned
 * through output parameters. Both ids are read after ExecuteNonQuery, so they hold the values of
 * the most recent call.
 */
using HybridStore.API;
using Pam.DB;
using System;
using System.Data;

namespace HybridStore.Server.DB
{
    /// <summary>
    /// PROCEDURE hs_WriteNewFile(
    ///    vSchemeId IN NUMBER,
    ///    vName IN VARCHAR2,
    ///    vCreationDate IN DATE,
    ///    vRetentionDate IN DATE,
    ///    vCheckSum IN VARCHAR2,
    ///    vFileSize IN NUMBER,
    ///    vContainerSid IN NUMBER,
    ///    vContainerItem IN VARCHAR2,
    ///    vFileType IN NUMBER,
    ///    vHsFileId OUT NUMBER, 
    ///    vSharedId OUT NUMBER
    /// )
    /// </summary>
    public class HS_WriteNewFile : HS_StoredProcBase
    {
        public HS_WriteNewFile(HsDbConnection dbConn, String name)
            : base(dbConn, name)
        {
        }

        /// <summary>
        /// Nine inputs at indices 0 to 8, then HsFileId at 9 and SharedId at 10. ContainerItem is
        /// limited to 50 ANSI characters and the other text fields to 250.
        /// </summary>
        protected override void CreateParameter(DBAccess.PamDBCommand dbCmd)
        {
            dbCmd.AddParameterInType("SchemeId", DbType.Int32);
            dbCmd.AddParameterInType("Name", DbType.String, 250);
            dbCmd.AddParameterInType("CreationDate", DbType.DateTime);
            dbCmd.AddParameterInType("RetentionDate", DbType.DateTime);
            dbCmd.AddParameterInType("CheckSum", DbType.AnsiString, 250);
            dbCmd.AddParameterInType("FileSize", DbType.Int64);
            dbCmd.AddParameterInType("ContainerSid", DbType.Int64);
            dbCmd.AddParameterInType("ContainerItem", DbType.AnsiString, 50);
            dbCmd.AddParameterInType("FileType", DbType.Int32);
            dbCmd.AddParameterOut("HsFileId", DbType.Int64);
            dbCmd.AddParameterOut("SharedId", DbType.Int64);
        }

        public void Execute(int schemeId, String name, DateTime creationDate, DateTime retentionDate, String checkSum, long size, long containerSid, String containerItem, HsFileType fileType)
        {
            EnsureInit();
            dbCmd.SetParamValue(0, schemeId);
            dbCmd.SetParamValue(1, name);
            dbCmd.SetParamValue(2, creationDate);
            dbCmd.SetParamValue(3, retentionDate);
            dbCmd.SetParamValue(4, checkSum);
            dbCmd.SetParamValue(5, size);
            // The container sid and item go through the DBNullIfZero and DBNullIfEmpty helpers,
            // while the checksum and size are passed as given.
            dbCmd.SetParamValue(6, HsDatabase.DBNullIfZero(containerSid));
            dbCmd.SetParamValue(7, HsDatabase.DBNullIfEmpty(containerItem));
            // The enum is sent as its int value.
            dbCmd.SetParamValue(8, (int)fileType);
            dbCmd.ExecuteNonQuery();
            // 0 is the fallback passed for both ids.
            HsFileId = dbCmd.GetParameterValueEx(9).ConvertValue<long>(0);
            SharedId = dbCmd.GetParameterValueEx(10).ConvertValue<long>(0);
        }

        public long SharedId { get; private set; }
        public long HsFileId { get; private set; }
    }
}
