/*
 * Checks that settings survive being written to and read from JSON files, converted to the older
 * config form and back, and upgraded from an old config file. xUnit makes a new instance for each
 * test, so each gets its own temporary directory, and Dispose deletes it with its contents. Sample
 * builds one secure tcp endpoint and one Oracle tenant with a password and one user, and the tests
 * compare what comes back against it.
 */
using System;
using System.IO;
using HybridStore.API.Config;
using HybridStore.API.Settings;
using Xunit;

namespace HybridStore.API.Tests
{
    public class SettingsTests : IDisposable
    {
        private readonly string dir = Directory.CreateTempSubdirectory("hs-settings").FullName;

        public void Dispose() => Directory.Delete(dir, true);

        private static HybridStoreSettings Sample()
        {
            var settings = new HybridStoreSettings { Certificate = "cert" };
            settings.Add(new Settings.HybridStoreEndpoint { Name = "tcp", Address = "net.tcp://localhost:822/HybridStore", Secure = true });
            var tenant = new Settings.HybridStoreInstance { Id = Guid.NewGuid(), Name = "t1", DbType = Pam.DB.DatabaseType.Oracle, DbPassWord = "secret" };
            tenant.Users.Add(new Settings.HybridStoreUser { Guid = Guid.NewGuid(), Rights = HybridStoreRights.Write | HybridStoreRights.ReadStorage });
            settings.Add(tenant);
            return settings;
        }

        [Fact]
        public void ModifyThenLoadKeepsSettingsAndTheRestOfTheFile()
        {
            var file = Path.Combine(dir, "appsettings.json");
            // The file starts with a comment, a trailing comma and a Serilog section, so the test
            // shows that such JSON is accepted and that sections outside the settings section are
            // kept.
            File.WriteAllText(file, "{ // comment\n \"Serilog\": { \"MinimumLevel\": \"Information\" }, }");
            var loader = new SettingsLoader<HybridStoreSettings>();
            var sample = Sample();

            // The callback returns true so the change is saved; CreateFromFile then reads the file
            // back without the loader.
            Assert.True(loader.ModifySettings(file, HybridStoreSettings.SectionPath, s => { s.MergeToSettings(sample); return true; }));

            var loaded = HybridStoreSettings.CreateFromFile(file);
            var tenant = Assert.Single(loaded.GetTenants());
            Assert.Equal(sample.HybridStoreTenants[0].Id, tenant.Id);
            Assert.Equal(Pam.DB.DatabaseType.Oracle, tenant.DbType);
            Assert.Equal("secret", tenant.DbPassWord);
            Assert.Equal(HybridStoreRights.Write | HybridStoreRights.ReadStorage, Assert.Single(tenant.Users).Rights);
            Assert.Equal("net.tcp://localhost:822/HybridStore", Assert.Single(loaded.GetConnections()).Address);
            // The database type is stored by its name, not as a number.
            Assert.Contains("\"Oracle\"", File.ReadAllText(file));
            Assert.Contains("\"Serilog\"", File.ReadAllText(file));
        }

        [Fact]
        public void ModifyKeepsAValueChangedToZeroFromItsInitializer()
        {
            var file = Path.Combine(dir, "appsettings.json");
            var loader = new SettingsLoader<HybridStoreSettings>();

            // The loaded value must be 0, so zero has to be written to the file rather than
            // dropped as a default value.
            Assert.True(loader.ModifySettings(file, HybridStoreSettings.SectionPath, s => { s.MaxPendingCalls = 0; return true; }));

            Assert.Equal(0, HybridStoreSettings.CreateFromFile(file).MaxPendingCalls);
        }

        [Fact]
        public void LoadAndModifyErrorPaths()
        {
            var loader = new SettingsLoader<HybridStoreSettings>();
            var file = Path.Combine(dir, "missing.json");
            // A file that does not exist gives null instead of throwing.
            Assert.Null(loader.LoadSettings(file, HybridStoreSettings.SectionPath));

            // a refused change leaves no file behind
            Assert.False(loader.ModifySettings(file, HybridStoreSettings.SectionPath, s => false));
            Assert.False(File.Exists(file));

            // the root object has no parent and cannot be replaced
            Assert.Throws<ArgumentException>(() => loader.ModifySettings(file, new string[0], s => true));
        }

        [Fact]
        public void SettingsConvertToOldConfigAndBack()
        {
            var sample = Sample();
            // Endpoints are compared with EqualValues because the round trip yields new objects,
            // and the tenant's encrypted password is compared as it is held on both sides.
            var back = sample.ConvertToConfig().ConvertToSettings();

            Assert.Equal("cert", back.Certificate);
            var tenant = Assert.Single(back.GetTenants());
            Assert.Equal(sample.HybridStoreTenants[0].Id, tenant.Id);
            Assert.Equal(sample.HybridStoreTenants[0].DbEncryptedPassWord, tenant.DbEncryptedPassWord);
            Assert.Equal(sample.HybridStoreTenants[0].Users[0].Guid, Assert.Single(tenant.Users).Guid);
            Assert.True(sample.Connections[0].EqualValues(Assert.Single(back.GetConnections())));
        }

        [Fact]
        public void OldConfigFileWithAnOutdatedSectionTypeIsUpgradedAndLoaded()
        {
            var file = Path.Combine(dir, "HybridStoreSv.exe.config");
            var loader = new Pam.Config.PamConfigLoader<HybridStoreConfig>();
            // A current config file is written first, then its section type name is replaced by an
            // unknown one so the file looks outdated.
            loader.Load(file, true).MergeToConfig(Sample());
            loader.Save();
            File.WriteAllText(file, File.ReadAllText(file).Replace("HybridStore.API.Config.HybridStoreConfig, HybridStore.API", "Old.HybridStoreConfig, Old"));

            // LoadAndUpgrade must still read the tenant and write the current section type name
            // back into the file.
            var config = ConfigFileCheck.LoadAndUpgrade(null, file, false);

            Assert.Equal("t1", Assert.Single(config.HybridStoreTenants).Name);
            Assert.Contains("HybridStore.API.Config.HybridStoreConfig, HybridStore.API", File.ReadAllText(file));
        }
    }
}
