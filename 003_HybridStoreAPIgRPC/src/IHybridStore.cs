/*
 * Declares the code-first gRPC contract that protobuf-net turns into service methods. The shape of
 * each method picks the call type: an IAsyncEnumerable parameter makes a client stream
 * (WriteFile), and an IAsyncEnumerable return makes a server stream (ReadFile, ReadFileRange). All
 * other methods are unary. Every method takes an optional CallContext that carries headers and
 * cancellation.
 */
using HybridStore.API.gRPC;
using ProtoBuf.Grpc;
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Threading.Tasks;

namespace HybridStore.API.gRPC;

/// <summary>
/// HsWriteRequest, HsReadResponse and HsReadRangeResponse implement this, so stream-handling code
/// can pull bytes without knowing the message type.
/// </summary>
public interface IDataStream
{
    System.ReadOnlyMemory<byte> GetData();
}

[ProtoBuf.Grpc.Configuration.Service]
public interface IHybridStore
{
    [OperationContract]
    Task<HsWriteResponse> WriteFile(IAsyncEnumerable<HsWriteRequest> request, CallContext context = default);

    [OperationContract]
    IAsyncEnumerable<HsReadResponse> ReadFile(HsReadRequest fileid, CallContext context = default);

    [OperationContract]
    IAsyncEnumerable<HsReadRangeResponse> ReadFileRange(HsReadRangeRequest fileid, CallContext context = default);

    [OperationContract]
    Task<HsInfoResponse> ReadInfo(HsReadRequest fileid, CallContext context = default);

    [OperationContract]
    Task<HsVerificationResponse> VerifyFile(HsReadRequest fileid, CallContext context = default);

    [OperationContract]
    Task<HsChangeRetentionTimeResponse> ChangeRetentionTime(HsChangeRetentionTimeRequest request, CallContext context = default);

    [OperationContract]
    Task<HsDeleteFileResponse> DeleteFile(HsDeleteFileRequest request, CallContext context = default);

    [OperationContract]
    Task<HsWriteResponse> DuplicateFile(HsDuplicateRequest info, CallContext context = default);

    [OperationContract]
    Task<HsUploadStartResponse> UploadStart(HsUploadStartRequest request, CallContext context = default);

    [OperationContract]
    Task UploadPart(HsUploadPartRequest request, CallContext context = default);

    [OperationContract]
    Task<HsWriteResponse> WriteUploads(HsWriteUploadsRequest request, CallContext context = default);

    [OperationContract]
    Task<HsFilePart> DownloadPart(DownloadPartRequest request, CallContext context = default);

    [OperationContract]
    Task<HsSchemeInfoResponse> ListSchemes(HsSchemeInfoRequest request, CallContext context = default);

}
