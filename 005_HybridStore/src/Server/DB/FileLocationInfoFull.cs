/*
 * Holds one stored part of a file together with the owning file's shared id, file type and
 * container data. It is built either empty or from nine consecutive columns of a data reader,
 * starting at a given offset.
 */
using Pam.DB;
using System;
using System.Data;

namespace HybridStore.Server.DB
{
    public class FileLocationInfoFull
    {
        public long SharedId;
        public HybridStore.API.HsFileType FileType;
        public long ContainerSid;
        public string? ContainerItem;
        public int LocationId;
        public long PartPosition;
        public string LocationRef;
        public string PartCheckSum;
        public Int64 PartSize;

        /// <summary>
        /// The two strings start as empty so they are not null.
        /// </summary>
        public FileLocationInfoFull()
        {
            LocationRef = String.Empty;
            PartCheckSum = String.Empty;
        }

        /// <summary>
        /// Columns offset to offset + 8 are read by position. A caller whose row has leading
        /// columns passes a larger offset; the duplicate search passes 4. LocationId is the only
        /// numeric column read without a second argument.
        /// </summary>
        internal FileLocationInfoFull(IDataReader reader, int offset)
        {
            SharedId = reader.ConvertValue<long>(offset + 0, 0);
            FileType = (HybridStore.API.HsFileType)reader.ConvertValue<int>(offset + 1, 0);
            ContainerSid = reader.ConvertValue<long>(offset + 2, 0);
            ContainerItem = reader.ConvertValue<String?>(offset + 3, null);
            LocationId = reader.ConvertValue<int>(offset + 4);
            PartPosition = reader.ConvertValue<long>(offset + 5, 0);
            LocationRef = reader.GetValue<String>(offset + 6);
            PartCheckSum = reader.GetValue<String>(offset + 7);
            PartSize = reader.ConvertValue<Int64>(offset + 8, 0);
        }

    }
}
