using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace HybridStore.API.HsLocation.S3
{ 
    /// <summary>
    /// Method to use for retention changes.
    /// </summary>
    public enum RetentionChange
    {
        /// <summary>
        /// Try to change retention keeping Legal Hold settings unchanged. 
        /// </summary>
        Modify, 
        
        /// <summary>
        /// If change will shorten current retention, then try to remove and reset legal-hold status first and set new retention after removal.
        /// </summary>
        ResetIfShortened, 
        
        /// <summary>
        /// Do not change retention.
        /// </summary>
        Ignore
    }


    /// <summary>
    /// Settings for <see cref="AwsRestS3Adapter"/> Queue
    /// </summary>
    public class EmcS3LocationSettings : AwsS3LocationSettings
    {
        /// <summary>
        /// Method to achieve retention change for already backuped data.
        /// </summary>
        [XmlAttribute]
        public RetentionChange RetentionChangeType;

        /// <summary>
        /// Copy data
        /// </summary>
        /// <param name="sett"></param>
        public EmcS3LocationSettings(AwsS3LocationSettings sett)
            : base(sett)
        {
            // A plain AWS settings object carries no retention change choice, so copies from it
            // default to Ignore rather than Modify (the enum's zero value).
            if (sett is EmcS3LocationSettings)
                RetentionChangeType = (sett as EmcS3LocationSettings).RetentionChangeType;
            else
                RetentionChangeType = RetentionChange.Ignore;
        }

        public EmcS3LocationSettings() : base() { }

        public EmcS3LocationSettings(EmcS3LocationSettings sett)
            : base(sett)
        {
            RetentionChangeType = sett.RetentionChangeType;
        }

        /// <summary>
        /// Read xml settings, for backwards compatibility
        /// </summary>
        /// <param name="name"></param>
        /// <param name="config"></param>
        /// <returns></returns>
        public static EmcS3LocationSettings ReadEmcSettings(string name, byte[] config)
        {
            // No stored config yields defaults instead of a parse error.
            if (config == null)
                return new EmcS3LocationSettings();

            // The type name appearing after offset 0 marks XML written as AwsS3LocationSettings;
            // it is read as that type and then wrapped, so RetentionChangeType is Ignore.
            if (Utils.FindBytes(config, Encoding.UTF8.GetBytes("AwsS3LocationSettings"), 0) > 0)
            {
                // compatibility mode - IGNORE retention change mode, because of this need to use static plugin...
                return new EmcS3LocationSettings(Utils.ReadXmlForStore<AwsS3LocationSettings>(name, config));
            }
            else
            {
                // normaly use it inside S3EmcAdapterFactory
                return Utils.ReadXmlForStore<EmcS3LocationSettings>(name, config);
            }
        }

        /// <summary>
        /// Use static S3EmcAdapterFactory instead of dynamic AwsRestS3AdapterFactory static is used only in compatibility mode - otherwise dynamic can be used.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="config"></param>
        /// <returns></returns>
        public static AwsS3LocationSettings ReadAwsSettings(string name, byte[] config)
        {
            // No stored config yields default AWS settings.
            if (config == null)
                return new AwsS3LocationSettings();

            // Older configs saved as AwsS3LocationSettings are read as that type; otherwise the
            // EMC type is read and returned through its base type.
            if (Utils.FindBytes(config, Encoding.UTF8.GetBytes("AwsS3LocationSettings"), 0) > 0)
            {
                return Utils.ReadXmlForStore<AwsS3LocationSettings>(name, config);
            }
            else
            {
                // normaly use it inside S3EmcAdapterFactory
                return Utils.ReadXmlForStore<EmcS3LocationSettings>(name, config);
            }
        }
    }
}
