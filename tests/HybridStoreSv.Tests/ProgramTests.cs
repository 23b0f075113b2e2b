/*
 * Runs the built HybridStoreSv host as a separate dotnet process and checks its exit code and
 * combined output for help, the CONFIG commands, /generateProto, /checkConfig, /install and a
 * plain service start. The constructor copies the whole host directory, found through the HostDir
 * assembly metadata, into a fresh temp folder, so each test's appsettings.json and generated files
 * stay in its own copy until Dispose deletes it. WriteSettings seeds the settings file through
 * SettingsLoader before a run, and ReadSettings loads it again afterwards to see what the command
 * wrote. Tenants use a connection string on loopback port 1 with a two-second connect timeout, and
 * the tests expect every database step to fail and check how far a command gets first.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using HybridStore.API.Config;
using HybridStore.API.Settings;
using Xunit;
using HybridStoreEndpoint = HybridStore.API.Settings.HybridStoreEndpoint;
using HybridStoreInstance = HybridStore.API.Settings.HybridStoreInstance;
using HybridStoreUser = HybridStore.API.Settings.HybridStoreUser;

namespace HybridStoreSv.Tests
{
    /// <summary>
    /// Runs the built host program, one copy per test (its settings are written beside it).
    /// </summary>
    public sealed class ProgramTests : IDisposable
    {
        /// <summary>
        /// A fixed tenant id, so assertions can look for it in the printed output.
        /// </summary>
        private static readonly Guid TenantId = new Guid("5a1e0000-0000-0000-0000-0000000000a1");
        private readonly string dir = Path.Combine(Path.GetTempPath(), "hs-sv-" + Guid.NewGuid().ToString("N"));
        private string SettingsFile => Path.Combine(dir, "appsettings.json");

        public ProgramTests()
        {
            // Single fails the test unless the assembly carries exactly one HostDir metadata
            // entry.
            var hostDir = typeof(ProgramTests).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().Single(a => a.Key == "HostDir").Value;
            foreach (var file in Directory.GetFiles(hostDir, "*", SearchOption.AllDirectories))
            {
                // Keeps each file's path relative to the host directory, so subfolders survive the
                // copy.
                var target = Path.Combine(dir, Path.GetRelativePath(hostDir, file));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
        }

        public void Dispose() => Directory.Delete(dir, true);

        private (int exitCode, string output) Run(params string[] args)
        {
            // The working directory is the copy, so files the host writes relative to it, such as
            // the .sql scripts, land where the tests look for them.
            var start = new ProcessStartInfo("dotnet") { WorkingDirectory = dir, RedirectStandardOutput = true, RedirectStandardError = true };
            start.ArgumentList.Add(Path.Combine(dir, "HybridStoreSv.dll"));
            // ArgumentList passes each argument unchanged, so values with spaces or semicolons,
            // such as a connection string, stay one argument.
            args.ToList().ForEach(start.ArgumentList.Add);
            using var process = Process.Start(start);
            // Both streams are read asynchronously before waiting, so a full pipe on one of them
            // cannot stall the child while the test waits.
            var output = process.StandardOutput.ReadToEndAsync();
            var error = process.StandardError.ReadToEndAsync();
            // Sixty seconds per run; Kill(true) also ends child processes before the timeout is
            // reported with the arguments.
            if (!process.WaitForExit(60000))
            {
                process.Kill(true);
                throw new TimeoutException("HybridStoreSv " + string.Join(" ", args));
            }
            // Standard output followed by standard error, so assertions do not depend on which
            // stream a message went to.
            return (process.ExitCode, output.Result + error.Result);
        }

        private void WriteSettings(params HybridStoreInstance[] tenants)
        {
            new SettingsLoader<HybridStoreSettings>().ModifySettings(SettingsFile, HybridStoreSettings.SectionPath, s =>
            {
                // Replaces the connections with a single "Web" endpoint whose WcfTimeOut of 5 is
                // printed as "5 min", and the tenant list with the given tenants, or an empty list
                // when none are given.
                s.Connections = new List<HybridStoreEndpoint> { new HybridStoreEndpoint { Name = "Web", Address = "http://localhost:9821/HybridStore", WcfTimeOut = 5 } };
                s.HybridStoreTenants = tenants.ToList();
                return true;
            });
        }

        /// <summary>
        /// Each tenant has one user, Guid.Empty with all rights, which the tenant listing prints as
        /// "&lt;empty guid&gt;: All".
        /// </summary>
        private static HybridStoreInstance Tenant(Guid id, string name) => new HybridStoreInstance
        {
            Id = id,
            Name = name,
            DbType = Pam.DB.DatabaseType.SQLSERVER,
            DbScheme = "dbo",
            DbConnectionString = "Data Source=127.0.0.1,1;Initial Catalog=hs;User Id=sa;Password={0};Connect Timeout=2",
            DbPassWord = "secret",
            Users = new List<HybridStoreUser> { new HybridStoreUser { Guid = Guid.Empty, Rights = HybridStoreRights.All } }
        };

        private HybridStoreSettings ReadSettings() => HybridStoreSettings.CreateFromFile(SettingsFile);

        [Fact]
        public void HelpListsTheCommands()
        {
            // General help exits with 0, while "CONFIG /?" prints the CONFIG switches but exits
            // with 1.
            var (exitCode, output) = Run("?");
            Assert.Equal(0, exitCode);
            Assert.Contains("/generateProto", output);
            Assert.Contains("/install", output);

            (exitCode, output) = Run("CONFIG", "/?");
            Assert.Equal(1, exitCode);
            Assert.Contains("/CreateTenant", output);
            Assert.Contains("/ResetConnectionSettings", output);
        }

        [Fact]
        public void ListConnectionsAndTenantsShowTheSettings()
        {
            WriteSettings(Tenant(TenantId, "t1"));

            var (exitCode, output) = Run("CONFIG", "/ListConnections");
            Assert.Equal(0, exitCode);
            Assert.Contains("Web", output);
            Assert.Contains("http://localhost:9821/HybridStore", output);
            Assert.Contains("5 min", output);

            (exitCode, output) = Run("CONFIG", "/ListT");
            Assert.Equal(0, exitCode);
            Assert.Contains($"{TenantId} - t1", output);
            Assert.Contains($"{Guid.Empty}: All", output);
        }

        [Fact]
        public void AddConnectionWritesTheSettings()
        {
            WriteSettings();

            // switches ignore case, "/x=value" counts as "/x value", and a switch without its
            // optional value leaves the next switch alone
            var (exitCode, output) = Run("CONFIG", "/addconnection", "Tcp", "/Address=net.tcp://localhost:9822/HybridStore", "/Secure", "/AllowConfig", "true");

            // WcfTimeOut was not given and comes out as 60; two connections means "Web" was kept
            // and "Tcp" added.
            Assert.Equal(0, exitCode);
            Assert.Contains("Connection settings modified!", output);
            var added = ReadSettings().GetConnections().Single(c => c.Name == "Tcp");
            Assert.Equal("net.tcp://localhost:9822/HybridStore", added.Address);
            Assert.False(added.Secure);
            Assert.True(added.AllowConfig);
            Assert.Equal(60, added.WcfTimeOut);
            Assert.Equal(2, ReadSettings().GetConnections().Count);
        }

        [Fact]
        public void AddConnectionWithAnExistingNameUpdatesThatConnection()
        {
            WriteSettings();

            // The name matches the seeded "Web" entry, so its address is replaced and no second
            // entry appears.
            var (exitCode, output) = Run("CONFIG", "/AddConnection", "Web", "/Address", "http://localhost:9831/HybridStore");

            Assert.Equal(0, exitCode);
            Assert.Contains("Connection settings modified!", output);
            Assert.Equal("http://localhost:9831/HybridStore", Assert.Single(ReadSettings().GetConnections()).Address);
        }

        [Fact]
        public void ChangesGoIntoTheMostSpecificSettingsThatHoldTheSection()
        {
            WriteSettings();
            // A machine-specific settings file beside appsettings.json; while it is "{}" and lacks
            // the section, the first change still goes into appsettings.json.
            var machineFile = Path.Combine(dir, $"appsettings.{Environment.MachineName}.json");
            File.WriteAllText(machineFile, "{}");

            Assert.Equal(0, Run("CONFIG", "/AddConnection", "Tcp", "/Address", "net.tcp://localhost:9822/HybridStore").exitCode);
            Assert.Equal(2, ReadSettings().GetConnections().Count);

            // Now the machine file holds the section, so "Pipe" goes there and appsettings.json
            // keeps its two connections.
            File.WriteAllText(machineFile, @"{ ""HybridStore"": { ""Connections"": [] } }");
            Assert.Equal(0, Run("CONFIG", "/AddConnection", "Pipe", "/Address", "net.pipe://localhost/HybridStore").exitCode);
            Assert.Equal(2, ReadSettings().GetConnections().Count);
            Assert.Contains("Pipe", HybridStoreSettings.CreateFromFile(machineFile).GetConnections().Select(c => c.Name));
        }

        [Fact]
        public void ResetConnectionSettingsAppendsOrReplacesTheDefaults()
        {
            WriteSettings();

            // With /Append the four defaults follow the existing "Web" entry in this order; the
            // second run without it replaces all entries with four defaults whose addresses end in
            // the /name value.
            var (exitCode, output) = Run("CONFIG", "/ResetConnectionSettings", "/Append");
            Assert.Equal(0, exitCode);
            Assert.Contains("Connection settings modified!", output);
            var names = ReadSettings().GetConnections().Select(c => c.Name).ToList();
            Assert.Equal(new[] { "Web", "DefaultHttp", "DefaultTcp", "DefaultTcpConfig", "DefaultNetPipe" }, names);

            (exitCode, output) = Run("CONFIG", "/ResetConnectionSettings", "/name", "Second");
            Assert.Equal(0, exitCode);
            Assert.Contains("Connection settings resetted to default!", output);
            var connections = ReadSettings().GetConnections();
            Assert.Equal(4, connections.Count);
            Assert.All(connections, c => Assert.EndsWith("/HybridStore/Second", c.Address));
        }

        [Fact]
        public void ScriptsWritesTheScriptFilesOfBothDatabases()
        {
            // No settings are needed; both database types get four scripts each, and the /DbScheme
            // value prefixes the table names.
            var (exitCode, output) = Run("CONFIG", "/Scripts", "/DbScheme", "archive");

            Assert.Equal(0, exitCode);
            Assert.Contains("lines written", output);
            var files = Directory.GetFiles(dir, "*.sql").Select(Path.GetFileName).ToList();
            Assert.Equal(8, files.Count);
            Assert.Equal(4, files.Count(f => f.StartsWith("Oracle_")));
            Assert.Contains("CREATE TABLE archive.HS_VERSION", File.ReadAllText(Path.Combine(dir, "SQLSERVER_Tab_Create.sql")));
        }

        [Fact]
        public void GenerateProtoPrintsTheSchema()
        {
            var (exitCode, output) = Run("/generateProto");

            Assert.Equal(0, exitCode);
            Assert.Contains("package HybridStore.API.gRPC;", output);
            Assert.Contains("service HybridStore {", output);
            Assert.Contains("rpc WriteFile (stream HsWriteRequest) returns (HsWriteResponse);", output);
            Assert.Contains("rpc ReadFile (HsReadRequest) returns (stream HsReadResponse);", output);
            Assert.Contains("message HsFileMetadata {", output);
        }

        [Fact]
        public void CheckConfigTakesTheOldConfigurationAndReportsEachTenant()
        {
            WriteSettings(Tenant(TenantId, "t1"));
            var oldId = Guid.NewGuid();
            // An old-style HybridStoreSv.exe.config in the copy holds a second tenant;
            // /checkConfig must add it after the tenant already in appsettings.json, and reports
            // ERROR for both since no database answers.
            var old = new HybridStoreSettings { HybridStoreTenants = new List<HybridStoreInstance> { Tenant(oldId, "old") }, Connections = new List<HybridStoreEndpoint>() };
            var loader = new Pam.Config.PamConfigLoader<HybridStoreConfig>();
            loader.Load(Path.Combine(dir, "HybridStoreSv.exe.config"), true).MergeToConfig(old);
            loader.Save();

            var (exitCode, output) = Run("/checkConfig");

            Assert.Equal(0, exitCode);
            Assert.Contains("Settings completed from the old configuration.", output);
            Assert.Contains($"Tenant {TenantId} - t1: ERROR", output);
            Assert.Contains($"Tenant {oldId} - old: ERROR", output);
            Assert.Equal(new[] { TenantId, oldId }, ReadSettings().GetTenants().Select(t => t.Id));
        }

        [Fact]
        public void TheCommandWordMayFollowAnOption()
        {
            WriteSettings(Tenant(TenantId, "t1"));

            // /verbose comes before the command word, both for CONFIG and for /checkConfig.
            var (exitCode, output) = Run("/verbose", "CONFIG", "/Scripts", "/DbType", "SQLSERVER");
            Assert.Equal(0, exitCode);
            Assert.Contains("lines written", output);

            (exitCode, output) = Run("/verbose", "/checkConfig");
            Assert.Equal(0, exitCode);
            Assert.Contains($"Tenant {TenantId} - t1: ERROR", output);
        }

        [Fact]
        public void InstallIsNotSupportedOffWindows()
        {
            // Where installation is not supported, the command only prints a message and still
            // exits with 0.
            var (exitCode, output) = Run("/install");

            Assert.Equal(0, exitCode);
            Assert.Contains("Service installation is not supported!", output);
        }

        [Fact]
        public void ServiceStopsAtTheLicenceCheck()
        {
            WriteSettings(Tenant(TenantId, "t1"));

            // No arguments starts the service, which ends with exit code 1 at the licence check.
            var (exitCode, output) = Run();

            Assert.Equal(1, exitCode);
            Assert.Contains("Host terminated unexpectedly", output);
            Assert.Contains("the licence provider always refuses", output);
        }

        [Fact]
        public void CreateTenantChecksItsArgumentsThenReachesTheDatabase()
        {
            WriteSettings();
            // Full arguments for a new tenant; the lower-case "sqlserver" is accepted as DbType.
            var create = new[] { "CONFIG", "/CreateTenant", "/Name", "t2", "/DbType", "sqlserver", "/DbScheme", "dbo", "/DbConnectionString", "Data Source=127.0.0.1,1;User Id=sa;Password=pw;Connect Timeout=2" };

            // Without /DbType the command stops at argument checking, and an extra /bogus is
            // reported as unknown.
            var (exitCode, output) = Run("CONFIG", "/CreateTenant", "/Name", "t2");
            Assert.Equal(1, exitCode);
            Assert.Contains("The argument /DbType <value> is required!", output);

            (exitCode, output) = Run(create.Append("/bogus").ToArray());
            Assert.Equal(1, exitCode);
            Assert.Contains("Unknown Parameter(s): /bogus", output);

            (exitCode, output) = Run(create);
            Assert.Equal(1, exitCode);
            Assert.Contains("SQL Server", output);
            Assert.DoesNotContain("Tenant created", output);
            Assert.Empty(ReadSettings().GetTenants());
        }

        [Fact]
        public void TenantCommandsFindTheTenantThenReachTheDatabase()
        {
            WriteSettings(Tenant(TenantId, "t1"));

            var (exitCode, output) = Run("CONFIG", "/Tenant");
            Assert.Equal(1, exitCode);
            Assert.Contains("No tenant given", output);

            (exitCode, output) = Run("CONFIG", "/Tenant", "nobody", "/ListUsers");
            Assert.Equal(1, exitCode);
            Assert.Contains("No tenant with the name or id nobody found!", output);

            (exitCode, output) = Run("CONFIG", "/Tenant", TenantId.ToString("N"), "/ListUsers");
            Assert.Equal(1, exitCode);
            Assert.Contains($"Configure tenant: {TenantId} - t1", output);
            Assert.Contains("SQL Server", output);
            Assert.DoesNotContain("List all users:", output);
        }
    }
}
