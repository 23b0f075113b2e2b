/*
 * Holds one store instance's settings as a configuration element: identity, database type, scheme
 * and connection details, job and cache options, and a nested user collection. Each property reads
 * and writes its attribute through the element's indexer, and attributes marked IsRequired must be
 * present when the configuration is loaded. The database password is stored only in encrypted
 * form; DbPassWord and MakeConnectionString decrypt it on demand. Elements are keyed by their Id.
 */
using Pam.Config;
using Pam.DB;
using System;
using System.Configuration;
using System.Security.Cryptography;

namespace HybridStore.API.Config
{
    public class HybridStoreInstance : ConfigurationElementForCollection
    {
        [ConfigurationProperty("id", IsRequired = true)]
        public Guid Id
        {
            get { return (Guid)this["id"]; }
            set { this["id"] = value; }
        }

        [ConfigurationProperty("name", IsRequired = true)]
        public string Name
        {
            get { return (string)this["name"]; }
            set { this["name"] = value; }
        }

        [ConfigurationProperty("DbType", IsRequired = true)]
        public DatabaseType DbType
        {
            get { return (DatabaseType)this["DbType"]; }
            set { this["DbType"] = value; }
        }

        [ConfigurationProperty("DbScheme", IsRequired = true)]
        public string DbScheme
        {
            get { return (string)this["DbScheme"]; }
            set { this["DbScheme"] = value; }
        }

        [ConfigurationProperty("DbConnectionString", IsRequired = true)]
        public string DbConnectionString
        {
            get { return (string)this["DbConnectionString"]; }
            set { this["DbConnectionString"] = value; }
        }

        [ConfigurationProperty("DbEncryptedPassWord", IsRequired = false)]
        public string DbEncryptedPassWord
        {
            get { return (string)this["DbEncryptedPassWord"]; }
            set { this["DbEncryptedPassWord"] = value; }
        }

        /// <summary>
        /// Not a configuration attribute: the getter decrypts DbEncryptedPassWord on every read,
        /// and the setter stores only the encrypted form, so the clear text is never kept in the
        /// element.
        /// </summary>
        public string DbPassWord
        {
            get { return DecryptPassWord(DbEncryptedPassWord); }
            set { DbEncryptedPassWord = EncryptPassWord(value); }
        }  

        [ConfigurationProperty("readOnly", IsRequired = false)]
        public bool ReadOnly                // true == not allowed to add/remove/change locations or schemes
        {
            get { return (bool)this["readOnly"]; }
            set { this["readOnly"] = value; }
        }

        /// <summary>
        /// Reads as true when the attribute is absent, unlike readOnly, which declares no
        /// DefaultValue.
        /// </summary>
        [ConfigurationProperty("allowJobs", IsRequired = false, DefaultValue = true)]
        public bool AllowJobs
        {
            get { return (bool)this["allowJobs"]; }
            set { this["allowJobs"] = value; }
        }

        [ConfigurationProperty("tempDirectory", IsRequired = false)]
        public string TempDirectory
        {
            get { return (string)this["tempDirectory"]; }
            set { this["tempDirectory"] = value; }
        }

        [ConfigurationProperty("cacheTime", IsRequired = false, DefaultValue = 30)]
        public int CacheTime // time in days files in cache are saved before moving to another location
        {
            get { return (int)this["cacheTime"]; }
            set { this["cacheTime"] = value; }
        }


        [ConfigurationProperty("disableSingleInstance", IsRequired = false, DefaultValue = false)]
        public bool DisableSingleInstance
        {
            get { return (bool)this["disableSingleInstance"]; }
            set { this["disableSingleInstance"] = value; }
        }


        /// <summary>
        /// A nested element named Users that holds HybridStoreUser entries; because
        /// IsDefaultCollection is false, the entries sit inside that named element and not directly
        /// under the instance.
        /// </summary>
        [ConfigurationProperty("Users", IsDefaultCollection = false, IsRequired = false)]
        [ConfigurationCollection(typeof(ConfigurationElementCollection<HybridStoreUser>))]
        public ConfigurationElementCollection<HybridStoreUser> Users
        {
            get
            {
                return (ConfigurationElementCollection<HybridStoreUser>)this["Users"];
            }
            set { this["Users"] = value; }
        }

        private string DecryptPassWord(string crypted)
        {
            return CryptographyCrypter.decrypt(crypted);
        }

        private string EncryptPassWord(string clearText)
        {
            return CryptographyCrypter.encrypt(clearText);
        }

        /// <summary>
        /// DbConnectionString is used as a format string, with the decrypted password as argument
        /// {0}; for example "Server=db;Password={0}" with password "pw" gives
        /// "Server=db;Password=pw". Any other braces in the string must be doubled, or
        /// string.Format throws.
        /// </summary>
        public string MakeConnectionString()
        {
            return string.Format(DbConnectionString, DbPassWord);
        }

        /// <summary>
        /// Keys the element by the text of its Guid, so two instances with the same id share one
        /// key in the collection.
        /// </summary>
        public override object GetElementKey()
        {
            return Id.ToString();
        }
    }

}
