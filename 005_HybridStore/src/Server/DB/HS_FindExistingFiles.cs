/*
 * Looks up stored files by size and checksum. The cursor rows are grouped by shared id into
 * ExistingFileInfo entries, each of which collects its part locations.
 */
using Pam.DB;
using System;
using System.Collections.Generic;
using System.Data;

namespace HybridStore.Server.DB
{
    /// <summary>
    /// PROCEDURE hs_FindExistingFiles(
    ///    vFileSize IN NUMBER,
    ///    vCheckSum IN VARCHAR2,
    ///    RESULT_CUR OUT T_RESULT_CUR
    /// )
    /// </summary>
    public class HS_FindExistingFiles : HS_StoredProcBase
    {
        public HS_FindExistingFiles(HsDbConnection dbConn, String name)
            : base(dbConn, name)
        {
        }

        protected override void CreateParameter(DBAccess.PamDBCommand dbCmd)
        {
            dbCmd.AddParameterInType("FileSize", DbType.Int64);
            dbCmd.AddParameterInType("CheckSum", DbType.AnsiString, 250);
            dbCmd.AddParameterCursor("RESULT_CUR");
        }

        /// <summary>
        /// Returns null rather than an empty list when the cursor yields no rows, so callers must
        /// check for null.
        /// </summary>
        public List<ExistingFileInfo>? Execute(long size, String checkSum)
        {
            EnsureInit();
            dbCmd.SetParamValue(0, size);
            dbCmd.SetParamValue(1, checkSum);

            List<ExistingFileInfo>? result = null;

            using (var reader = dbCmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    if (result == null)
                        result = new List<ExistingFileInfo>();
                    long sharedId = reader.ConvertValue<long>(0, 0);
                    // Rows for the same shared id need not be adjacent, because each row searches
                    // the whole list. For example, rows with ids 7, 9, 7 give two entries, and the
                    // entry for 7 holds two locations.
                    ExistingFileInfo? existingFile = result.Find((x) => x.SharedId == sharedId);
                    if (existingFile == null)
                    {
                        // File-level columns 0 to 3 are taken only from the first row seen for
                        // each shared id.
                        existingFile = new ExistingFileInfo()
                        {
                            SharedId = sharedId,
                            CheckSum = reader.GetValue<String>(1, ""),
                            FileSize = reader.ConvertValue<long>(2, 0),
                            MaxRetention = reader.ConvertValue<DateTime>(3, DateTime.MaxValue)
                        };
                        result.Add(existingFile);
                    }

                    // Location columns start at index 4, after the file-level columns.
                    FileLocationInfoFull location = new FileLocationInfoFull(reader, 4);
                    existingFile.Location.Add(location);
                }
                return result;
            }
        }
    }
}
