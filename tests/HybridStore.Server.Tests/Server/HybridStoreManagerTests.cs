/*
 * Two checks: exporting settings into the old config file, and the service binding chosen from an
 * address. ExportOldConfig writes HybridStoreSv.exe.config into the given directory, and the test
 * only looks for the tenant id and the endpoint address in it. CreateBinding gives a
 * BasicHttpBinding for http and https and a NetTcpBinding for net.tcp. It raises
 * PlatformNotSupportedException for net.pipe off Windows and ArgumentException for any other
 * scheme.
 */
using System;
using System.Collections.Generic;
using System.IO;
using CoreWCF;
using HybridStore.API.Settings;
using Xunit;

namespace HybridStore.Server.Tests.Server
{
    public class HybridStoreManagerTests
    {
        [Fact]
        public void ExportOldConfigWritesTheTenantsAndEndpointsIntoTheOldConfigFile()
        {
            var dir = Directory.CreateTempSubdirectory("hsexport").FullName;
            try
            {
                var tenant = Guid.NewGuid();
                var settings = new HybridStoreSettings();
                // An empty user list, because the export only needs the tenant's id, name and
                // database details here.
                settings.Add(new HybridStoreInstance { Id = tenant, Name = "Archive", DbScheme = "hs", DbConnectionString = "Server=db", Users = new List<HybridStoreUser>() });
                settings.Add(new HybridStoreEndpoint { Name = "Tcp", Address = "net.tcp://localhost:822/HybridStore" });

                HybridStoreManager.ExportOldConfig(directory: dir, settings: settings);

                var config = File.ReadAllText(Path.Combine(dir, "HybridStoreSv.exe.config"));
                // The Guid may be written in either letter case, so the compare ignores case.
                Assert.Contains(tenant.ToString(), config, StringComparison.OrdinalIgnoreCase);
                Assert.Contains("net.tcp://localhost:822/HybridStore", config);
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void ServerBindingFollowsTheAddressScheme()
        {
            // The address is parsed by the API-side HybridStoreConnection, and the binding comes
            // from the server-side class of the same name.
            var http = (BasicHttpBinding)HybridStoreConnection.CreateBinding(API.HybridStoreConnection.ParseUrl("http://localhost:821/HybridStore"));
            Assert.Equal("http", http.Scheme);
            // Streamed transfer with MTOM encoding for plain http.
            Assert.Equal(TransferMode.Streamed, http.TransferMode);
            Assert.Equal(WSMessageEncoding.Mtom, http.MessageEncoding);

            var https = (BasicHttpBinding)HybridStoreConnection.CreateBinding(API.HybridStoreConnection.ParseUrl("https://localhost:823/HybridStore"));
            Assert.Equal("https", https.Scheme);

            // The "|secure" suffix on a net.tcp address turns on Transport security, and the
            // receive timeout is 60 minutes.
            var tcp = (NetTcpBinding)HybridStoreConnection.CreateBinding(API.HybridStoreConnection.ParseUrl("net.tcp://localhost:822/HybridStore|secure"));
            Assert.Equal(SecurityMode.Transport, tcp.Security.Mode);
            Assert.Equal(TimeSpan.FromMinutes(60), tcp.ReceiveTimeout);

            // net.pipe is only expected to fail off Windows; on Windows nothing is asserted for
            // it.
            if (!API.Utils.IsWindows)
                Assert.Throws<PlatformNotSupportedException>(() => HybridStoreConnection.CreateBinding(API.HybridStoreConnection.ParseUrl("net.pipe://localhost/HybridStore")));
            Assert.Throws<ArgumentException>(() => HybridStoreConnection.CreateBinding(API.HybridStoreConnection.ParseUrl("ftp://localhost/HybridStore")));
        }
    }
}
