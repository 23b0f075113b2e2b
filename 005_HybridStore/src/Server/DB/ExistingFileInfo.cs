using System;
using System.Collections.Generic;

namespace HybridStore.Server.DB
{
    /// <summary>
    /// A stored content of the same size and checksum (HS_FindExistingFiles), with every location
    /// that holds it.
    /// </summary>
    public class ExistingFileInfo
    {
        public long SharedId;
        public string CheckSum;
        public long FileSize;
        public DateTime MaxRetention;
        public List<FileLocationInfoFull> Location = new List<FileLocationInfoFull>();
    }
}
