/*
 * Models the JSON settings section for the store. It holds a list of tenants, each with database
 * connection data, an encrypted password and per-user rights, plus network endpoints, a
 * certificate and a pending-call limit. Either list may be null after loading; the Get and Has
 * methods treat null as empty, and Add creates a list on first use. Endpoint addresses may contain
 * a host-name placeholder and environment variables, which AddressExpanded resolves each time it
 * is read.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace HybridStore.API.Settings
{
    public class HybridStoreSettings
    {
        public const string SectionName = "HybridStore";
        /// <summary>
        /// SectionName has no colon, so this is the single segment ["HybridStore"] that
        /// SettingsLoader walks to find the section.
        /// </summary>
        public static string[] SectionPath => SectionName.Split(':');

        public List<HybridStoreInstance>? HybridStoreTenants { get; set; }

        /// <summary>
        /// A null list yields a fresh empty list that is not stored back into the settings.
        /// </summary>
        public IReadOnlyList<HybridStoreInstance> GetTenants() => HybridStoreTenants ?? new List<HybridStoreInstance>();

        public string? Certificate { get; set; }

        public List<HybridStoreEndpoint>? Connections { get; set; }

        public IReadOnlyList<HybridStoreEndpoint> GetConnections() => Connections ?? new List<HybridStoreEndpoint>();

        public int MaxPendingCalls { get; set; } = 90;

        public void ClearAll()
        {
            this.HybridStoreTenants = new List<HybridStoreInstance>();
            this.Connections = new List<HybridStoreEndpoint>();
        }

        public void Add(HybridStoreInstance hybridStoreInstance)
        {
            HybridStoreTenants ??= new List<HybridStoreInstance>();
            HybridStoreTenants.Add(hybridStoreInstance);
        }

        public void Add(HybridStoreEndpoint hybridStoreEndpoint)
        {
            Connections ??= new List<HybridStoreEndpoint>();
            Connections.Add(hybridStoreEndpoint);
        }

        public bool HasConnections() => Connections is { Count: > 0 };
        public bool HasTenants() => HybridStoreTenants is { Count: > 0 };

        public static HybridStoreSettings CreateFromFile(string file)
        {
            var loader = new SettingsLoader<HybridStoreSettings>();
            // Returns default settings when the file is missing or its JSON is null. A missing
            // section also deserializes to defaults, because the loader inserts an empty object
            // for it.
            return loader.LoadSettings(file, SectionPath) ?? new HybridStoreSettings();
        }
    }

    public class HybridStoreEndpoint
    {
            public string? Name { get; set; }
            public bool Secure { get; set; }
            public string? Address { get; set; }
            public bool AllowConfig { get; set; }

            public int WcfTimeOut { get; set; } = 60;

        public bool EqualValues(HybridStoreEndpoint? other)
        {
            if (other == null)
                return false;
            // Names and addresses compare case-sensitively, two null names count as equal, and
            // WcfTimeOut is not compared.
            return string.Equals(this.Name, other.Name) && string.Equals(this.Address, other.Address) && this.Secure == other.Secure && this.AllowConfig == other.AllowConfig;
        }

        public static List<HybridStoreEndpoint> GetDefaultEndpoints(string? name = null)
        {
            // A name becomes an extra path segment: "Prod" appends "/Prod" to each of the four
            // default addresses, while null or empty appends nothing.
            var nameExtended = string.IsNullOrEmpty(name) ? "" : "/" + name;
            return new List<HybridStoreEndpoint>()
            {
                    new HybridStoreEndpoint () {Name = "DefaultHttp", Secure = false, Address = "http://%COMPUTERNAMEFQDN%:821/HybridStore" + nameExtended, AllowConfig =  false},
                    new HybridStoreEndpoint () {Name = "DefaultTcp", Secure = false, Address = "net.tcp://%COMPUTERNAMEFQDN%:822/HybridStore" + nameExtended, AllowConfig =  false},
                    new HybridStoreEndpoint () {Name = "DefaultTcpConfig", Secure = true, Address = "net.tcp://%COMPUTERNAMEFQDN%:8822/HybridStore" + nameExtended, AllowConfig =  true},
                    new HybridStoreEndpoint () {Name = "DefaultNetPipe", Secure = false, Address = "net.pipe://localhost/HybridStore" + nameExtended, AllowConfig =  true},
            };
        }

        private static string GetHostnameAndDomainName()
        {
            string domainName = System.Net.NetworkInformation.IPGlobalProperties.GetIPGlobalProperties().DomainName ?? "";
            string hostName = System.Net.Dns.GetHostName();
            // Without a domain, the host name is returned with its case unchanged. Otherwise the
            // domain is appended unless the host name already contains it, and the result is
            // lowercased: host "PC1" with domain "lan" gives "pc1.lan".
            if (string.IsNullOrEmpty(domainName))
                return hostName;
            if (!hostName.Contains(domainName))
                hostName += "." + domainName;
            return hostName.ToLower();
        }

        /// <summary>
        /// Not written to JSON. It is computed on each read by replacing the FQDN placeholder with
        /// the local host name and then expanding %VAR% environment variables.
        /// </summary>
        [JsonIgnore]
        public string AddressExpanded
        {
            get
            {
                if (this.Address == null)
                    return string.Empty;
                var expanded = this.Address;
                if (expanded.Contains("%COMPUTERNAMEFQDN%"))
                {
                    expanded = expanded.Replace("%COMPUTERNAMEFQDN%", GetHostnameAndDomainName());
                }
                expanded = Environment.ExpandEnvironmentVariables(expanded);
                return expanded;
            }
        }


    }

        public class HybridStoreUser
        {
            /// <summary>
            /// Identifikátor uživatele zaznamenaný v záznamech dat
            /// </summary>
            public Guid Guid { get; set; }
            /// <summary>
            /// Oprávnění
            /// </summary>
            public Config.HybridStoreRights Rights { get; set; }
        }

        public class HybridStoreInstance
        {
            /// <summary>
            /// Guid of manager
            /// </summary>
            public Guid Id { get; set; }
            public string? Name { get; set; }

            public Pam.DB.DatabaseType DbType { get; set; }
            public string? DbScheme { get; set; }
            public string? DbConnectionString { get; set; }
            /// <summary>
            /// Encrypted password
            /// </summary>
            public string? DbEncryptedPassWord { get; set; }
            /// <summary>
            /// Dekriptované heslo do DB
            /// </summary>
            [JsonIgnore]
            public string? DbPassWord { get => DecryptPassWord(DbEncryptedPassWord); set => DbEncryptedPassWord = EncryptPassWord(value); }
            /// <summary>
            /// DbPassWord calls this on every read, so the stored value is decrypted anew each time
            /// with nothing cached.
            /// </summary>
            private static string? DecryptPassWord(string? crypted)
            {
                return Config.CryptographyCrypter.decrypt(crypted);
            }
            private static string? EncryptPassWord(string? clearText)
            {
                return Config.CryptographyCrypter.encrypt(clearText);
            }
            public string? MakeConnectionString()
            {
                // DbConnectionString acts as a format string with the password as {0}:
                // "User=a;Password={0}" with password "x" gives "User=a;Password=x". Any other
                // literal braces must be doubled, or string.Format throws FormatException.
                return string.Format(DbConnectionString ?? string.Empty, DbPassWord);
            }

            /// <summary>
            /// Defaults to 30 when the JSON omits it.
            /// </summary>
            public int CacheTime { get; set; } = 30;

        public bool ReadOnly { get; set; }
            public bool AllowJobs { get; set; }
            public string? TempDirectory { get; set; }
            public bool DisableSingleInstance { get; set; }

            /// <summary>
            /// Starts as an empty list, but JSON holding null for Users sets it to null.
            /// </summary>
            public List<HybridStoreUser> Users { get; set; } = new List<HybridStoreUser>();
        }

}
