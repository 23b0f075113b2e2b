/*
 * Holds the location options that the derived location settings share: a read-only flag,
 * encryption key and type, compression type with its excluded types, and read and write temp
 * directories. All are written as XML attributes except the temp directories, and the exclusion
 * array travels as a single joined string.
 */
namespace HybridStore.API.HsLocation
{
    public class BaseLocationSettings
    {
        [System.Xml.Serialization.XmlAttribute]
        public bool ReadOnly;
        [System.Xml.Serialization.XmlAttribute]
        public string EncryptionKey;
        [System.Xml.Serialization.XmlAttribute]
        public EncryptionType Encryption;
        [System.Xml.Serialization.XmlAttribute]
        public CompressionType Compression;
        [System.Xml.Serialization.XmlIgnore]
        public string[] CompressionExcludeTypes;

        /// <summary>
        /// Not serialized; these values are carried only in memory and by the copy constructor.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public string TempDirRead;
        [System.Xml.Serialization.XmlIgnore]
        public string TempDirWrite;

        /// <summary>
        /// Carries the exclusion array through XML as one pipe-joined attribute: ["jpg","zip"]
        /// becomes "jpg|zip", and null becomes "", which maps back to null.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute("CompressionExcludeTypes")]
        public string CompressionExcludeTypesAsString
        {
            get
            {
                if (this.CompressionExcludeTypes == null)
                    return "";
                else
                    return string.Join("|", this.CompressionExcludeTypes);
            }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    this.CompressionExcludeTypes = null;
                }
                else
                {
                    this.CompressionExcludeTypes = value?.Split('|');
                }
            }
        }
        public BaseLocationSettings()
        {
        }
        public BaseLocationSettings(BaseLocationSettings sett)
        {
            this.ReadOnly = sett.ReadOnly;
            this.EncryptionKey = sett.EncryptionKey;
            this.Encryption = sett.Encryption;
            this.Compression = sett.Compression;
            // Copies the array reference, so both objects share one exclusion array.
            this.CompressionExcludeTypes = sett.CompressionExcludeTypes;
            this.TempDirRead = sett.TempDirRead;
            this.TempDirWrite = sett.TempDirWrite;
        }
    }
}
