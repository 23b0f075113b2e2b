using System;

namespace HybridStore.API
{
    /// <summary>
    /// Kind of an archived file's content. Flags as on the wire, so an unset value still serializes.
    /// </summary>
    [Flags]
    public enum HsFileType
    {
        None = 1,
        Normal = 2,
        Zip = 4,
    }

    /// <summary>
    /// The operation a tenant operation record or an error refers to; the names travel on the wire.
    /// </summary>
    public enum HybridStoreOperation
    {
        unknown,
        writeFile,
        readFile,
        delete,
        extendRetention,
        duplicate,
        readConfig,
        admin,
    }

    /// <summary>
    /// Options of a read request (HsReadRequest.Flags).
    /// </summary>
    [Flags]
    public enum HybridStoreOptions
    {
        None = 0,
        HsFileIdUsed = 1,
        DontReadData = 2,
        FastReadOnly = 4,
    }
}

namespace HybridStore.API.Config
{
    /// <summary>
    /// Rights of a client user on its tenant; a call needs every flag of the required right.
    /// </summary>
    [Flags]
    public enum HybridStoreRights
    {
        None = 0,
        ReadStorage = 1,
        Write = 2,
        Delete = 4,
        AdminAll = 8,
        All = ReadStorage | Write | Delete | AdminAll,
    }

    /// <summary>
    /// Days of the week on which a job runs.
    /// </summary>
    [Flags]
    public enum JobDays
    {
        Monday = 1,
        Tuesday = 2,
        Wednesday = 4,
        Thursday = 8,
        Friday = 16,
        Saturday = 32,
        Sunday = 64,
        AllDays = Monday | Tuesday | Wednesday | Thursday | Friday | Saturday | Sunday,
    }

    /// <summary>
    /// State of a background job.
    /// </summary>
    public enum JobStatus
    {
        Unknown,
        Idle,
        IdleScheduled,
        Busy,
        Stopped,
    }
}

namespace HybridStore.API.HsLocation
{
    /// <summary>
    /// Encryption of the content a location stores.
    /// </summary>
    public enum EncryptionType
    {
        None,
        AES,
        AESWithSalt,
    }

    /// <summary>
    /// Compression of the content a location stores.
    /// </summary>
    public enum CompressionType
    {
        None,
        Zip,
    }

    /// <summary>
    /// How a file path location protects the files it writes until their retention date.
    /// </summary>
    public enum FilePathRetention
    {
        none,
        netAppWorm,
        s3NetAppWorm,
        s3DellIsilon,
        s3DellIsilonCompliance,
    }
}

namespace HybridStore.API.HsLocation.S3
{
    /// <summary>
    /// Server-side encryption an S3 location asks for.
    /// </summary>
    public enum ServerSideEncryption
    {
        None,
        AES256,
    }
}
