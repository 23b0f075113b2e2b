/*
 * Maps field by field between the WCF message types of HybridStore.API and their gRPC
 * counterparts. Requests arriving over gRPC are turned into API types with ToApi, and results
 * leave as gRPC types with ToGrpc. Each ToGrpc overload that describes a file builds that
 * description through the private Metadata helper, so a change to the shared metadata fields is
 * made there once.
 */
using System;
using System.Linq;

namespace HybridStore.API;

/// <summary>
/// Conversions between the WCF messages and the gRPC messages. They stand in this namespace, not
/// in HybridStore.API.gRPC, so that code importing the gRPC namespace only through an alias sees
/// them.
/// </summary>
public static class GrpcConversionExtension
{
    /// <summary>
    /// Only the description is converted; Size and CheckSum are copied as the client sent them and
    /// are not computed here.
    /// </summary>
    public static HsWriteRequest ToApi(this gRPC.HsWriteRequestMetadata metadata)
    {
        return new HsWriteRequest
        {
            ClientId = metadata.ClientId,
            Scheme = metadata.Scheme,
            RetentionDate = metadata.RetentionDate,
            Name = metadata.Name,
            Size = metadata.Size,
            CheckSum = metadata.CheckSum
        };
    }

    public static HsReadRequest ToApi(this gRPC.HsReadRequest request)
    {
        // Flags are copied unchanged, so option bits such as HsFileIdUsed keep their meaning on
        // the API side.
        return new HsReadRequest { ClientId = request.ClientId, Id = request.Id, Flags = request.Flags };
    }

    public static HsReadRangeRequest ToApi(this gRPC.HsReadRangeRequest request)
    {
        return new HsReadRangeRequest
        {
            ClientId = request.ClientId,
            Id = request.Id,
            Flags = request.Flags,
            Position = request.Position,
            Length = request.Length
        };
    }

    public static HsDuplicateRequest ToApi(this gRPC.HsDuplicateRequest request)
    {
        return new HsDuplicateRequest
        {
            ClientId = request.ClientId,
            Scheme = request.Scheme,
            RetentionDate = request.RetentionDate,
            Name = request.Name,
            ExistingId = request.ExistingId
        };
    }

    /// <summary>
    /// Only the description of the file goes into HsFileMetadata; no file data is carried in this
    /// message.
    /// </summary>
    public static gRPC.HsFileMetadata ToGrpc(this HsReadResponse response)
    {
        return Metadata(response.Scheme, response.RetentionDate, response.CreationDate, response.Name, response.Size, response.CheckSum, response.FileType);
    }

    /// <summary>
    /// RangeSize is not sent: it is the length of the data that follows the metadata.
    /// </summary>
    public static gRPC.HsFileMetadata ToGrpc(this HsReadRangeResponse response)
    {
        return Metadata(response.Scheme, response.RetentionDate, response.CreationDate, response.Name, response.Size, response.CheckSum, response.FileType);
    }

    public static gRPC.HsInfoResponse ToGrpc(this HsInfoResponse response)
    {
        return new gRPC.HsInfoResponse
        {
            Metadata = Metadata(response.Scheme, response.RetentionDate, response.CreationDate, response.Name, response.Size, response.CheckSum, response.FileType),
            Info = response.Info
        };
    }

    public static gRPC.HsVerificationResponse ToGrpc(this HsVerificationResponse response)
    {
        // The cast picks the HsInfoResponse overload, so metadata and Info are converted exactly
        // as for an info result; a null FileVerify stays null through ?. and does not become an
        // empty list.
        return new gRPC.HsVerificationResponse
        {
            Info = ((HsInfoResponse)response).ToGrpc(),
            FileVerify = response.FileVerify?.Select(v => new gRPC.HsFileVerification
            {
                LocationId = v.LocationId,
                LocationCounter = v.LocationCounter,
                StatusCode = v.StatusCode,
                ErrorMessage = v.ErrorMessage,
                FullPath = v.FullPath
            }).ToList()
        };
    }

    public static gRPC.HsWriteResponse ToGrpc(this HsWriteResponse response)
    {
        return new gRPC.HsWriteResponse { Id = response.Id };
    }

    /// <summary>
    /// The metadata is rebuilt for each part converted, so every part carries it next to its
    /// DataPart.
    /// </summary>
    public static gRPC.HsFilePart ToGrpc(this HsFilePart part)
    {
        return new gRPC.HsFilePart
        {
            Metadata = Metadata(part.Scheme, part.RetentionDate, part.CreationDate, part.Name, part.Size, part.CheckSum, part.FileType),
            DataPart = part.DataPart
        };
    }

    /// <summary>
    /// Arguments are positional and several share a type (two DateTime values, two strings), so
    /// swapping retentionDate and creationDate in a caller would still compile and silently
    /// exchange the dates.
    /// </summary>
    static gRPC.HsFileMetadata Metadata(int scheme, DateTime retentionDate, DateTime creationDate, string name, long size, string checkSum, HsFileType fileType)
    {
        return new gRPC.HsFileMetadata
        {
            Scheme = scheme,
            RetentionDate = retentionDate,
            CreationDate = creationDate,
            Name = name,
            Size = size,
            CheckSum = checkSum,
            FileType = fileType
        };
    }
}
