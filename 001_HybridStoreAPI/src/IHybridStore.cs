/*
 * Declares the WCF service contract for storage clients, along with the HybridStoreStatus codes.
 * Through it clients write files, read them whole or by range, query info, verify, duplicate,
 * delete and change retention, move data in parts, and list schemes. Every operation declares
 * HybridStoreFault as its fault contract, so failures of that type can reach clients as typed
 * faults.
 */
using HybridStore.API.Config;
using System;
using System.Collections.Generic;
using System.ServiceModel;

namespace HybridStore.API
{
    /// <summary>
    /// Values are explicit, so declaration order does not matter: UnknownJob is 1012 even though it
    /// is listed after 1014. The success states sit below FirstError (1000), the configuration
    /// errors start at 2001, and the internal error is 3001.
    /// </summary>
    public enum HybridStoreStatus
    {
        NotSet = 0,
        Success = 1,
        SuccessNoWork = 2,
        FirstError = 1000,
        UnknownError = 1001,
        FileIsProtected = 1002,
        FileNotFound = 1003,
        UnknownTenantOrUser = 1004,
        NotAllowed = 1005,
        UnknownScheme = 1006,
        UnknownLocation = 1007,
        CheckSumError = 1008,
        NotSupported = 1009,
        NotRunning = 1010,
        FileInOnlyStore = 1011,
        LocationReadOnly = 1013,
        ArgumentError = 1014,
        UnknownJob = 1012,
        ConfigIntegrityError = 2001,
        ConfigDbPasswordError = 2002,
        ConfigInvalidError = 2003,
        InternalProgramError = 3001
    }

    [ServiceContract]
    public interface IHybridStore
    {
        [OperationContract]
        [FaultContract(typeof(HybridStoreFault))]
        HsWriteResponse WriteFile(HsWriteRequest info);

        [OperationContract]
        [FaultContract(typeof(HybridStoreFault))]
        HsReadResponse ReadFile(HsReadRequest fileid);

        [OperationContract]
        [FaultContract(typeof(HybridStoreFault))]
        HsReadRangeResponse ReadFileRange(HsReadRangeRequest fileid);

        [OperationContract]
        [FaultContract(typeof(HybridStoreFault))]
        HsInfoResponse ReadInfo(HsReadRequest fileid);

        [OperationContract]
        [FaultContract(typeof(HybridStoreFault))]
        HsVerificationResponse VerifyFile(HsReadRequest fileid);

        [OperationContract]
        [FaultContract(typeof(HybridStoreFault))]
        bool ChangeRetentionTime(Guid clientId, long fileId, DateTime retTime);

        [OperationContract]
        [FaultContract(typeof(HybridStoreFault))]
        bool DeleteFile(Guid clientId, long fileId);

        [OperationContract]
        [FaultContract(typeof(HybridStoreFault))]
        HsWriteResponse DuplicateFile(HsDuplicateRequest info);

        /// <summary>
        /// UploadPart and WriteUploads take an uploadId string, the type this call returns, along
        /// with an offset for their data.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(HybridStoreFault))]
        string UploadStart(Guid clientId, byte[] data);

        [OperationContract]
        [FaultContract(typeof(HybridStoreFault))]
        void UploadPart(Guid clientId, string uploadId, long offset, byte[] data);

        [OperationContract]
        [FaultContract(typeof(HybridStoreFault))]
        long WriteUploads(Guid clientId, string uploadId, long offset, byte[] data, int scheme, DateTime retentionDate, string name, long size, string checkSum);

        /// <summary>
        /// Returns one HsFilePart per call for the given offset and size; the finish flag is passed
        /// with each call.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(HybridStoreFault))]
        HsFilePart DownloadPart(Guid clientId, long fileId, int flags, long offset, int size, bool finish);

        [OperationContract]
        [FaultContract(typeof(HybridStoreFault))]
        List<HsSchemeInfo> ListSchemes(Guid clientId);
    }
}
