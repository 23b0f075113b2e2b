/*
 * Adds a retention type, a list of paths, and a user name and password to the base location
 * settings. The password is persisted only in encrypted form, with a lazily decrypted copy cached
 * beside it.
 */
namespace HybridStore.API.HsLocation
{
    public class FilePathLocationSettings : BaseLocationSettings
    {
        [System.Xml.Serialization.XmlAttribute]
        public FilePathRetention RetentionType;
        [System.Xml.Serialization.XmlAttribute]
        public string UserName;
        [System.Xml.Serialization.XmlIgnore]
        public string[] Paths;
        private string passEncrypted;
        private string passDecrypted;
        [System.Xml.Serialization.XmlAttribute("Paths")]
        public string PathsAsString
        {
            get
            {
                if (this.Paths == null)
                    return "";
                else
                    return string.Join("|", this.Paths);
            }
            set
            {
                // Unlike the base exclusion list, an empty string becomes a one-element array
                // holding "", and only null clears Paths.
                if (value == null)
                {
                    this.Paths = null;
                }
                else
                {
                    this.Paths = value.Split('|');
                }
            }
        }


        [System.Xml.Serialization.XmlAttribute]
        public string UserPass
        {
            get
            {
                // Always null, so the clear password is never written out. Setting it, as XML
                // loading may, stores it encrypted through UserPassDecrypted.
                return null;
            }
            set
            {
                this.UserPassDecrypted = value;
            }
        }

        [System.Xml.Serialization.XmlAttribute]
        public string UserPassEncrypted
        {
            get
            {
                return this.passEncrypted;
            }
            set
            {
                this.passEncrypted = value;
                // Drops the cached clear text so that the next read decrypts the new value.
                this.passDecrypted = null;
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        public string UserPassDecrypted
        {
            get
            {
                // Decrypts on first read and keeps the result until either password property is
                // set again.
                if (this.passDecrypted == null)
                {
                    this.passDecrypted = HybridStore.API.Config.CryptographyCrypter.decrypt(this.UserPassEncrypted);
                }

                return this.passDecrypted;
            }
            set
            {
                this.passDecrypted = value;
                this.passEncrypted = HybridStore.API.Config.CryptographyCrypter.encrypt(value);
            }
        }
    }
}
