/*
 * Copies one location record from a data reader into four properties, reading consecutive columns
 * in a fixed order.
 */
using Pam.DB;
using System.Collections.Concurrent;
using System.Data;

namespace HybridStore.Server.DB
{
    public class HsLocationRow : PamDBTableRow
    {
		public int LocationId { get; set; }
		public string Name { get; set; }
		public string LocationType { get; set; }
		public byte[] LocationDef { get; set; }

        /// <summary>
        /// Pre-increments colPos before each read, so the default -1 reads columns 0 to 3 and
        /// returns 3, letting a caller continue reading after this row's columns.
        /// </summary>
        public int Read(IDataReader reader, int colPos = -1)
        {
		LocationId = DBAccess.ConvertValue<int>(reader, ++colPos);
		Name = DBAccess.GetValue<string>(reader, ++colPos);
		LocationType = DBAccess.GetValue<string>(reader, ++colPos);
		LocationDef = DBAccess.GetValue<byte[]>(reader, ++colPos);
            return colPos;
        }
    }
}
