using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;

namespace HybridStore.API.HsLocation.S3
{
    /// <summary>
    /// Settings for <see cref="AwsRestS3Adapter"/> Queue
    /// </summary>
    public class AwsS3LocationSettings : BaseLocationSettings
    {
        /// <summary>
        /// Address including protocol, e.g.: http://192.168.50.97:9000
        /// </summary>
        [XmlAttribute]
        public string Address;
        /// <summary>
        /// The access key
        /// </summary>
        [XmlAttribute]
        public string AccessKey;
        /// <summary>
        /// The secret key
        /// </summary>
        [XmlAttribute]
        public string SecretKey;
        /// <summary>
        /// Container
        /// </summary>
        [XmlAttribute]
        public string Bucket;
        /// <summary>
        /// Customer encryption method
        /// </summary>
        [XmlAttribute]
        public string EncryptionCustomerMethod
        { 
            get
            {
                // None maps to null so the XML serializer omits the attribute instead of writing
                // "None".
                if (EncryptionCustomerMethodValue == ServerSideEncryption.None)
                    return null;
                else
                    return EncryptionCustomerMethodValue.ToString();
            } 
            set 
            {
                // A missing or empty attribute means no customer encryption; this keeps configs
                // without the attribute readable.
                if (String.IsNullOrEmpty(value))
                { 
                    EncryptionCustomerMethodValue = ServerSideEncryption.None; 
                    return; 
                }
                ServerSideEncryption temp;
                // Enum.TryParse is case-sensitive here and also accepts numeric strings, so "1"
                // parses while "aes256" may not.
                if (Enum.TryParse<ServerSideEncryption>(value, out temp))
                { 
                    EncryptionCustomerMethodValue = temp; return; 
                }
                // Unknown names fail loudly during deserialization, listing the accepted enum
                // names in the message.
                throw new HybridStoreException(HybridStoreStatus.ConfigInvalidError, "The 'EncryptionCustomerMethod' does not support the value {0}. (use: {1})", value, String.Join(",", Enum.GetNames(typeof(ServerSideEncryption))));
            }
        }

        /// <summary>
        /// Customer encryption method
        /// </summary>
        [XmlIgnore]
        public ServerSideEncryption EncryptionCustomerMethodValue { get; set; }

        /// <summary>
        /// Object lock mode
        /// </summary>
        [XmlAttribute]
        public string ObjectLockMode
        {
            get
            {
                // Same round trip as EncryptionCustomerMethod: None is written as no attribute and
                // read back as None.
                if (ObjectLockModeValue == S3ObjectLockMode.None)
                    return null;
                else
                    return ObjectLockModeValue.ToString();
            }
            set
            {
                if (String.IsNullOrEmpty(value))
                {
                    ObjectLockModeValue = S3ObjectLockMode.None;
                    return;
                }
                S3ObjectLockMode temp;
                if (Enum.TryParse<S3ObjectLockMode>(value, out temp))
                {
                    ObjectLockModeValue = temp; return;
                }
                // The message names 'RetentionMode' although the attribute is ObjectLockMode.
                throw new HybridStoreException(HybridStoreStatus.ConfigInvalidError, "The 'RetentionMode' does not support the value {0}. (use: {1})", value, String.Join(",", Enum.GetNames(typeof(S3ObjectLockMode))));
            }
        }

        /// <summary>
        /// Object lock mode
        /// </summary>
        [XmlIgnore]
        public S3ObjectLockMode ObjectLockModeValue { get; set; }


        /// <summary>
        /// Derived only; any mode other than None counts as object lock being on.
        /// </summary>
        [XmlIgnore]
        public bool ObjectLockEnabled
        {
            get
            {
                return ObjectLockModeValue != S3ObjectLockMode.None;
            }
        }

        /// <summary>
        /// Customer provided encryption key
        /// </summary>
        [XmlAttribute]
        public string EncryptionCustomerProvidedKey { get; set; }

        /// <summary>
        ///  Set this to true if your S3 storage doesn't support subdomain-style buckets.
        /// </summary>
        [XmlAttribute]
        public bool ForcePathStyle { get; set; }

        /// <summary>
        /// Do not check that the bucket exists. 
        /// Check is REQUIRED for 'Validate' operation of HybridStore configuration. But check results in: AccessDenied for s3gateway service.
        /// 
        /// Note that the default setting is FALSE, even though this results in a 'volume authentication check' that fails with 
        /// object-lock + ethernet port bonding configurations.
        /// </summary>
        [XmlAttribute]
        public bool SkipBucketCheck { get; set; }

        /// <summary>
        /// ETag check settings.
        /// </summary>
        [XmlAttribute]
        public OptionValue ETagCheck { get; set; }

        /// <summary>
        /// Checksum mode
        /// </summary>
        [XmlAttribute]
        public S3ChecksumAlgorithm ChecksumAlgorithm { get; set; }

        public AwsS3LocationSettings() : base() { }

        /// <summary>
        /// Copies the typed values, not the string wrappers, so no parsing or validation runs
        /// during a copy.
        /// </summary>
        public AwsS3LocationSettings(AwsS3LocationSettings sett)
            : base(sett)
        {
            Address = sett.Address;
            AccessKey = sett.AccessKey;
            SecretKey = sett.SecretKey;
            Bucket = sett.Bucket;
            EncryptionCustomerMethodValue = sett.EncryptionCustomerMethodValue;
            EncryptionCustomerProvidedKey = sett.EncryptionCustomerProvidedKey;
            ObjectLockModeValue = sett.ObjectLockModeValue;
            ForcePathStyle = sett.ForcePathStyle;
            SkipBucketCheck = sett.SkipBucketCheck;
            ETagCheck = sett.ETagCheck;
            ChecksumAlgorithm = sett.ChecksumAlgorithm;
        }

        public AwsS3LocationSettings Clone() {
            return new AwsS3LocationSettings(this);
        }

        /// <summary>
        /// The callback edits only the copy; a null callback gives a plain clone.
        /// </summary>
        public AwsS3LocationSettings Clone(Action<AwsS3LocationSettings> modify)
        {
            var copy = new AwsS3LocationSettings(this);
            if (modify != null)
                modify(copy);

            return copy;
        }
    }
}
