/*
 * Stores, reads, deletes and retention-locks files in an S3 bucket through the AWS SDK, as one
 * kind of HybridStore location. Init parses or takes the settings and builds the client in
 * InitAsync, which may create the bucket and check Object Lock; every other member reaches them
 * through Settings and Client, which throw until that has happened. WriteFileIntern builds a
 * time-based key, uploads, and may append S3's own checksum to the returned id after a '#'. The
 * read, delete and retention methods split that suffix off again to get the real key, and the
 * reads compare it with the checksum S3 returns. Uploads, downloads, deletes and retention changes
 * block on the SDK's async calls inside the virtual Exec* methods, which an override can
 * intercept.
 */
using Amazon.Runtime;
using Amazon.S3;
using Amazon.S3.Model;
using Amazon.S3.Util;

using HybridStore.API;
using HybridStore.API.HsLocation;
using HybridStore.API.HsLocation.S3;

using Pam.Archive;

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;

namespace HybridStore.Server.HsLocation.S3;

public class AwsS3Location : HybridStoreLocationBase
{
    /// <summary>
    /// Set in InitAsync and cleared by Dispose; members read it through Client so a missing client
    /// fails with a configuration error instead of a null reference.
    /// </summary>
    protected AmazonS3Client m_client;
    /// <summary>
    /// Assigned by InitAsync before any bucket check runs; read through Settings.
    /// </summary>
    protected AwsS3LocationSettings settings;

    /// <summary>
    /// Throws ConfigInvalidError when Init has not run, so no request is built from missing
    /// settings.
    /// </summary>
    protected AwsS3LocationSettings Settings =>
        settings ?? throw new HybridStoreException(HybridStoreStatus.ConfigInvalidError, "The settings are not initialized!");

    protected AmazonS3Client Client => m_client ?? throw new HybridStoreException(HybridStoreStatus.ConfigInvalidError, "The client is not initialized!");

    /// <summary>
    /// Shared by every instance in the process and changed only through Interlocked in
    /// CounterValue, so concurrent writers get distinct values.
    /// </summary>
    protected static long s_counter = 0;

    /// <summary>
    /// Maps the configured SSE-C method for the request fields; only None and AES256 are accepted,
    /// and any other value throws before a request is sent.
    /// </summary>
    public static ServerSideEncryptionCustomerMethod GetEncryptionCustomerMethod(AwsS3LocationSettings sett)
    {
        return sett.EncryptionCustomerMethodValue switch
        {
            ServerSideEncryption.None => ServerSideEncryptionCustomerMethod.None,
            ServerSideEncryption.AES256 => ServerSideEncryptionCustomerMethod.AES256,
            _ => throw new HybridStoreException(HybridStoreStatus.ConfigInvalidError, "The 'EncryptionCustomerMethod' does not support the value {0}.", sett.EncryptionCustomerMethodValue),
        };
    }

    /// <summary>
    /// None maps to null so the request carries no additional checksum; each other supported value
    /// maps to the SDK's matching algorithm.
    /// </summary>
    public static ChecksumAlgorithm? GetChecksumAlgorithm(S3ChecksumAlgorithm checksumAlgorithm) => checksumAlgorithm switch
    {
        S3ChecksumAlgorithm.None => null,
        S3ChecksumAlgorithm.SHA256 => ChecksumAlgorithm.SHA256,
        S3ChecksumAlgorithm.SHA1 => ChecksumAlgorithm.SHA1,
        S3ChecksumAlgorithm.CRC32 => ChecksumAlgorithm.CRC32,
        S3ChecksumAlgorithm.CRC32C => ChecksumAlgorithm.CRC32C,
        _ => throw new HybridStoreException(HybridStoreStatus.ConfigInvalidError, "The 'ChecksumAlgorithm' does not support the value {0}!", checksumAlgorithm)
    };

    /// <summary>
    /// Picks the response field for the configured algorithm; None or an unmatched value yields
    /// null, and WriteFileIntern then appends no checksum suffix to the key.
    /// </summary>
    private static string? GetChecksumValue(PutObjectResponse putObjResponse, S3ChecksumAlgorithm checksumAlgorithm) => checksumAlgorithm switch
    {
        S3ChecksumAlgorithm.SHA256 => putObjResponse.ChecksumSHA256,
        S3ChecksumAlgorithm.SHA1 => putObjResponse.ChecksumSHA1,
        S3ChecksumAlgorithm.CRC32 => putObjResponse.ChecksumCRC32,
        S3ChecksumAlgorithm.CRC32C => putObjResponse.ChecksumCRC32C,
        _ => null
    };

    public override bool SupportRetentionTime => Settings.ObjectLockEnabled;

    public override bool SupportRetentionTimeChange => Settings.ObjectLockEnabled;

    public override bool SupportRangeRead => true;

    /// <summary>
    /// Sets a new retain-until date on the stored object and returns true; returns false instead of
    /// throwing only when S3 refuses the change and the object already has a retention date at or
    /// after the requested one.
    /// </summary>
    public override bool ChangeRetentionTimeIntern(string fileId, System.DateTime newRetDate, out string? newId)
    {
        AwsS3LocationSettings sett = this.Settings;
        // With no lock mode there is no mode to send in the retention request, so the change is
        // refused outright.
        if (sett.ObjectLockModeValue == S3ObjectLockMode.None)
        {
            string msg = "The S3 Location ('" + Name + "') does not support changes of the retention time!";
            log.Error(msg);
            throw new NotImplementedException(msg);
        }

        // The id may carry a '#checksum' suffix from WriteFileIntern; S3 only knows the part
        // before it.
        var keyToUpdate = GetIdWithoutChecksum(fileId);

        try
        {
            PutObjectRetentionRequest putRetentionRequest = new()
            {
                BucketName = sett.Bucket,
                Key = keyToUpdate,
                Retention = new ObjectLockRetention()
                {
                    Mode = GetObjectLockMode(sett.ObjectLockModeValue),
                    RetainUntilDate = newRetDate
                }
            };

            if (sett.ObjectLockEnabled)
            {
                // Governance protection is not bypassed, so S3 applies its normal rules to the
                // change instead of letting it override an existing lock.
                putRetentionRequest.BypassGovernanceRetention = false;
            }

            ExecPutObjectRetention(putRetentionRequest);
            // Changing retention keeps the same key, so no new id is reported.
            newId = null;
            return true;
        }
        catch (Exception ex) when (ex is AmazonS3Exception || ex.InnerException is AmazonS3Exception)
        {
            AmazonS3Exception asEx = (ex.InnerException as AmazonS3Exception) ?? (AmazonS3Exception)ex;

            // A missing object becomes FileNotFound; the retention lookup below would fail on it
            // as well.
            if (asEx.StatusCode == HttpStatusCode.NotFound)
            {
                log.Error(asEx, $"Unable to change the retention time of a file '{fileId}' to '{newRetDate.ToDisplayString()}'!");
                throw new HybridStoreException(HybridStoreStatus.FileNotFound, asEx.Message);
            }

            // check it there is already a retention period set
            (System.DateTime prevRetDate, ObjectLockMode prevRetMode, string? fileVersion) = S3ReadRetentionDate(keyToUpdate);
            // For example, an object already locked beyond the requested date cannot be shortened;
            // this is reported as false with a warning rather than as an error.
            if (prevRetDate >= newRetDate)
            {
                log.Warn($"Unable to change the retention time of a file '{fileId}' to '{newRetDate.ToDisplayString()}, already protected till {prevRetDate.ToDisplayString()} (mode: {prevRetMode})'!");
                newId = null;
                return false;
            }

            // Any other refusal, where the stored date is earlier than the requested one, is
            // logged and the original exception is rethrown.
            log.Error(asEx, $"Unable to change the retention time of a file '{fileId}' to '{newRetDate.ToDisplayString()}'!");
            throw;
        }
    }

    /// <summary>
    /// Passes fileId unchanged as the key and returns only the date part of the metadata lookup.
    /// </summary>
    public virtual System.DateTime ReadRetentionDate(string fileId)
    {
        return S3ReadRetentionDate(fileId).retDate;
    }

    /// <summary>
    /// Reads object metadata without the body; the SSE-C method and key are sent because S3
    /// requires them to return metadata of objects stored with customer-provided keys.
    /// </summary>
    public (System.DateTime retDate, ObjectLockMode retMode, string? fileVersion) S3ReadRetentionDate(string key)
    {

        AwsS3LocationSettings sett = this.Settings;
        var respMetadata = Client.GetObjectMetadataAsync(new GetObjectMetadataRequest()
        {
            BucketName = sett.Bucket,
            Key = key,
            ServerSideEncryptionCustomerMethod = GetEncryptionCustomerMethod(sett),
            ServerSideEncryptionCustomerProvidedKey = sett.EncryptionCustomerProvidedKey
        }).GetAwaiter().GetResult();

        // Returns the lock date, the lock mode and the version id; DeleteFileIntern uses the
        // version id to target the exact stored version.
        return (respMetadata.ObjectLockRetainUntilDate, respMetadata.ObjectLockMode, respMetadata.VersionId);
    }

    public override string ClassFullName()
    {
        return "HybridStore.Server.HsLocation.AwsS3LocationBase";
    }

    /// <summary>
    /// Reads one header from a collection that AmazonS3Client_AfterResponseEvent fills with the raw
    /// response headers; a null or empty value gives defaultValue, otherwise Convert.ChangeType
    /// converts it, e.g. "1024" read as long gives 1024, and text that does not convert makes that
    /// call throw.
    /// </summary>
    public T GetHeaderValueOrDefault<T>(HeadersCollection headers, string key, T defaultValue)
    {
        var rawValue = headers[key];

        if (string.IsNullOrEmpty(rawValue))
        {
            return defaultValue;
        }
        else
        {
            return (T)Convert.ChangeType(rawValue, typeof(T));
        }
    }

    /// <summary>
    /// Deletes the object behind fileId; returns false when S3 reports it missing and throws
    /// FileIsProtected when S3 forbids the delete.
    /// </summary>
    public override bool DeleteFileIntern(LocationRef fileId)
    {
        AwsS3LocationSettings sett = this.Settings;
        try
        {
            var keyToDelete = GetIdWithoutChecksum(fileId);
            DeleteObjectRequest delObj = new()
            {
                BucketName = sett.Bucket,
                Key = keyToDelete,
            };

            // With Object Lock on, the current retention is read first so the stored date can be
            // checked and the exact version targeted.
            if (sett.ObjectLockEnabled)
            {
                (System.DateTime retDate, ObjectLockMode retMode, string? fileVersion) = S3ReadRetentionDate(keyToDelete);
                // Hands the stored retention date to the base class check before any delete
                // request is sent.
                VerifyRetentionDate(this, keyToDelete, retDate);
                // Naming the version deletes that version itself; a delete without a version id on
                // a versioned bucket only adds a delete marker.
                delObj.VersionId = fileVersion;
                delObj.BypassGovernanceRetention = false;
            }

            ExecDeleteObject(delObj);
            return true;
        }
        catch (Exception ex) when (ex is AmazonS3Exception || ex.InnerException is AmazonS3Exception)
        {
            AmazonS3Exception asEx = (ex.InnerException as AmazonS3Exception) ?? (AmazonS3Exception)ex;

            // A missing object is not an error here; the caller learns of it from the false
            // result.
            if (asEx.StatusCode == HttpStatusCode.NotFound)
            {
                return false;
            }
            else if (asEx.StatusCode == HttpStatusCode.Forbidden)
            {
                // A forbidden delete is reported as protection, the usual answer S3 gives for a
                // locked object.
                throw new HybridStoreException(HybridStoreStatus.FileIsProtected, "The store {0} cannot delete the file '{1}', it is protected {2}.",
                                                this.Name, fileId, "<forbidden>!");
            }
            else
            {
                throw;
            }
        }
    }


    /// <summary>
    /// Safe to call more than once; clearing the field makes later use of Client throw a
    /// configuration error.
    /// </summary>
    public override void Dispose()
    {
        if (m_client != null)
        {
            m_client.Dispose();
            m_client = null;
        }
    }

    /// <summary>
    /// Entry point with raw configuration bytes: they are parsed as XML into AwsS3LocationSettings,
    /// then the typed overload does the work.
    /// </summary>
    public override void Init(string name, byte[]? config)
    {
        if (config == null)
        {
            throw new HybridStoreException(HybridStoreStatus.ConfigInvalidError, "No configuration data found for Location '" + name + "'!");
        }

        AwsS3LocationSettings settings = Utils.ReadXmlForStore<AwsS3LocationSettings>(name, config);

        Init(name, settings);
    }

    /// <summary>
    /// Runs the base initialisation first, then builds and checks the client synchronously; any
    /// failure disposes the partly built client before the exception leaves.
    /// </summary>
    public virtual void Init(string name, AwsS3LocationSettings settings)
    {
        try
        {
            base.InitBase(name, settings);
            m_client = InitAsync(name, settings).GetAwaiter().GetResult();
        }
        catch (Exception ex) when (ex.InnerException is HybridStoreException)
        {
            // A failed check releases the client that InitAsync has created.
            Dispose();
            // An exception that wraps a HybridStoreException is unwrapped, so callers see the
            // store's own status and message.
            throw ex.InnerException;
        }
        catch
        {
            Dispose();
            throw;
        }
    }

    /// <summary>
    /// Creates the client from the settings, makes sure the bucket exists, creating it if needed,
    /// and, when required, that it has Object Lock enabled; throws ConfigInvalidError on any failed
    /// check.
    /// </summary>
    private async Task<AmazonS3Client> InitAsync(string name, AwsS3LocationSettings settings)
    {
        var config = new AmazonS3Config();
        config.ForcePathStyle = settings.ForcePathStyle;
        config.ServiceURL = settings.Address;
        // Credentials are the access and secret key from the settings; ServiceURL points the
        // client at the configured endpoint, and ForcePathStyle selects path-style bucket
        // addressing.
        AmazonS3Client client = new(new BasicAWSCredentials(settings.AccessKey, settings.SecretKey), config);
        // Settings are assigned before the bucket checks, so Settings can be read even if a later
        // check throws; the client is kept too, so that Init releases it then.
        this.settings = settings;
        m_client = client;

        // Copies raw response headers into metadata and object responses; see
        // AmazonS3Client_AfterResponseEvent.
        client.AfterResponseEvent += AmazonS3Client_AfterResponseEvent;

        // Both a configured skip and an empty bucket name bypass the existence check and creation.
        if (settings.SkipBucketCheck || string.IsNullOrEmpty(settings.Bucket))
        {
            log.Information("Skip check if the bucket '" + settings.Bucket + "' does exist");
        }
        else
        if (!await DoesBucketExist(client, settings.Bucket))
        {
            try
            {
                // The new bucket gets Object Lock enabled at creation when the settings ask for
                // it, so the lock check below can pass.
                await client.PutBucketAsync(new PutBucketRequest()
                {
                    BucketName = settings.Bucket,
                    ObjectLockEnabledForBucket = settings.ObjectLockEnabled
                });
            }
            catch (Exception ex)
            {
                string msg = "The bucket '" + settings.Bucket + "' does not exist and automatic creation failed! " + ex.Message;
                log.Error(ex, msg);
                throw new HybridStoreException(HybridStoreStatus.ConfigInvalidError, msg);
            }
        }

        // The lock check is skipped only by SkipBucketCheck; an empty bucket name does not skip
        // it.
        if (settings.ObjectLockEnabled)
        {
            if (settings.SkipBucketCheck)
            {
                log.Info("Skip check if the bucket '" + settings.Bucket + "' has 'ObjectLock' enabled!");
            }
            else
            {
                await VerifyObjectLock(client, settings);
            }
        }

        return client;
    }

    /// <summary>
    /// Throws ConfigInvalidError unless the bucket reports Object Lock as enabled; a read failure
    /// other than NotFound is also reported as a configuration error.
    /// </summary>
    protected async Task VerifyObjectLock(IAmazonS3 client, AwsS3LocationSettings settings)
    {
        bool objectLockEnabled = false;
        try
        {
            var objLockConf = await client.GetObjectLockConfigurationAsync(new GetObjectLockConfigurationRequest()
            {
                BucketName = settings.Bucket
            });
            // The null-conditional chain makes a missing configuration or flag count as not
            // enabled instead of throwing.
            objectLockEnabled = ObjectLockEnabled.Enabled.Equals(objLockConf.ObjectLockConfiguration?.ObjectLockEnabled?.Value);
        }
        catch (Exception ex) when (ex is AmazonS3Exception || ex.InnerException is AmazonS3Exception)
        {
            AmazonS3Exception asEx = (ex.InnerException as AmazonS3Exception) ?? (AmazonS3Exception)ex;
            // NotFound means the bucket has no lock configuration, so objectLockEnabled stays
            // false and the check below throws.
            if (asEx.StatusCode != HttpStatusCode.NotFound)
            {
                string msg = "Unable to read the object lock configuration for the bucket '" + settings.Bucket + "'. Error: " + asEx.Message;
                log.Error(asEx, msg);
                throw new HybridStoreException(HybridStoreStatus.ConfigInvalidError, msg);
            }
        }

        if (!objectLockEnabled)
        {
            string msg = $"The bucket '{settings.Bucket}' does not support 'Object Lock' as required by the location setting: ObjectLockMode='{settings.ObjectLockModeValue}'!";
            log.Error(msg);
            throw new HybridStoreException(HybridStoreStatus.ConfigInvalidError, msg);
        }
    }

    /// <summary>
    /// Returns whether the bucket exists; a NotFound from the service counts as false, any other
    /// service error is logged and rethrown.
    /// </summary>
    protected async Task<bool> DoesBucketExist(IAmazonS3 client, string bucketName)
    {
        try
        {

            return await AmazonS3Util.DoesS3BucketExistV2Async(client, bucketName);
        }
        catch (AmazonServiceException e)
        {
            if (e.StatusCode == HttpStatusCode.NotFound)
            {
                return false;
            }
            else
            {
                string msg = "Unable to check if the bucket '" + bucketName + "' exists! " + e.Message;
                log.Error(e, msg);
                throw;
            }
        }
    }

    /// <summary>
    /// Static handler shared by every client: for metadata and object responses it copies each raw
    /// response header into the response's Headers collection, where GetHeaderValueOrDefault can
    /// read it; other responses are left alone.
    /// </summary>
    private static void AmazonS3Client_AfterResponseEvent(object sender, ResponseEventArgs e)
    {
        if (e is WebServiceResponseEventArgs ev)
        {
            if (ev.Response is GetObjectMetadataResponse resp)
            {
                foreach (KeyValuePair<string, string> entry in ev.ResponseHeaders)
                {
                    resp.Headers[entry.Key] = entry.Value;
                }
            }
            else if (ev.Response is GetObjectResponse objResp)
            {
                foreach (KeyValuePair<string, string> entry in ev.ResponseHeaders)
                {
                    objResp.Headers[entry.Key] = entry.Value;
                }
            }
        }
    }

    /// <summary>
    /// Base implementation sends the request and blocks for the result; fileId and checkSum are
    /// unused here and are passed for overrides.
    /// </summary>
    public virtual GetObjectResponse ExecGetObject(GetObjectRequest getObj, LocationRef fileId, string? checkSum)
    {
        return Client.GetObjectAsync(getObj).GetAwaiter().GetResult();
    }

    /// <summary>
    /// refKey is passed by ref from WriteFileIntern, so an override can change the key that is then
    /// stored in the returned id; the base implementation leaves it and the other extra arguments
    /// untouched.
    /// </summary>
    public virtual PutObjectResponse ExecPutObject(PutObjectRequest putObj, ref string refKey, string? checkSum, long size, System.DateTime retentionDate)
    {
        return Client.PutObjectAsync(putObj).GetAwaiter().GetResult();
    }

    public virtual DeleteObjectResponse ExecDeleteObject(DeleteObjectRequest delObj)
    {
        return Client.DeleteObjectAsync(delObj).GetAwaiter().GetResult();
    }

    public virtual PutObjectRetentionResponse ExecPutObjectRetention(PutObjectRetentionRequest retentionRequest)
    {
        return Client.PutObjectRetentionAsync(retentionRequest).GetAwaiter().GetResult();
    }

    /// <summary>
    /// S3's Content-MD5 expects the base64 of the binary digest, so the hex string is turned into
    /// bytes through Md5Value and then encoded; null stays null and an empty string stays empty.
    /// </summary>
    [return: NotNullIfNotNull(nameof(hex))]
    protected string? Md5HexToBase64(string? hex)
    {
        if (hex == null)
        {
            return null;
        }

        if (hex == string.Empty)
        {
            return string.Empty;
        }

        return Convert.ToBase64String(new Md5Value(hex).AsBinary);
    }

    /// <summary>
    /// Returns the SDK's string value for the configured lock mode, null for None, and throws
    /// ConfigInvalidError for any other value.
    /// </summary>
    public static string? GetObjectLockMode(S3ObjectLockMode lockMode)
    {
        return lockMode switch
        {
            S3ObjectLockMode.None => null,
            S3ObjectLockMode.Governance => ObjectLockMode.Governance.Value,
            S3ObjectLockMode.Compliance => ObjectLockMode.Compliance.Value,
            _ => throw new HybridStoreException(HybridStoreStatus.ConfigInvalidError, "The 'ObjectLockMode' does not support the value {0}.", lockMode),
        };
    }

    /// <summary>
    /// Opens the stored object for reading after checking the ETag and any checksum carried in the
    /// id; the caller owns the returned stream, which comes from the response.
    /// </summary>
    public override Stream ReadFileIntern(LocationRef fileId, string? checkSum)
    {
        (string checkSum, S3ChecksumAlgorithm checksumType)? checkSumInfo;
        AwsS3LocationSettings sett = this.Settings;
        GetObjectResponse? resp = null;

        try
        {
            GetObjectRequest getObj = new()
            {
                BucketName = sett.Bucket,
                ServerSideEncryptionCustomerMethod = GetEncryptionCustomerMethod(sett),
                ServerSideEncryptionCustomerProvidedKey = sett.EncryptionCustomerProvidedKey,
            };
            // Sets the request key from the id's part before '#' and returns the expected checksum
            // carried after it, if any.
            checkSumInfo = SetIdSplitChecksum(getObj, fileId);

            resp = this.ExecGetObject(getObj, fileId, checkSum);
            string? respChecksumStr = null;

            // ETag checking runs only without an SSE-C key; when ETagCheck is neither Off nor On,
            // an ETag that is not a plain MD5 is cleared instead of failing the read.
            if (sett.ETagCheck != OptionValue.Off && string.IsNullOrEmpty(sett.EncryptionCustomerProvidedKey))
            {
                // with encrypted data the MD5/etag checksum is different compared to the checksum of the decoded content
                respChecksumStr = resp.ETag?.Trim('"') ?? string.Empty;
                if (respChecksumStr.Length != 32)
                {
                    // multipart upload or invalid file
                    if (sett.ETagCheck == OptionValue.On)
                    {
                        throw new HybridStoreException(HybridStoreStatus.CheckSumError,
                            $"The ETag '{resp.ETag}' of the file '{fileId.Data}' is not a valid MD5 checksum, it has a length of {respChecksumStr.Length} instead of 32 characters!");
                    }
                    else
                    {
                        respChecksumStr = null;
                    }
                }
            }

            // The caller's checksum is compared with the ETag only when both exist and the stored
            // bytes are not encrypted or gzip-compressed, since then the ETag is of the packed
            // bytes; the comparison ignores case, so upper- and lower-case hex match.
            if (!string.IsNullOrEmpty(checkSum) &&
                !string.IsNullOrEmpty(respChecksumStr) && !fileId.Encrypted && !fileId.GZipCompression &&
                string.Compare(checkSum, respChecksumStr, ignoreCase: true) != 0)
            {
                throw new HybridStoreException(HybridStoreStatus.CheckSumError, $"The checksum was '{respChecksumStr}' but '{checkSum}' was expected!");
            }

            if (checkSumInfo != null)
            {
                // Compares the checksum from the id with the one S3 returned for the same
                // algorithm.
                VerifyChecksum(fileId, resp, checkSumInfo.Value);
            }

            // On success the response is not disposed, because its stream is what the caller
            // reads.
            return resp.ResponseStream;
        }
        catch (Exception ex) when (ex is AmazonS3Exception || ex.InnerException is AmazonS3Exception)
        {
            AmazonS3Exception asEx = (ex.InnerException as AmazonS3Exception) ?? (AmazonS3Exception)ex;

            log.Error(asEx, "Unable to read a file '" + fileId.Data + "'!");

            if (asEx.StatusCode == HttpStatusCode.NotFound)
            {
                throw new HybridStoreException(HybridStoreStatus.FileNotFound, asEx.Message);
            }
            else
            {
                throw new HybridStoreException(HybridStoreStatus.UnknownError, asEx.Message);
            }
        }
        catch
        {
            // A failed check releases the response and its open stream.
            resp?.Dispose();
            throw;
        }
    }

    /// <summary>
    /// An exact ordinal match returns at once; otherwise both strings are decoded through
    /// ServerUtils.FromBase64StringAutoPadding and their bytes compared, so texts that decode to
    /// the same bytes still match; a decoding error becomes ArgumentException.
    /// </summary>
    private static bool CompareBase64Checksums(string expected, string actual)
    {
        if (string.Equals(expected, actual, StringComparison.Ordinal))
        {
            return true;
        }

        try
        {
            byte[] expBin = ServerUtils.FromBase64StringAutoPadding(expected);
            byte[] actBin = ServerUtils.FromBase64StringAutoPadding(actual);
            return System.Collections.StructuralComparisons.StructuralEqualityComparer.Equals(expBin, actBin);
        }
        catch (FormatException ex)
        {
            throw new ArgumentException($"Unable to compare the checksum '{expected}' and '{actual}' because of a format error!", ex);
        }
    }
    /// <summary>
    /// Picks the response field matching the algorithm named in the id and checks it against the
    /// expected value; an unlisted algorithm is not checked.
    /// </summary>
    private void VerifyChecksum(LocationRef fileId, GetObjectResponse data, (string checkSum, S3ChecksumAlgorithm checksumType) checkSumInfo)
    {
        // A mismatch throws CheckSumError; an empty value from S3 only logs a warning.
        void VerifyChecksum(GetObjectResponse data, string expected, string? actual, S3ChecksumAlgorithm checksumType)
        {
            if (string.IsNullOrEmpty(actual))
            {
                // Ranged responses (206 or a Content-Range header) may carry no whole-object
                // checksum, so their missing value is not warned about.
                if (data.HttpStatusCode != HttpStatusCode.PartialContent && string.IsNullOrEmpty(data.ContentRange))
                {
                    log.Warn($"The file '{fileId}' should have a checksum but the server did not return any (Type: {checksumType}, : Value: '{expected}')!");
                }
            }
            else
            {
                if (!CompareBase64Checksums(expected, actual))
                {
                    throw new HybridStoreException(HybridStoreStatus.CheckSumError, $"The file '{fileId}' should have the checksum '{expected}' but found {actual} (Type: {checksumType})!");
                }
            }
        }

        switch (checkSumInfo.checksumType)
        {
            case S3ChecksumAlgorithm.CRC32:
                VerifyChecksum(data, checkSumInfo.checkSum, data.ChecksumCRC32, S3ChecksumAlgorithm.CRC32);
                break;
            case S3ChecksumAlgorithm.CRC32C:
                VerifyChecksum(data, checkSumInfo.checkSum, data.ChecksumCRC32C, S3ChecksumAlgorithm.CRC32C);
                break;
            case S3ChecksumAlgorithm.SHA1:
                VerifyChecksum(data, checkSumInfo.checkSum, data.ChecksumSHA1, S3ChecksumAlgorithm.SHA1);
                break;
            case S3ChecksumAlgorithm.SHA256:
                VerifyChecksum(data, checkSumInfo.checkSum, data.ChecksumSHA256, S3ChecksumAlgorithm.SHA256);
                break;
            default:
                break;
        }

    }

    /// <summary>
    /// Yields 0 to 1023, shown as three hex digits in the key; e.g. the 1025th call in a process
    /// gives 1025 % 1024 = 1, written "001", and 1023 is written "3ff".
    /// </summary>
    protected long CounterValue()
    {
        return Interlocked.Increment(ref s_counter) % 1024;
    }

    /// <summary>
    /// Uploads the data under a new time-based key and returns a LocationRef whose Data is that
    /// key, optionally followed by '#' and S3's checksum; a key conflict is retried with a numbered
    /// name up to 26 attempts in all.
    /// </summary>
    public override LocationRef WriteFileIntern(Stream data, string suggestedId, string? checkSum, long size, System.DateTime retentionDate)
    {
        // Taken once, so every attempt uses the same date and hour folders and only the counter
        // and the numbered suffix change.
        System.DateTime now = System.DateTime.UtcNow;
        string? idTrans = null;
        AwsS3LocationSettings sett = this.Settings;
        var checkSumType = sett.ChecksumAlgorithm;
        LocationRef retValue = new();
        // Compressed or encrypted data is staged once, before the first attempt; every attempt
        // sends that copy, which is disposed when the write ends.
        (Stream stream, bool gzipCompression, long packedSize, string checkSum)? zipInfo = CreateStreamForWriteWrapSource(suggestedId, data, checkSum, size, ref retValue);
        using var compressedData = zipInfo != null ? zipInfo.Value.stream : null;

        // retry with a changed key if a file already exists!
        for (int retry = 0; retry < 26; retry++)
        {
            // Later attempts insert "_nn" before the last extension, e.g. "report.pdf" on attempt
            // 3 becomes "report_03.pdf" and "data" becomes "data_03".
            if (retry > 0)
            {
                int posExtension = suggestedId.LastIndexOf('.');
                string keyPrefix;
                // A dot at index 0, as in ".cfg", is not treated as an extension, so that name
                // becomes ".cfg_03".
                if (posExtension > 0)
                {
                    var fileNameOnly = suggestedId.Substring(0, posExtension);
                    var extOnly = suggestedId.Substring(posExtension);
                    keyPrefix = string.Format("{0}_{1:00}{2}", fileNameOnly, retry, extOnly);                    
                }
                else
                {
                    keyPrefix = string.Format("{0}_{1:00}", suggestedId, retry);
                }

                // Key layout is year/month/day/hour/ccc_name with a four-digit year, two-digit
                // month, day and hour, and the counter in three hex digits.
                idTrans = string.Format("{0:0000}/{1:00}/{2:00}/{3:00}/{4:x3}_{5}", now.Year, now.Month, now.Day, now.Hour, CounterValue(), keyPrefix);
            }
            else
            {
                idTrans = string.Format("{0:0000}/{1:00}/{2:00}/{3:00}/{4:x3}_{5}", now.Year, now.Month, now.Day, now.Hour, CounterValue(), suggestedId);
            }

            // When the source was staged, each attempt sends the staged copy with its own checksum
            // and packed size instead of the caller's values.
            if (zipInfo != null)
            {
                if (retValue.GZipCompression)
                {
                    // Gzip-compressed data gets a ".gz" key suffix, after the "_nn" suffix.
                    idTrans += ".gz";
                }

                data = zipInfo.Value.stream;
                checkSum = zipInfo.Value.checkSum;
                size = zipInfo.Value.packedSize;
            }

            // The start position is saved so a conflict retry can rewind the stream. The request
            // disables the SDK's own auto-reset and auto-close, so nothing else restores the
            // position. A non-seekable stream cannot be rewound; S3 answers a conflict before its
            // data is sent (the SDK asks with 100-continue), so it is sent on as it is.
            var initialPosition = data.CanSeek ? data.Position : 0;

            try
            {
                // The SDK neither closes nor rewinds the stream, so this method controls both;
                // MD5Digest lets S3 reject a body whose digest does not match with BadDigest.
                PutObjectRequest putObj = new()
                {
                    AutoCloseStream = false,
                    AutoResetStreamPosition = false,
                    BucketName = sett.Bucket,
                    MD5Digest = Md5HexToBase64(checkSum),
                    InputStream = data,
                    ServerSideEncryptionCustomerMethod = GetEncryptionCustomerMethod(sett),
                    ServerSideEncryptionCustomerProvidedKey = sett.EncryptionCustomerProvidedKey,
                    Key = idTrans,
                    ChecksumAlgorithm = GetChecksumAlgorithm(checkSumType),
                };

                if (sett.ObjectLockModeValue != S3ObjectLockMode.None)
                {
                    // A retention date that is not in the future sends no lock, so the object is
                    // stored without retention.
                    if (now < retentionDate)
                    {
                        putObj.ObjectLockMode = GetObjectLockMode(sett.ObjectLockModeValue);
                        putObj.ObjectLockRetainUntilDate = retentionDate;
                    }
                }
                // Content length is the declared size, or the packed size for staged data.
                putObj.Headers.ContentLength = size;

                var putObjResponse = ExecPutObject(putObj, ref idTrans, checkSum, size, retentionDate);

                string? s3CheckSum = GetChecksumValue(putObjResponse, sett.ChecksumAlgorithm);

                if (!string.IsNullOrEmpty(s3CheckSum))
                {
                    // Appends '#', the algorithm number in hex, ':' and S3's checksum;
                    // SetIdSplitChecksum maps the prefixes 1 to 4 back to CRC32, CRC32C, SHA1 and
                    // SHA256 on reads.
                    idTrans += $"#{(int)checkSumType:x}:{s3CheckSum}";
                }

                retValue.Data = idTrans;
                return retValue;
            }
            catch (Exception ex) when (ex is AmazonS3Exception || ex.InnerException is AmazonS3Exception)
            {
                AmazonS3Exception asEx = (ex.InnerException as AmazonS3Exception) ?? (AmazonS3Exception)ex;

                log.Error(asEx, $"Unable to write a file: Id:'{suggestedId}', size: {size}, checksum: {checkSum}!");

                // A digest or signature mismatch means the bytes S3 received differ from what was
                // declared, so it is reported as a checksum error.
                if (asEx.ErrorCode == "BadDigest" || asEx.ErrorCode == "SignatureDoesNotMatch")
                {
                    throw new HybridStoreException(HybridStoreStatus.CheckSumError, asEx.Message);
                }
                else
                {
                    var webEx = asEx.InnerException as WebException;
                    // A cancelled request is reported as a checksum error as well.
                    if (webEx != null && webEx.Status == WebExceptionStatus.RequestCanceled)
                    {
                        throw new HybridStoreException(HybridStoreStatus.CheckSumError, asEx.Message);
                    }

                    // Only a conflict on the key leads to another attempt; every other S3 error
                    // ends the write with UnknownError.
                    if (asEx.StatusCode == HttpStatusCode.Conflict)
                    {
                        // retry with a changed _nn suffix.
                        if (data.CanSeek)
                            data.Position = initialPosition;
                        continue;
                    }
                    else
                    {
                        throw new HybridStoreException(HybridStoreStatus.UnknownError, asEx.Message);
                    }
                }
            }
            catch (Exception ex) when (ex is System.Net.ProtocolViolationException || ex.InnerException is System.Net.ProtocolViolationException)
            {
                // The inner exception is used when present; the filter guarantees one of the two
                // is a ProtocolViolationException, and it is reported as a checksum error.
                var asEx = (System.Net.ProtocolViolationException)(ex.InnerException ?? ex);

                log.Error(asEx, $"Unable to write a file: Id:'{suggestedId}', size: {size}, checksum: {checkSum}!");

                throw new HybridStoreException(HybridStoreStatus.CheckSumError, asEx.Message);
            }
        }

        // Reached only after all 26 attempts ended in a conflict; the message names the last key
        // tried.
        string msgError = $"Unable to write a file: Id:'{suggestedId}', size: {size}, checksum: {checkSum} -> all retries done: file already exists!";
        log.Error(msgError);
        throw new HybridStoreException(HybridStoreStatus.UnknownError, "The file cannot be saved, the key is already existing ('{0}')!", idTrans);
    }

    /// <summary>
    /// Cuts the id at the first '#', e.g. "a/b.txt#1:xyz" gives "a/b.txt"; an id without '#', or
    /// with '#' only at index 0, is returned unchanged.
    /// </summary>
    private static string GetIdWithoutChecksum(string fileId)
    {
        int hashIdx = fileId.IndexOf('#', StringComparison.Ordinal);
        if (hashIdx > 0)
        {
            return fileId.Substring(0, hashIdx);
        }
        else
        {
            return fileId;
        }
    }

    private static string GetIdWithoutChecksum(LocationRef fileId)
    {
        return GetIdWithoutChecksum(fileId.Data);
    }

    /// <summary>
    /// Splits the id at '#', dropping empty parts, and puts the first part into the request key;
    /// with a suffix it turns on checksum mode so S3 returns stored checksums, and returns the
    /// value for a known prefix "1:" to "4:", otherwise null.
    /// </summary>
    private (string checkSum, S3ChecksumAlgorithm checksumType)? SetIdSplitChecksum(GetObjectRequest getObj, LocationRef fileId)
    {
        var parts = fileId.Data.Split('#', StringSplitOptions.RemoveEmptyEntries);
        getObj.Key = parts[0];

        if (parts.Length > 1)
        {
            getObj.ChecksumMode = ChecksumMode.ENABLED;
            var checkSum = parts[1];
            if (checkSum.StartsWith("1:", StringComparison.Ordinal))
            {
                return (checkSum.Substring("1:".Length), S3ChecksumAlgorithm.CRC32);
            }
            if (checkSum.StartsWith("2:", StringComparison.Ordinal))
            {
                return (checkSum.Substring("2:".Length), S3ChecksumAlgorithm.CRC32C);
            }
            if (checkSum.StartsWith("3:", StringComparison.Ordinal))
            {
                return (checkSum.Substring("3:".Length), S3ChecksumAlgorithm.SHA1);
            }
            if (checkSum.StartsWith("4:", StringComparison.Ordinal))
            {
                return (checkSum.Substring("4:".Length), S3ChecksumAlgorithm.SHA256);
            }
        }

        return null;
    }

    /// <summary>
    /// Same checks as ReadFileIntern but for a byte range; the range end is inclusive, so position
    /// 100 with length 50 requests bytes 100 to 149.
    /// </summary>
    public override Stream ReadFileRangeInternal(LocationRef fileId, string? checkSum, long position, long length)
    {
        (string checkSum, S3ChecksumAlgorithm checksumType)? checkSumInfo;
        AwsS3LocationSettings sett = this.Settings;
        GetObjectResponse? resp = null;

        try
        {
            GetObjectRequest getObj = new()
            {
                BucketName = sett.Bucket,
                ServerSideEncryptionCustomerMethod = GetEncryptionCustomerMethod(sett),
                ServerSideEncryptionCustomerProvidedKey = sett.EncryptionCustomerProvidedKey,
                ByteRange = new ByteRange(position, position + length - 1)
            };

            checkSumInfo = SetIdSplitChecksum(getObj, fileId);

            // The caller's checksum is not forwarded, since it describes the whole file rather
            // than the range.
            resp = this.ExecGetObject(getObj, fileId, null);
            string? respChecksumStr = null;

            if (sett.ETagCheck != OptionValue.Off && string.IsNullOrEmpty(sett.EncryptionCustomerProvidedKey))
            {
                // with encrypted data the MD5/etag checksum is different compared to the checksum of the decoded content
                respChecksumStr = resp.ETag?.Trim('"') ?? string.Empty;
                if (respChecksumStr.Length != 32)
                {
                    // multipart upload or invalid file
                    if (sett.ETagCheck == OptionValue.On)
                    {
                        throw new HybridStoreException(HybridStoreStatus.CheckSumError,
                            $"The ETag '{resp.ETag}' of the file '{fileId.Data}' is not a valid MD5 checksum, it has a length of {respChecksumStr.Length} instead of 32 characters!");
                    }
                    else
                    {
                        respChecksumStr = null;
                    }
                }
            }

            // Unlike the full read, this comparison does not skip encrypted or gzip-compressed
            // ids; the ETag still describes the whole stored object.
            if (!string.IsNullOrEmpty(checkSum) &&
                !string.IsNullOrEmpty(respChecksumStr) &&
                string.Compare(checkSum, respChecksumStr, ignoreCase: true) != 0)
            {
                throw new HybridStoreException(HybridStoreStatus.CheckSumError, $"The checksum was '{respChecksumStr}' but '{checkSum}' was expected!");
            }

            if (checkSumInfo != null)
            {
                // A ranged answer normally comes back as 206, so a missing whole-object checksum
                // is not warned about.
                VerifyChecksum(fileId, resp, checkSumInfo.Value);
            }

            return resp.ResponseStream;
        }
        catch (Exception ex) when (ex is AmazonS3Exception || ex.InnerException is AmazonS3Exception)
        {
            AmazonS3Exception asEx = (ex.InnerException as AmazonS3Exception) ?? (AmazonS3Exception)ex;

            log.Error(asEx, "Unable to read a file '" + fileId.Data + "'!");

            if (asEx.StatusCode == HttpStatusCode.NotFound)
            {
                throw new HybridStoreException(HybridStoreStatus.FileNotFound, asEx.Message);
            }
            else
            {
                throw new HybridStoreException(HybridStoreStatus.UnknownError, asEx.Message);
            }
        }
        catch
        {
            // A failed check releases the response and its open stream.
            resp?.Dispose();
            throw;
        }
    }
}
