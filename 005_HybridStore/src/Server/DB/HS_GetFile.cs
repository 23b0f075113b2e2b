/*
 * Defines one result shape for reading a file's metadata and part locations through a stored
 * procedure, with two variants: one keyed by file id and one keyed by shared id plus a location
 * argument. Each variant reads the cursor into FileLocationInfoFull rows first and only then
 * copies the output parameters into the shared properties. When Oracle reports no data found, both
 * return an empty list. The metadata properties are then left unchanged, apart from the id
 * recorded before the call.
 */
using Pam.DB;
using System;
using System.Collections.Generic;
using System.Data;

namespace HybridStore.Server.DB
{
    /// <summary>
    /// PROCEDURE hs_GetFileInfo(
    ///                vSharedId IN NUMBER,
    ///                vSharedFileId OUT NUMBER,
    ///                vSchemeId OUT NUMBER,
    ///                vName OUT VARCHAR2,
    ///                vCreationDate OUT DATE,
    ///                vRetentionDate OUT DATE,
    ///				vCheckSum OUT VARCHAR2,
    ///				vFileSize OUT NUMBER,
    ///                RESULT_CUR OUT T_RESULT_CUR
    /// )
    /// </summary>
    public abstract class HS_GetFileInfo : HS_StoredProcBase
    {


        public HS_GetFileInfo(HsDbConnection dbConn, String name)
            : base(dbConn, name)
        {
        }

        /// <summary>
        /// The id's meaning depends on the subclass: a file id for HS_GetFile and a shared id for
        /// HS_GetFileBySharedIdDetailed.
        /// </summary>
        public abstract List<FileLocationInfoFull>? Execute(long id);

        /// <summary>
        /// Filled by Execute. Values persist between calls on the same instance and are overwritten
        /// only by a call that completes.
        /// </summary>
        public long HsSharedId { get; protected set; }
        public long HsFileId { get; protected set; }
        public int SchemeId { get; protected set; }
        public String Name { get; protected set; }
        public DateTime CreationDate { get; protected set; }
        public DateTime RetentionDate { get; protected set; }
        public String CheckSum { get; protected set; }
        public long FileSize { get; protected set; }
    }

    public class HS_GetFile : HS_GetFileInfo
    {


        public HS_GetFile(HsDbConnection dbConn, String name)
            : base(dbConn, name)
        {
        }

        /// <summary>
        /// Output indices 1 to 7 follow this order, and index 8 is the cursor.
        /// </summary>
        protected override void CreateParameter(DBAccess.PamDBCommand dbCmd)
        {
            dbCmd.AddParameterInType("HsFileId", DbType.Int64);
            dbCmd.AddParameterOut("SharedId", DbType.Int64);
            dbCmd.AddParameterOut("SchemeId", DbType.Int32);
            dbCmd.AddParameterOut("Name", DbType.String, 250);
            dbCmd.AddParameterOut("CreationDate", DbType.DateTime);
            dbCmd.AddParameterOut("RetentionDate", DbType.DateTime);
            dbCmd.AddParameterOut("CheckSum", DbType.AnsiString, 250);
            dbCmd.AddParameterOut("FileSize", DbType.Int64);
            dbCmd.AddParameterCursor("RESULT_CUR");
        }

        public override List<FileLocationInfoFull> Execute(long hsFileId)
        {
            EnsureInit();
            List<FileLocationInfoFull> locations = new List<FileLocationInfoFull>();
            // Set before the call, so HsFileId shows the requested id even when the lookup finds
            // nothing.
            HsFileId = hsFileId;
            try
            {
                dbCmd.SetParamValue(0, hsFileId);

                using (var reader = dbCmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        FileLocationInfoFull location = new FileLocationInfoFull(reader, 0);
                        locations.Add(location);
                    };
                }
            }
            catch (DBAccess.PamDBException ex)
            {
                // An empty list can therefore mean either no such file on Oracle or a found file
                // with no location rows.
                if (IsNoDataFoundError(ex))
                {
                    return new List<FileLocationInfoFull>();
                }
                throw;
            }

            // Fallbacks: 0 for the ids and the size, DateTime.MinValue for creation,
            // DateTime.MaxValue for retention and empty strings for text.
            HsSharedId = dbCmd.GetParameterValueEx(1).ConvertValue<long>(0);
            SchemeId = dbCmd.GetParameterValueEx(2).ConvertValue<int>(0);
            Name = dbCmd.GetParameterValueEx(3).ConvertValue<String>("");
            CreationDate = dbCmd.GetParameterValueEx(4).ConvertValue<DateTime>(DateTime.MinValue);
            RetentionDate = dbCmd.GetParameterValueEx(5).ConvertValue<DateTime>(DateTime.MaxValue);
            CheckSum = dbCmd.GetParameterValueEx(6).ConvertValue<String>("");
            FileSize = dbCmd.GetParameterValueEx(7).ConvertValue<long>(0);
            return locations;
        }

    }

    public class HS_GetFileBySharedIdDetailed : HS_GetFileInfo
    {
        public HS_GetFileBySharedIdDetailed(HsDbConnection dbConn, String name)
            : base(dbConn, name)
        {
        }

        /// <summary>
        /// With two inputs, every output index is one higher than in HS_GetFile: HsFileId is 2,
        /// FileSize is 8 and the cursor is 9.
        /// </summary>
        protected override void CreateParameter(DBAccess.PamDBCommand dbCmd)
        {
            dbCmd.AddParameterInType("SharedId", DbType.Int64);
            dbCmd.AddParameterInType("IfNotInLocation", DbType.Int32);

            dbCmd.AddParameterOut("HsFileId", DbType.Int64);
            dbCmd.AddParameterOut("SchemeId", DbType.Int32);
            dbCmd.AddParameterOut("Name", DbType.String, 250);
            dbCmd.AddParameterOut("CreationDate", DbType.DateTime);
            dbCmd.AddParameterOut("RetentionDate", DbType.DateTime);
            dbCmd.AddParameterOut("CheckSum", DbType.AnsiString, 250);
            dbCmd.AddParameterOut("FileSize", DbType.Int64);

            dbCmd.AddParameterCursor("RESULT_CUR");
        }
        /// <summary>
        /// Passes 0 as the location argument. The return type is nullable, but the called overload
        /// returns a list or throws.
        /// </summary>
        public override List<FileLocationInfoFull>? Execute(long hsSharedId)
        {
            return Execute(hsSharedId, 0);
        }
        public List<FileLocationInfoFull>? Execute(long hsSharedId, int returnIfNotInLocation)
        {
            EnsureInit();
            List<FileLocationInfoFull> locations = new List<FileLocationInfoFull>();
            // Recorded before the call, as in HS_GetFile, so it shows the request even on the
            // no-data path.
            HsSharedId = hsSharedId;

            dbCmd.SetParamValue(0, hsSharedId);
            dbCmd.SetParamValue(1, returnIfNotInLocation);
            try
            {
                using (var reader = dbCmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        FileLocationInfoFull location = new FileLocationInfoFull(reader, 0);
                        locations.Add(location);
                    };
                }
            }
            catch (DBAccess.PamDBException ex)
            {
                if (IsNoDataFoundError(ex))
                {
                    return new List<FileLocationInfoFull>();
                }
                throw;
            }
            // Outputs are read after the reader is disposed and use the same fallbacks as
            // HS_GetFile.
            HsFileId = dbCmd.GetParameterValueEx(2).ConvertValue<long>(0);
            SchemeId = dbCmd.GetParameterValueEx(3).ConvertValue<int>(0);
            Name = dbCmd.GetParameterValueEx(4).ConvertValue<String>("");
            CreationDate = dbCmd.GetParameterValueEx(5).ConvertValue<DateTime>(DateTime.MinValue);
            RetentionDate = dbCmd.GetParameterValueEx(6).ConvertValue<DateTime>(DateTime.MaxValue);
            CheckSum = dbCmd.GetParameterValueEx(7).ConvertValue<String>("");
            FileSize = dbCmd.GetParameterValueEx(8).ConvertValue<long>(0);

            return locations;
        }
    }
}
