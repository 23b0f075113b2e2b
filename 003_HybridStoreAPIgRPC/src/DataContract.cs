/*
 * Defines the protobuf-net message types exchanged by the gRPC store contract in IHybridStore. On
 * the wire, each DataMember Order value is the field number, so renumbering or reusing an Order
 * breaks compatibility with existing peers. The messages cover several flows: a streamed
 * whole-file write, streamed full and ranged reads, and a chunked upload made of separate unary
 * calls linked by an UploadId string. Other messages handle part downloads, info, verification,
 * retention changes, deletion, duplication and scheme listing. HsWriteRequest, HsReadResponse and
 * HsReadRangeResponse implement IDataStream so their payload can be read the same way.
 */
using HybridStore.API.gRPC;
using ProtoBuf.Grpc;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace HybridStore.API.gRPC;

[DataContract]
public class HsDeleteFileResponse
{
    [DataMember(Order = 1)]
    public bool Done;
}

[DataContract]
public class HsDuplicateRequest
{
    [DataMember(Order = 1)]
    public Guid ClientId;
    [DataMember(Order = 2)]
    public int Scheme;
    [DataMember(Order = 3)]
    public DateTime RetentionDate;
    [DataMember(Order = 4)]
    public string Name;
    /// <summary>
    /// Uses the same long type as HsWriteResponse.Id, and DuplicateFile answers with a new
    /// HsWriteResponse rather than reusing this value.
    /// </summary>
    [DataMember(Order = 5)]
    public long ExistingId;
}

[DataContract]
public class HsUploadStartRequest
{
    [DataMember(Order = 1)]
    public Guid ClientId;
    [DataMember(Order = 2)]
    public byte[] Data;
}

[DataContract]
public class HsUploadStartResponse
{
    /// <summary>
    /// The client echoes this string back in HsUploadPartRequest and HsWriteUploadsRequest to tie
    /// separate calls to one upload.
    /// </summary>
    [DataMember(Order = 1)]
    public string UploadId;
}

[DataContract]
public class HsUploadPartRequest
{
    [DataMember(Order = 1)]
    public Guid ClientId;
    [DataMember(Order = 2)]
    public string UploadId;
    /// <summary>
    /// Each part travels in its own unary UploadPart call, so this Offset is the only thing that
    /// places Data within the upload.
    /// </summary>
    [DataMember(Order = 3)]
    public long Offset;
    [DataMember(Order = 4)]
    public byte[] Data;
}

[DataContract]
public class HsWriteUploadsRequest
{
    [DataMember(Order = 1)]
    public Guid ClientId;
    [DataMember(Order = 2)]
    public string UploadId;
    [DataMember(Order = 3)]
    public long Offset;
    [DataMember(Order = 4)]
    public byte[] Data;
    /// <summary>
    /// Orders 5 to 9 carry the same fields as HsWriteRequestMetadata, but with different numbers,
    /// so the two types are not interchangeable on the wire.
    /// </summary>
    [DataMember(Order = 5)]
    public int Scheme;
    [DataMember(Order = 6)]
    public DateTime RetentionDate;
    [DataMember(Order = 7)]
    public string Name;
    [DataMember(Order = 8)]
    public long Size;
    [DataMember(Order = 9)]
    public string CheckSum;

}

[DataContract]
public class HsFilePart
{
    /// <summary>
    /// DownloadPart returns this message, pairing the file metadata with one chunk of bytes.
    /// </summary>
    [DataMember(Order = 1)]
    public HsFileMetadata Metadata;
    [DataMember(Order = 2)]
    public byte[] DataPart;
}

[DataContract]
public class DownloadPartRequest
{
    [DataMember(Order = 1)]
    public Guid ClientId;
    [DataMember(Order = 2)]
    public long Id;
    [DataMember(Order = 3)]
    public int Flags;
    [DataMember(Order = 4)]
    public long Offset;
    /// <summary>
    /// Offset is a long but Size is an int, so a single requested part cannot exceed int range even
    /// though files can.
    /// </summary>
    [DataMember(Order = 5)]
    public int Size;
    [DataMember(Order = 6)]
    public bool Finish;

}

[DataContract]
public class HsFileMetadata
{
    /// <summary>
    /// One shared metadata shape used by read, ranged-read, info and download-part responses.
    /// </summary>
    [DataMember(Order = 1)]
    public int Scheme;
    [DataMember(Order = 2)]
    public DateTime RetentionDate;
    [DataMember(Order = 3)]
    public DateTime CreationDate;
    [DataMember(Order = 4)]
    public string Name;
    [DataMember(Order = 5)]
    public long Size;
    [DataMember(Order = 6)]
    public string CheckSum;
    /// <summary>
    /// An enum defined elsewhere; new members must keep their numeric values stable because
    /// protobuf sends enums as integers.
    /// </summary>
    [DataMember(Order = 7)]
    public HsFileType FileType;
}

[DataContract]
public class HsWriteRequestMetadata
{
    [DataMember(Order = 1)]
    public Guid ClientId;
    [DataMember(Order = 2)]
    public int Scheme;
    [DataMember(Order = 3)]
    public DateTime RetentionDate;
    [DataMember(Order = 4)]
    public string Name;
    [DataMember(Order = 5)]
    public long Size;
    [DataMember(Order = 6)]
    public string CheckSum;
}

/// <summary>
/// One message of the WriteFile stream: the first carries the Metadata, the following ones the
/// data in parts.
/// </summary>
[DataContract]
public class HsWriteRequest : IDataStream
{
    [DataMember(Order = 1)]
    public HsWriteRequestMetadata Metadata;
    [DataMember(Order = 2)]
    public byte[] Data;

    /// <summary>
    /// The implicit array-to-memory conversion turns a null Data into an empty ReadOnlyMemory, so
    /// data-less messages yield zero bytes rather than throwing.
    /// </summary>
    public ReadOnlyMemory<byte> GetData() => Data;
}

[DataContract]
public class HsWriteResponse
{
    [DataMember(Order = 1)]
    public long Id;
}

[DataContract]
public class HsReadRequest
{
    [DataMember(Order = 1)]
    public Guid ClientId;
    [DataMember(Order = 2)]
    public long Id;
    [DataMember(Order = 3)]
    public int Flags;
}

[DataContract]
public class HsReadRangeRequest
{
    [DataMember(Order = 1)]
    public Guid ClientId;
    [DataMember(Order = 2)]
    public long Id;
    [DataMember(Order = 3)]
    public int Flags;
    /// <summary>
    /// Position and Length are both long, so a range can address files larger than 2 GB.
    /// </summary>
    [DataMember(Order = 4)]
    public long Position;
    [DataMember(Order = 5)]
    public long Length;
}

/// <summary>
/// One message of the ReadFile stream: the first carries the Metadata, the following ones the
/// data in parts.
/// </summary>
[DataContract]
public class HsReadResponse : IDataStream
{
    [DataMember(Order = 1)]
    public HsFileMetadata Metadata;
    /// <summary>
    /// Declared as ReadOnlyMemory&lt;byte&gt; instead of byte[], so GetData returns the field
    /// directly with no conversion.
    /// </summary>
    [DataMember(Order = 2)]
    public ReadOnlyMemory<byte> Data;

    public ReadOnlyMemory<byte> GetData() => Data;
}

/// <summary>
/// Same field layout and numbering as HsReadResponse, returned by the ranged read.
/// </summary>
[DataContract]
public class HsReadRangeResponse : IDataStream
{
    [DataMember(Order = 1)]
    public HsFileMetadata Metadata;
    [DataMember(Order = 2)]
    public ReadOnlyMemory<byte> Data;

    public ReadOnlyMemory<byte> GetData() => Data;
}

[DataContract]
public class HsInfoResponse
{
    [DataMember(Order = 1)]
    public HsFileMetadata Metadata;
    [DataMember(Order = 2)]
    public string Info;
}

[DataContract]
public class HsFileVerification
{
    /// <summary>
    /// VerifyFile reports a list of these beside the file's HsInfoResponse, each with its own
    /// status code and message.
    /// </summary>
    [DataMember(Order = 1)]
    public int LocationId;
    [DataMember(Order = 2)]
    public int LocationCounter;
    [DataMember(Order = 3)]
    public HybridStoreStatus StatusCode;
    [DataMember(Order = 4)]
    public string ErrorMessage;
    [DataMember(Order = 5)]
    public string FullPath;
}

[DataContract]
public class HsVerificationResponse
{
    [DataMember(Order = 1)]
    public HsInfoResponse Info;
    [DataMember(Order = 2)]
    public List<HsFileVerification> FileVerify;
}

[DataContract]
public class HsChangeRetentionTimeRequest
{
    [DataMember(Order = 1)]
    public Guid ClientId;
    [DataMember(Order = 2)]
    public long Id;
    [DataMember(Order = 3)]
    public DateTime RetentionDate;
}

[DataContract]
public class HsChangeRetentionTimeResponse
{
    [DataMember(Order = 1)]
    public bool Done;
}

[DataContract]
public class HsDeleteFileRequest
{
    [DataMember(Order = 1)]
    public Guid ClientId;
    [DataMember(Order = 2)]
    public long Id;
}

[DataContract]
public class HsSchemeInfoRequest
{
    [DataMember(Order = 1)]
    public Guid ClientId;
}

[DataContract]
public class HsSchemeInfoResponse
{
    /// <summary>
    /// Carries HsSchemeInfo entries; the Scheme ints in the other messages are values of the same
    /// kind.
    /// </summary>
    [DataMember(Order = 1)]
    public List<HsSchemeInfo> SchemeInfoList;
}
