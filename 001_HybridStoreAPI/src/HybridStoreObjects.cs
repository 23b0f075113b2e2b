using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.ServiceModel;


namespace HybridStore.API
{
    /// <summary>
    /// Message contract for writing to the store.
    /// </summary>
    [MessageContractAttribute]
    [KnownType(typeof(System.IO.FileStream))]
    [KnownType(typeof(System.IO.MemoryStream))]
    public class HsWriteRequest : IDisposable
    {
        /// <summary>
        /// Source identification. An ID by which the source of the data can be determined. 
        /// This ID should be getting from HybridStore in the connection process.
        /// </summary>
        [MessageHeader]
        public Guid ClientId;

        /// <summary>
        /// The scheme the data belongs to.
        /// </summary>
        [MessageHeader]
        public int Scheme;

        /// <summary>
        /// When the data will be deleted (provided it is not locked by retention date)
        /// </summary>
        [MessageHeader]
        public DateTime RetentionDate;

        /// <summary>
        /// Name of the data. Must be unique and cannot be null or empty.
        /// </summary>
        [MessageHeader]
        public string? Name;

        /// <summary>
        /// Actual Data size. The data size must be available prior to protocol to ensure correct data transfer.
        /// </summary>
        [MessageHeader]
        public long Size;

        /// <summary>
        /// Tine memory delta checksums of the file. Ensures further a correct transfer to archive storage.
        /// </summary>
        [MessageHeader(MustUnderstand = false)]
        public string? CheckSum;

        /// <summary>
        /// Data stream. Data in this stream is physically stored in the HybridStore.
        /// </summary>
        [MessageBodyMember]
        public Stream? Data = null;

        /// <summary>
        /// Disposes underlying data stream object.
        /// </summary>
        public void Dispose()
        {
            // Disposing twice is harmless because Data is set to null after the first call.
            if (Data != null)
            {
                Data.Dispose();
                Data = null;
            }
        }
    }

    /// <summary>
    /// Message contract for returning data ID after last message chunk was written.
    /// </summary>
    [MessageContractAttribute]
    public class HsWriteResponse
    {
        /// <summary>
        /// Unique ID to read back your data later on.
        /// </summary>
        [MessageBodyMember]
        public long Id;
    }

    /// <summary>
    /// Read request message with ID for reading parts of a partitioned store-data.
    /// </summary>
    [MessageContractAttribute]
    public class HsReadRequest
    {
        /// <summary>
        /// Source identification. An ID by which the source of the data can be determined. 
        /// This ID should be getting from HybridStore in the connection process.
        /// </summary>
        [MessageHeader]
        public Guid ClientId;

        /// <summary>
        /// Unique ID to identify your data. This ID was returned after last message chunk was written.
        /// </summary>
        [MessageHeader]
        public long Id;

        /// <summary>
        /// Optional flags for fluently limitation of read
        /// </summary>
        [MessageHeader(MustUnderstand = false)]
        public int Flags;
    }

    /// <summary>
    /// Read request message with ID for reading parts of a partitioned store-data.
    /// </summary>
    [MessageContractAttribute]
    public class HsReadRangeRequest
    {
        /// <summary>
        /// Source identification. An ID by which the source of the data can be determined. 
        /// This ID should be getting from HybridStore in the connection process.
        /// </summary>
        [MessageHeader]
        public Guid ClientId;

        /// <summary>
        /// Unique ID to identify your data. This ID was returned after last message chunk was written.
        /// </summary>
        [MessageHeader]
        public long Id;

        /// <summary>
        /// Optional flags for fluently limitation of read
        /// </summary>
        [MessageHeader(MustUnderstand = false)]
        public int Flags;

        /// <summary>
        /// Start position to read from (in Bytes).
        /// The default value 0 reads data from the beginning.
        /// </summary>
        [MessageHeader(MustUnderstand = false)]
        public long Position;

        /// <summary>
        /// Length of data to read (in Bytes).
        /// The default value -1 reads from start position to the end of the data.
        /// </summary>
        [MessageHeader(MustUnderstand = false)]
        public long Length;
    }

    /// <summary>
    /// Message contract for reading an info on stored data.
    /// </summary>
    [MessageContractAttribute]
    public class HsInfoResponse
    {
        /// <summary>
        /// The index to the scheme the data belongs to.
        /// </summary>
        [MessageHeader]
        public int Scheme = 0;
        /// <summary>
        /// When the data will be deleted (provided it is not locked by retention date)
        /// </summary>
        [MessageHeader]
        public DateTime RetentionDate;
        /// <summary>
        /// The date when <see cref="Write"/> was called.
        /// </summary>
        [MessageHeader]
        public DateTime CreationDate;
        /// <summary>
        /// Name of the data. Must be unique and cannot be null or empty.
        /// </summary>
        [MessageHeader]
        public string Name;
        /// <summary>
        /// Actual Data size. The data size must be available prior to protocol to ensure correct data transfer.
        /// </summary>
        [MessageHeader]
        public long Size;
        /// <summary>
        /// Tine memory delta checksums of the file. Ensures further a correct transfer to archive storage.
        /// </summary>
        [MessageHeader]
        public string CheckSum;

        /// <summary>
        /// Different byte content in the file. Used for optimization (currently always Binary)
        /// </summary>
        [MessageHeader(MustUnderstand = false)]
        public HsFileType FileType;

        /// <summary>
        /// Optional JSON string containing custom info (file-sequence info etc)
        /// </summary>
        [MessageBodyMember]
        public string? Info;
    }

    /// <summary>
    /// An info response extended with a check result for each storage location.
    /// </summary>
    [MessageContractAttribute]
    public class HsVerificationResponse : HsInfoResponse
    {
        /// <summary>
        /// The list stays null until the first AddFileVerify call, so readers must allow for null.
        /// </summary>
        [MessageHeader]
        public List<HsFileVerification> FileVerify; 

        /// <summary>
        /// Copies every header and body field from info; FileVerify is left untouched.
        /// </summary>
        public void SetInfo(HsInfoResponse info)
        {                        
            this.Scheme = info.Scheme;
            this.RetentionDate = info.RetentionDate;
            this.CreationDate = info.CreationDate;
            this.Name = info.Name;
            this.Size = info.Size;
            this.CheckSum = info.CheckSum;
            this.FileType = info.FileType;
            this.Info = info.Info;
        }

        public void AddFileVerify(HsFileVerification verifyInfo)
        { 
            if (this.FileVerify == null)
                this.FileVerify = new List<HsFileVerification>();
            
            this.FileVerify.Add(verifyInfo);        
        }
    }

    /// <summary>
    /// Verification result of a single file location.
    /// </summary>
    [MessageContractAttribute]
    public class HsFileVerification
    {
        /// <summary>
        /// This type is a message contract, but its fields carry DataMember, so how it serializes
        /// depends on where it is used.
        /// </summary>
        [DataMember(IsRequired = true)]
        public int LocationId;

        [DataMember(IsRequired = true)]
        public int LocationCounter;

        [DataMember(IsRequired = true)]
        public HybridStoreStatus StatusCode;

        [DataMember]
        public string? ErrorMessage;

        [DataMember]
        public string? FullPath;
    }

    /// <summary>
    /// Message contract for returning data during reading operations.
    /// </summary>
    [MessageContractAttribute]
    [KnownType(typeof(System.IO.FileStream))]
    [KnownType(typeof(System.IO.MemoryStream))]
    public class HsReadResponse : IDisposable
    {
        /// <summary>
        /// The index to the scheme the data belongs to.
        /// </summary>
        [MessageHeader]
        public int Scheme = 0;
        /// <summary>
        /// When the data will be deleted (provided it is not locked by retention date)
        /// </summary>
        [MessageHeader]
        public DateTime RetentionDate;
        /// <summary>
        /// The date when <see cref="Write"/> was called.
        /// </summary>
        [MessageHeader]
        public DateTime CreationDate;
        /// <summary>
        /// Name of the data. Must be unique and cannot be null or empty.
        /// </summary>
        [MessageHeader]
        public string? Name;
        /// <summary>
        /// Actual Data size. The data size must be available prior to protocol to ensure correct data transfer.
        /// </summary>
        [MessageHeader]
        public long Size;
        /// <summary>
        /// Tine memory delta checksums of the file. Ensures further a correct transfer to archive storage.
        /// </summary>
        [MessageHeader]
        public string CheckSum;
        /// <summary>
        /// Different byte content in the file. Used for optimization (currently always Binary)
        /// </summary>
        [MessageHeader(MustUnderstand=false)]
        public HsFileType FileType;
        /// <summary>
        /// Data stream. Data in this stream is physically stored in the HybridStore.
        /// </summary>
        [MessageBodyMember]
        public Stream Data;

        /// <summary>
        /// Optional flags for <see cref="Dispose"/> to prevent disposing of the <see cref="Data"/> stream object.
        /// </summary>
        public bool DontDispose = false;

        /// <summary>
        /// Disposes underlying data stream object.
        /// </summary>
        public void Dispose()
        {
            // When DontDispose is set, the stream stays open so the caller can keep using Data
            // after the response is disposed.
            if (this.DontDispose)
                return;

            if (Data != null)
            {
                Data.Dispose();
                Data = null;
            }
        }
    }


    /// <summary>
    /// Range read response; RangeSize gives the bytes actually in Data, while Size is the size of
    /// the whole stored item.
    /// </summary>
    [MessageContractAttribute]
    [KnownType(typeof(System.IO.FileStream))]
    [KnownType(typeof(System.IO.MemoryStream))]
    public class HsReadRangeResponse : IDisposable
    {
        /// <summary>
        /// The index to the scheme the data belongs to.
        /// </summary>
        [MessageHeader]
        public int Scheme = 0;
        /// <summary>
        /// When the data will be deleted (provided it is not locked by retention date)
        /// </summary>
        [MessageHeader]
        public DateTime RetentionDate;
        /// <summary>
        /// The date when <see cref="Write"/> was called.
        /// </summary>
        [MessageHeader]
        public DateTime CreationDate;
        /// <summary>
        /// Name of the data. Must be unique and cannot be null or empty.
        /// </summary>
        [MessageHeader]
        public string? Name;
        /// <summary>
        /// Actual Data size. The data size must be available prior to protocol to ensure correct data transfer.
        /// </summary>
        [MessageHeader]
        public long Size;
        /// <summary>
        /// Tine memory delta checksums of the file. Ensures further a correct transfer to archive storage.
        /// </summary>
        [MessageHeader]
        public string CheckSum;
        /// <summary>
        /// Different byte content in the file. Used for optimization (currently always Binary)
        /// </summary>
        [MessageHeader(MustUnderstand=false)]
        public HsFileType FileType;
        /// <summary>
        /// Number of bytes of the range read.
        /// </summary>
        [MessageHeader(MustUnderstand=false)]
        public long RangeSize;
        /// <summary>
        /// Data stream. Data in this stream is physically stored in the HybridStore.
        /// </summary>
        [MessageBodyMember]
        public Stream Data;

        /// <summary>
        /// Disposes underlying data stream object.
        /// </summary>
        public void Dispose()
        {
            if (Data != null)
            {
                Data.Dispose();
                Data = null;
            }
        }
    }

    /// <summary>
    /// Helper class for inter-location file read/write operations.
    /// </summary>
    [DataContract]
    public class HsFilePart
    {
        /// <summary>
        /// The index to the scheme the data belongs to.
        /// </summary>
        [DataMember]
        public int Scheme = 0;
        /// <summary>
        /// When the data will be deleted (provided it is not locked by retention date)
        /// </summary>
        [DataMember]
        public DateTime RetentionDate;
        /// <summary>
        /// The date when <see cref="Write"/> was called.
        /// </summary>
        [DataMember]
        public DateTime CreationDate;
        /// <summary>
        /// Name of the data. Must be unique and cannot be null or empty.
        /// </summary>
        [DataMember]
        public string? Name;
        /// <summary>
        /// Actual Data size. The data size must be available prior to protocol to ensure correct data transfer.
        /// </summary>
        [DataMember]
        public long Size;
        /// <summary>
        /// Tine memory delta checksums of the file. Ensures further a correct transfer to archive storage.
        /// </summary>
        [DataMember]
        public string CheckSum;
        /// <summary>
        /// Different byte content in the file. Used for optimization (currently always Binary)
        /// </summary>
        [DataMember]
        public HsFileType FileType;
        /// <summary>
        /// Part of the data read from <see cref="Read"/>.
        /// </summary>
        [DataMember]
        public byte[]? DataPart;
    }

    /// <summary>
    /// Message contract for checking for existing duplicates and creating references to existing files.
    /// </summary>
    [MessageContractAttribute]
    public class HsDuplicateRequest
    {
        /// <summary>
        /// Source identification. An ID by which the source of the data can be determined. 
        /// This ID should be getting from HybridStore in the connection process.
        /// </summary>
        [MessageHeader]
        public Guid ClientId;

        /// <summary>
        /// The scheme the data belongs to.
        /// </summary>
        [MessageHeader]
        public int Scheme;

        /// <summary>
        /// When the data will be deleted (provided it is not locked by retention date)
        /// </summary>
        [MessageHeader]
        public DateTime RetentionDate;

        /// <summary>
        /// Name of the data. Must be unique and cannot be null or empty.
        /// </summary>
        [MessageHeader]
        public string? Name;

        /// <summary>
        /// If specified a duplicate of the existing file is created, otherwise NULL or 0 indicates that the ID should
        /// be returned of an existing duplicate-file (with identical name).
        /// The function returns the new ID for the reference or as HybridStoreException error an HybridStoreStatus.NotFound if there is no duplicate.
        /// </summary>
        [MessageHeader]
        public long ExistingId;
    }



    /// <summary>
    /// An scheme entry defined in the settings.
    /// </summary>
    [DataContract]
    public class HsSchemeInfo
    {
        /// <summary>
        /// Name of the scheme. This is a value defined in the settings as well as connection and retention settings.
        /// </summary>
        [DataMember(Order=1)]
        public string? Name;

        /// <summary>
        /// The index to the scheme.
        /// </summary>
        [DataMember(Order=2)]
        public int SchemeId;
    }

    /// <summary>
    /// Fault return class for sending error messages back to the caller.
    /// </summary>
    [DataContract]
    public class HybridStoreFault
    {
        /// <summary>
        /// Error code to further determine cause of fault-exception.
        /// </summary>
        [DataMember]
        public HybridStoreStatus ErrorCode;

        /// <summary>
        /// Additional informal information on the error.
        /// </summary>
        [DataMember]
        public string ErrorMessage;

        /// <summary>
        /// The requested operation that threw the exception.
        /// </summary>
        [DataMember]
        public HybridStoreOperation Operation;

        /// <summary>
        /// Creates a fault entity for <see cref="FaultException{HybridStoreFault}"/> with an arbitrary error <paramref name="errorCode"/> and optional <paramref name="errorMessage"/>.
        /// </summary>
        public static FaultException<HybridStoreFault> CreateError(HybridStoreStatus errorCode, string? errorMessage = null)
        {
            // The fault reason is the status name only; the message travels in the detail.
            // Operation keeps its default value here.
            return new FaultException<HybridStoreFault>(new HybridStoreFault() { ErrorCode = errorCode, ErrorMessage = errorMessage }, new FaultReason(errorCode.ToString()));
        }

        /// <summary>
        /// Creates a fault entity for <see cref="FaultException{HybridStoreFault}"/> with an arbitrary error <paramref name="errorCode"/> and an arbitrary error message.
        /// </summary>
        public static FaultException<HybridStoreFault> CreateError(HybridStoreStatus errorCode, string errorFormat, params object[] args)
        {
            // string.Format throws FormatException when the format does not match args.
            string errorMessage = string.Format(errorFormat, args);
            return new FaultException<HybridStoreFault>(new HybridStoreFault() { ErrorCode = errorCode, ErrorMessage = errorMessage }, new FaultReason(errorCode.ToString()));
        }


    }

    /// <summary>
    /// Statistic
    /// </summary>
    [DataContract]
    public class TenantStatistic
    {
        /// <summary>
        /// Counts and sizes for one tenant, split into total, logical and physical.
        /// </summary>
        [DataMember]
        public Guid TenantId;
        [DataMember]
        public long TotalFiles;
        [DataMember]
        public long TotalSize;
        [DataMember]
        public long LogicalFiles;
        [DataMember]
        public long LogicalSize;
        [DataMember]
        public long PhysicalFiles;
        [DataMember]
        public long PhysicalSize;
    }

    /// <summary>
    /// Exception to notify users of failures
    /// </summary>
    [Serializable]
    [DataContract]
    public class HybridStoreException : Exception
    {
        /// <summary>
        /// Error code to further determine cause of exception.
        /// </summary>
        public HybridStoreStatus ErrorCode
        {
            get;
            set;
        }

        /// <summary>
        /// Additional informal information on the error.
        /// </summary>
        public string? ErrorMessage
        {
            get;
            set;
        }

        /// <summary>
        /// Constructor with status-code-only.
        /// </summary>
        public HybridStoreException(HybridStoreStatus errorCode)
        {
            // The status-only constructor leaves ErrorMessage empty, while the other constructor
            // substitutes "Error: <code>" for null.
            ErrorCode = errorCode;
            ErrorMessage = string.Empty;
        }

        /// <summary>
        /// Constructor with status-code and additional informal error message.
        /// </summary>
        public HybridStoreException(HybridStoreStatus errorCode, string? errorMessage)
        {
            ErrorCode = errorCode;
            ErrorMessage = errorMessage ?? $"Error: {errorCode}";
        }

        /// <summary>
        /// Constructor with status-code and format-able additional error message.
        /// </summary>
        public HybridStoreException(HybridStoreStatus errorCode, string errorFmt, params object[] args)
        {
            ErrorCode = errorCode;
            ErrorMessage = string.Format(errorFmt, args);
        }

        /// <summary>
        /// Helper function to create <see cref="FaultException{HybridStoreFault}"/> objects.
        /// </summary>
        public static FaultException<HybridStoreFault> CreateFault(HybridStoreOperation operation, Exception ex)
        {
            // Any exception is reported as UnknownError, with its Message as both the detail and
            // the reason.
            var fault = new HybridStoreFault()
            {
                ErrorCode = HybridStoreStatus.UnknownError,
                ErrorMessage = ex.Message,
                Operation = operation,
            };
            // FaultReason takes the message text, so the exception's Message is passed on as it
            // is.
            return new FaultException<HybridStoreFault>(fault, new FaultReason(fault.ErrorMessage));
        }

        /// <summary>
        /// Helper function to create <see cref="FaultException{HybridStoreFault}"/> objects using this <see cref="HybridStoreException"/> object to extract error information.
        /// </summary>
        public FaultException<HybridStoreFault> CreateFault(HybridStoreOperation operation)
        {
            var fault = new HybridStoreFault()
            {
                ErrorCode = this.ErrorCode,
                ErrorMessage = this.ErrorMessage,
                Operation = operation,
            };
            // For this exception, ErrorMessage is the text without the "HybridStoreException:"
            // prefix that Message adds.
            return new FaultException<HybridStoreFault>(fault, new FaultReason(fault.ErrorMessage));
        }

        /// <summary>
        /// Returns debugging information about the exception.
        /// </summary>
        public override string Message
        {
            // Message is overridden so that logs show the status code together with the detail
            // text.
            get
            {
                return string.Format("HybridStoreException: {0}: {1}", this.ErrorCode, this.ErrorMessage);
            }
        }
    }
}
