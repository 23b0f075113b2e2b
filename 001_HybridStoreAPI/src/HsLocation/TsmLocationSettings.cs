using HybridStore.API.Config;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace HybridStore.API.HsLocation
{
    /// <summary>
    /// Queue
    /// </summary>
    public class TsmLocationSettings : BaseLocationSettings
    {
        /// <summary>
        /// Mailbox directory.
        /// </summary>
        [XmlAttribute]
        public string DsmiDir { get; set; }
        /// <summary>
        /// Config file.
        /// </summary>
        [XmlAttribute]
        public string DsmiConfig { get; set; }
        /// <summary>
        /// The logging information for dsierror.log
        /// </summary>
        [XmlAttribute]
        public string DsmiLog { get; set; }

        /// <summary>
        /// TSM Log directory.
        /// </summary>
        [XmlAttribute]
        public string LogName { get; set; }

        /// <summary>
        /// The node name where backup is sent.
        /// </summary>
        [XmlAttribute]
        public string ClientNodeName { get; set; }

        [XmlAttribute]
        public string Options { get; set; }

        [XmlAttribute]
        public string ManagmentClass { get; set; }

        // description: Specify that you want to activate archive set retention for the backup copy port.
        [XmlAttribute]
        public bool ArchiveSetRetentionActivate { get; set; }

        // description: Determines whether the archive set is to be held before pruning
        [XmlAttribute]
        public bool ArchiveSetRetentionHold { get; set; }

        // description: Prevents automatic data deletion.
        [XmlAttribute]
        public bool DataRetentionModeOff { get; set; }

        [XmlAttribute]
        public string FileSpaceDirectory { get; set; }

        /// <summary>
        /// Older TSM versions (lower than 7.2) do not support DeleteObjects.
        /// Use legacy mode in that case.
        /// </summary>
        [XmlAttribute]
        public bool LegacyMode { get; set; }

        /// <summary>
        /// empty (or NotUsed) value means the storage does not require the credential. ("Node exported" has no credential usually.)
        /// </summary>
        [XmlAttribute]
        public string UserName { get; set; }
        
        /// <summary>
        /// Encrypted user password data. "crypter.decrypt" needed to get normal text.
        /// </summary>
        [XmlAttribute]
        public string UserPassEncrypted
        {
            get
            {
                return passEncrypted;
            }
            // Setting the encrypted form drops the cached plain text, so the next read of
            // UserPassDecrypted decrypts the new value instead of returning a stale password.
            set { passEncrypted = value; passDecrypted = null; }
        }

        private string passEncrypted;
        /// <summary>
        /// Lazily filled cache of the decrypted password; null means "not decrypted yet", so it is
        /// recomputed from passEncrypted on demand.
        /// </summary>
        private string passDecrypted;

        [XmlIgnore]
        public string UserPassDecrypted
        {
            get
            {
                // Decryption runs at most once per encrypted value; the result is reused until
                // either password property is set again.
                if (passDecrypted == null)
                    passDecrypted = CryptographyCrypter.decrypt(UserPassEncrypted);
                return passDecrypted;
            }
            set
            {
                // Both forms are kept in step here, so serializing after this setter writes the
                // encrypted form of the new value.
                passDecrypted = value; passEncrypted = CryptographyCrypter.encrypt(value);
            }
        }
    }
}
