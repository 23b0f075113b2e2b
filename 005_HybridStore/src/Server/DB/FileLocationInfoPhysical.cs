/*
 * Holds where one part of a stored file lives: shared id, location id, part position and a
 * location reference. It is built from values or from four reader columns at an offset, and has a
 * text form for logging.
 */
using Pam.DB;
using System;
using System.Data;

namespace HybridStore.Server.DB
{
    public class FileLocationInfoPhysical
    {
        public long SharedId;
        public int LocationId;
        public long PartPosition;
        public string? LocationRef;

        internal FileLocationInfoPhysical(long sharedId, int locationId, long partPosition, String locationRef)
        {
            SharedId = sharedId;
            LocationId = locationId;
            PartPosition = partPosition;
            LocationRef = locationRef;
        }

        /// <summary>
        /// Reads columns offset to offset + 3 by position, passing an empty string to GetValue for
        /// the reference column.
        /// </summary>
        internal FileLocationInfoPhysical(IDataReader reader, int offset)
        {
            SharedId = reader.ConvertValue<long>(offset + 0, 0);
            LocationId = reader.ConvertValue<int>(offset + 1, 0);
            PartPosition = reader.ConvertValue<long>(offset + 2, 0);
            LocationRef = reader.GetValue<String>(offset + 3, "");
        }

        public override string ToString()
        {
            return String.Format("Sid {0}: LocId: {1}, Pos: {2} LocRef: {3}", SharedId, LocationId, PartPosition, LocationRef);
        }
    }
}
