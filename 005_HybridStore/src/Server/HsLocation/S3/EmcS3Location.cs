using Amazon.S3;
using Amazon.S3.Model;

using HybridStore.API;
using HybridStore.API.HsLocation.S3;

namespace HybridStore.Server.HsLocation.S3;

/// <summary>
/// S3 location on an EMC object store. Its settings may still be stored in the older AWS form,
/// and a retention change of a stored object follows the settings' RetentionChangeType: Modify
/// changes it as the AWS location does (a legal hold stays as it is), ResetIfShortened lifts a
/// legal hold to shorten the retention and sets the hold again afterwards, Ignore leaves it.
/// </summary>
public class EmcS3Location : AwsS3Location
{
    protected EmcS3LocationSettings EmcSettings => (EmcS3LocationSettings)Settings;

    public override string ClassFullName()
    {
        return typeof(EmcS3Location).FullName!;
    }

    public override void Init(string name, byte[]? config)
    {
        if (config == null)
        {
            throw new HybridStoreException(HybridStoreStatus.ConfigInvalidError, "No configuration data found for Location '" + name + "'!");
        }

        Init(name, EmcS3LocationSettings.ReadEmcSettings(name, config));
    }

    public override void Init(string name, AwsS3LocationSettings settings)
    {
        base.Init(name, settings as EmcS3LocationSettings ?? new EmcS3LocationSettings(settings));
    }

    public override PutObjectRetentionResponse ExecPutObjectRetention(PutObjectRetentionRequest retentionRequest)
    {
        switch (EmcSettings.RetentionChangeType)
        {
            case RetentionChange.Ignore:
                log.Info($"The retention of '{retentionRequest.Key}' in location '{Name}' is not changed (RetentionChangeType: Ignore).");
                return new PutObjectRetentionResponse();
            case RetentionChange.ResetIfShortened:
                if (retentionRequest.Retention.RetainUntilDate < ReadRetentionDate(retentionRequest.Key))
                {
                    return ShortenRetention(retentionRequest);
                }
                break;
        }

        return base.ExecPutObjectRetention(retentionRequest);
    }

    private PutObjectRetentionResponse ShortenRetention(PutObjectRetentionRequest retentionRequest)
    {
        var hold = Client.GetObjectLegalHoldAsync(new GetObjectLegalHoldRequest()
        {
            BucketName = retentionRequest.BucketName,
            Key = retentionRequest.Key,
        }).GetAwaiter().GetResult();
        bool held = hold.LegalHold?.Status == ObjectLockLegalHoldStatus.On;

        if (held)
        {
            SetLegalHold(retentionRequest, ObjectLockLegalHoldStatus.Off);
        }

        retentionRequest.BypassGovernanceRetention = true;
        var response = base.ExecPutObjectRetention(retentionRequest);

        if (held)
        {
            SetLegalHold(retentionRequest, ObjectLockLegalHoldStatus.On);
        }

        return response;
    }

    private void SetLegalHold(PutObjectRetentionRequest retentionRequest, ObjectLockLegalHoldStatus status)
    {
        Client.PutObjectLegalHoldAsync(new PutObjectLegalHoldRequest()
        {
            BucketName = retentionRequest.BucketName,
            Key = retentionRequest.Key,
            LegalHold = new ObjectLockLegalHold() { Status = status },
        }).GetAwaiter().GetResult();
    }
}
