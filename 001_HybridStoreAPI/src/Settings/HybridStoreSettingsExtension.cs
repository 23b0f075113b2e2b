/*
 * Converts store settings both ways between the JSON settings model and the Config types, clones
 * them deeply, and merges one settings object into another. Conversions build new objects field by
 * field. MergeToConfig and the MergeToSettings overload taking a Config overwrite their target in
 * place and replace its lists, whereas the settings-to-settings merge only adds connections and
 * tenants that are not yet present. Null strings become empty strings on the Config side, and
 * cloning turns null lists into empty ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace HybridStore.API.Settings
{
    public static class HybridStoreSettingsExtension
    {
        public static HybridStoreSettings ConvertToSettings(this Config.HybridStoreConfig old)
        {
            var set = new HybridStoreSettings()
            {
                MaxPendingCalls = old.MaxPendingCalls,
                Certificate = old.Certificate,
                Connections = new List<HybridStoreEndpoint>(),
                HybridStoreTenants = new List<HybridStoreInstance>()
            };
            // old.Connections and old.HybridStoreTenants are iterated without a null check, so
            // both must be set.
            foreach(Config.HybridStoreEndpoint conn in old.Connections)
            {
                set.Connections.Add(ConvertToSettings(conn));
            }
            foreach (var tenant in old.HybridStoreTenants)
            {
                set.HybridStoreTenants.Add(ConvertToSettings(tenant));
            }
            return set;
        }

        public static HybridStoreSettings MergeToSettings(this HybridStoreSettings newSettings, Config.HybridStoreConfig old)
        {
            // Every value and both lists of newSettings are replaced by the converted contents of
            // old, not combined with them, and the same instance is returned.
            newSettings.MaxPendingCalls = old.MaxPendingCalls;
            newSettings.Certificate = old.Certificate;
            newSettings.Connections = new List<HybridStoreEndpoint>();
            newSettings.HybridStoreTenants = new List<HybridStoreInstance>();
            foreach (Config.HybridStoreEndpoint conn in old.Connections)
            {
                newSettings.Connections.Add(ConvertToSettings(conn));
            }
            foreach (var tenant in old.HybridStoreTenants)
            {
                newSettings.HybridStoreTenants.Add(ConvertToSettings(tenant));
            }
            return newSettings;
        }


        /// <summary>
        /// Merge connections and tenants that are not yet present
        /// </summary>
        /// <param name="settings"></param>
        /// <param name="mergeSettings"></param>
        /// <returns>True, if merged</returns>
        public static bool MergeToSettings(this HybridStoreSettings settings, HybridStoreSettings? mergeSettings)
        {
            if (mergeSettings == null) return false;

            bool modified = false;
            // A null list in mergeSettings contributes nothing, and a null target list is created
            // only when there is a list to merge from.
            if (mergeSettings.Connections != null)
            {
                if (settings.Connections == null)
                {
                    settings.Connections = new List<HybridStoreEndpoint>();
                }

                // skip existing
                foreach (var conn in mergeSettings.Connections)
                {
                    // Connections match by name, ignoring case, so "defaulthttp" is skipped when
                    // "DefaultHttp" exists. Because the target list grows during the loop, a name
                    // repeated within mergeSettings is added only once.
                    if (settings.Connections.Any(c =>
                        System.String.Equals(c.Name, conn.Name, StringComparison.OrdinalIgnoreCase)))
                        continue;
                    // The merged object itself is added, so both settings objects share that
                    // endpoint instance.
                    settings.Connections.Add(conn);
                    modified = true;
                }
            }
            if (mergeSettings.HybridStoreTenants != null)
            {
                if (settings.HybridStoreTenants == null)
                {
                    settings.HybridStoreTenants = new List<HybridStoreInstance>();
                }
                foreach (var tenant in mergeSettings.HybridStoreTenants)
                {
                    // Tenants match by Id only, so a tenant with a new Id is added even if its
                    // name already exists.
                    if (settings.HybridStoreTenants.Any(t => t.Id == tenant.Id))
                        continue;
                    settings.HybridStoreTenants.Add(tenant);
                    modified = true;
                }
            }
            if (modified)
            {
                // The top-level values follow mergeSettings only when at least one connection or
                // tenant was added.
                settings.MaxPendingCalls = mergeSettings.MaxPendingCalls;
                settings.Certificate = mergeSettings.Certificate;
            }
            return modified;
        }

        /// <summary>
        /// Copies the encrypted password as stored, so no decryption happens during conversion.
        /// </summary>
        public static HybridStoreInstance ConvertToSettings(this Config.HybridStoreInstance old)
        {
            var set = new HybridStoreInstance()
            {
                AllowJobs = old.AllowJobs,
                DbConnectionString = old.DbConnectionString,
                DbEncryptedPassWord = old.DbEncryptedPassWord,
                DbScheme = old.DbScheme,
                DbType = old.DbType,
                DisableSingleInstance = old.DisableSingleInstance,
                Id = old.Id,
                Name = old.Name,
                ReadOnly = old.ReadOnly,
                TempDirectory = old.TempDirectory,
                CacheTime = old.CacheTime
            };
            // A null Users list leaves the empty list that the HybridStoreInstance initializer
            // created.
            if (old.Users != null)
            {
                set.Users = new List<HybridStoreUser>(old.Users.Count);
                foreach (Config.HybridStoreUser user in old.Users)
                {
                    set.Users.Add(new HybridStoreUser { Guid = user.Guid, Rights = user.Rights });
                }
            }
            return set;
        }

        /// <summary>
        /// Unlike the other converters, this is not an extension method; it copies all five
        /// endpoint properties, including WcfTimeOut.
        /// </summary>
        public static HybridStoreEndpoint ConvertToSettings(Config.HybridStoreEndpoint old)
        {
            return new HybridStoreEndpoint
            {
                Name = old.Name,
                Address = old.Address,
                AllowConfig = old.AllowConfig,
                Secure = old.Secure,
                WcfTimeOut = old.WcfTimeOut
            };
        }

        public static HybridStoreSettings Clone(this HybridStoreSettings original)
        {
            return new HybridStoreSettings()
            {
                MaxPendingCalls = original.MaxPendingCalls,
                Certificate = original.Certificate,
                Connections = original.Connections?.Select(c=> c.Clone()).ToList() ?? new List<HybridStoreEndpoint>(),
                HybridStoreTenants = original.HybridStoreTenants?.Select(t => t.Clone()).ToList() ?? new List<HybridStoreInstance>()
            };
        }


        public static HybridStoreInstance Clone(this HybridStoreInstance original)
        {
            // Users are rebuilt as new HybridStoreUser objects, so changing a cloned user's rights
            // leaves the original untouched.
            return new HybridStoreInstance()
            {
                AllowJobs = original.AllowJobs,
                DbConnectionString = original.DbConnectionString,
                DbEncryptedPassWord = original.DbEncryptedPassWord,
                DbScheme = original.DbScheme,
                DbType = original.DbType,
                DisableSingleInstance = original.DisableSingleInstance,
                Id = original.Id,
                Name = original.Name,
                ReadOnly = original.ReadOnly,
                TempDirectory = original.TempDirectory,
                CacheTime = original.CacheTime,
                Users = original.Users?.Select(u =>new HybridStoreUser { Guid = u.Guid, Rights = u.Rights}).ToList() ?? new List<HybridStoreUser>()
            };
        }

        /// <summary>
        /// Copies all five properties, including WcfTimeOut, which EqualValues ignores.
        /// </summary>
        public static HybridStoreEndpoint Clone(this HybridStoreEndpoint original)
        {
            return new HybridStoreEndpoint
            {
                Name = original.Name,
                Address = original.Address,
                AllowConfig = original.AllowConfig,
                Secure = original.Secure,
                WcfTimeOut = original.WcfTimeOut
            };
        }
        public static Config.HybridStoreConfig ConvertToConfig(this HybridStoreSettings old)
        {
            // The Config collections are always created fresh, so a null settings list simply
            // leaves its collection empty.
            var set = new Config.HybridStoreConfig()
            {
                MaxPendingCalls = old.MaxPendingCalls,
                Certificate = old.Certificate,
                Connections = new Pam.Config.ConfigurationElementCollection<Config.HybridStoreEndpoint>(),
                HybridStoreTenants = new Pam.Config.ConfigurationElementCollection<Config.HybridStoreInstance>()
            };
            if (old.Connections != null)
            {
                foreach (var conn in old.Connections)
                {
                    set.Connections.Add(ConvertToConfig(conn));
                }
            }
            if (old.HybridStoreTenants != null)
            {
                foreach (var tenant in old.HybridStoreTenants)
                {
                    set.HybridStoreTenants.Add(ConvertToConfig(tenant));
                }
            }

            return set;
        }
        public static Config.HybridStoreConfig MergeToConfig(this Config.HybridStoreConfig config, HybridStoreSettings setting)
        {
            // Overwrites config in place: its existing collections are discarded, not merged, and
            // the same object is returned.
            config.MaxPendingCalls = setting.MaxPendingCalls;
            config.Certificate = setting.Certificate;
            config.Connections = new Pam.Config.ConfigurationElementCollection<Config.HybridStoreEndpoint>();
            config.HybridStoreTenants = new Pam.Config.ConfigurationElementCollection<Config.HybridStoreInstance>();
            if (setting.Connections != null)
            {
                foreach (var conn in setting.Connections)
                {
                    config.Connections.Add(ConvertToConfig(conn));
                }
            }
            if (setting.HybridStoreTenants != null)
            {
                foreach (var tenant in setting.HybridStoreTenants)
                {
                    config.HybridStoreTenants.Add(ConvertToConfig(tenant));
                }
            }

            return config;
        }
        public static Config.HybridStoreInstance ConvertToConfig(this HybridStoreInstance old)
        {
            // Null strings become string.Empty here, while the flags, Id, DbType and CacheTime
            // copy as they are.
            var set = new Config.HybridStoreInstance
            {
                AllowJobs = old.AllowJobs,
                DbConnectionString = old.DbConnectionString ?? string.Empty,
                DbEncryptedPassWord = old.DbEncryptedPassWord ?? string.Empty,
                DbScheme = old.DbScheme ?? string.Empty,
                DbType = old.DbType,
                DisableSingleInstance = old.DisableSingleInstance,
                Id = old.Id,
                Name = old.Name ?? string.Empty,
                ReadOnly = old.ReadOnly,
                TempDirectory = old.TempDirectory ?? string.Empty,
                CacheTime = old.CacheTime,
                Users = new Pam.Config.ConfigurationElementCollection<Config.HybridStoreUser>()
            };
            // Users is iterated without a null check, so it must not have been set to null.
            foreach(HybridStoreUser user in old.Users)
            {
                Config.HybridStoreUser newUser = new Config.HybridStoreUser() { Guid = user.Guid, Rights = user.Rights};
                set.Users.Add(newUser);
            }
            return set;
        }

        public static Config.HybridStoreEndpoint ConvertToConfig( this HybridStoreEndpoint old )
        {
            // Name and Address fall back to string.Empty; the flags and WcfTimeOut copy unchanged.
            return new Config.HybridStoreEndpoint
            {
                Name = old.Name ?? string.Empty,
                Address = old.Address ?? string.Empty,
                AllowConfig = old.AllowConfig,
                Secure = old.Secure,
                WcfTimeOut = old.WcfTimeOut
            };
        }

        public static bool ValueOrDefault(this HsLocation.OptionValue option, bool defaultValue)
        {
            // The enum's default value means unset and yields defaultValue; any other value gives
            // true only when it is On, so On with a false default gives true.
            if (option == default)
                return defaultValue;
            return option == HsLocation.OptionValue.On;
        }
    }
}
