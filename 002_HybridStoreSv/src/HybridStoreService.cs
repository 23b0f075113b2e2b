using System;
using System.IO;
using HybridStore.API.Config;
using HybridStore.API.Settings;
using HybridStore.Server;
using HybridStore.Server.DB;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace HybridStoreSv
{
    /// <summary>
    /// The service's configuration: the settings of an older version, kept in the XML file
    /// HybridStoreSv.exe.config, are taken over into appsettings.json.
    /// </summary>
    public static class HybridStoreService
    {
        public const string OldConfigFile = "HybridStoreSv.exe.config";

        /// <summary>
        /// The old configuration from the given file (null: the one beside the program), or null
        /// when there is none.
        /// </summary>
        private static HybridStoreConfig? LoadOldConfig(string? configFile)
        {
            configFile ??= Path.Combine(AppContext.BaseDirectory, OldConfigFile);
            return File.Exists(configFile) ? ConfigFileCheck.LoadAndUpgrade(null, configFile, false) : null;
        }

        public static HybridStoreSettings? GetSettingFromOldConfig(string? configFile)
        {
            return LoadOldConfig(configFile)?.ConvertToSettings();
        }

        /// <summary>
        /// Adds what the settings lack from the old configuration (with forceMigration the old
        /// configuration replaces connections and tenants), then checks the database of each
        /// tenant.
        /// </summary>
        public static void CheckConfig(IHost host, string? configFile, bool forceMigration)
        {
            using var scope = host.Services.CreateScope();
            var writable = scope.ServiceProvider.GetRequiredService<IWritableOptions<HybridStoreSettings>>();
            var settings = writable.Value;
            var old = LoadOldConfig(configFile);
            if (old == null)
            {
                Console.WriteLine("No old configuration found.");
            }
            else
            {
                writable.Update(s =>
                {
                    settings = s;
                    if (forceMigration)
                    {
                        s.MergeToSettings(old);
                        Console.WriteLine("Settings replaced by the old configuration.");
                        return true;
                    }
                    var merged = s.MergeToSettings(old.ConvertToSettings());
                    Console.WriteLine(merged ? "Settings completed from the old configuration." : "Settings hold the old configuration.");
                    return merged;
                });
            }

            foreach (var tenant in settings.GetTenants())
            {
                Console.Write("Tenant {0} - {1}: ", tenant.Id, tenant.Name);
                if (tenant.Id == HybridStoreFake.Tenant)
                {
                    Console.WriteLine("for testing only");
                    continue;
                }
                try
                {
                    var db = new HsDatabase(tenant.DbScheme ?? "hs", tenant.DbType, tenant.MakeConnectionString());
                    var ok = db.CheckVersion(out var version);
                    Console.WriteLine(ok ? $"OK (DB: {version.VersionText})"
                        : $"Wrong DB Version: {(version.IsOlderVersion() ? "Upgrade Required" : "DB Version is newer")} (DB: {version.VersionText})");
                }
                catch (Exception ex)
                {
                    Console.WriteLine("ERROR " + ex.Message);
                }
            }
        }
    }
}
