using HybridStore.API;
using System;
using System.Collections.Generic;
using System.IO;

namespace HybridStore.Server.HsLocation
{
    /// <summary>
    /// Stands in the location list for a location that cannot be created (e.g. of an unknown
    /// type): it keeps its name, and every use reports the message it was created with. Verify
    /// reports it in its one entry, as the other locations report failures there.
    /// </summary>
    internal class ErrorLocation : IHybridStoreLocation
    {
        private readonly string message;

        public ErrorLocation(string name, string message)
        {
            Name = name;
            this.message = message;
        }

        public string Name { get; set; }

        public bool ReadOnly { get; set; }

        public bool SupportRetentionTime => false;

        public bool SupportRetentionTimeChange => false;

        public bool SupportRangeRead => false;

        public void Init(string name, byte[] config, CommonSettings setting)
        {
        }

        private HybridStoreException Error() => new HybridStoreException(HybridStoreStatus.ConfigInvalidError, "The location {0} cannot be used: {1}", Name, message);

        public string WriteFile(Stream data, string suggestedId, string checkSum, long size, DateTime retentionDate) => throw Error();

        public Stream ReadFile(string fileId, string checkSum) => throw Error();

        public Stream ReadFileRange(string fileId, string checksum, long position, long length) => throw Error();

        public bool DeleteFile(string fileId) => throw Error();

        public bool ChangeRetentionTime(string fileId, DateTime newRetDate, out string newId) => throw Error();

        public List<HsFileVerification> VerifyFile(string fileId, string checkSum)
        {
            var error = Error();
            return new List<HsFileVerification> { new HsFileVerification { FullPath = fileId, StatusCode = error.ErrorCode, ErrorMessage = error.ErrorMessage } };
        }

        public void Dispose()
        {
        }
    }
}
