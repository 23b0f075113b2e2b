/*
 * Checks how HybridStoreConnection turns a service URL or an endpoint name into a WCF client:
 * which binding each URL scheme gets, how the admin URL is derived from the service URL, and which
 * URLs are refused. CreateClient takes two callbacks, one given the binding and endpoint address
 * built for a URL and one given a configured endpoint name. The tests make the first callback
 * return its inputs, so the chosen binding and address can be inspected directly.
 */
using System;
using System.ServiceModel;
using Xunit;

namespace HybridStore.API.Tests
{
    public class ConnectionTests
    {
        [Fact]
        public void ClientIsCreatedWithTheBindingOfTheUrlScheme()
        {
            // The "|secure" suffix is not part of the address, since the asserted Uri lacks it,
            // and it turns on transport security for the tcp binding.
            var tcp = HybridStoreConnection.CreateClient("net.tcp://host:822/HybridStore|secure", (b, a) => (b, a), name => default);
            var tcpBinding = Assert.IsType<NetTcpBinding>(tcp.b);
            Assert.Equal(SecurityMode.Transport, tcpBinding.Security.Mode);
            Assert.Equal(new Uri("net.tcp://host:822/HybridStore"), tcp.a.Uri);

            // A grpc URL is expected to give a streamed BasicHttpBinding, and https a
            // BasicHttpsBinding with transport security.
            var http = Assert.IsType<BasicHttpBinding>(HybridStoreConnection.CreateBinding(HybridStoreConnection.ParseUrl("grpc://host:821/HybridStore")));
            Assert.Equal(TransferMode.Streamed, http.TransferMode);
            // the encoder drops what it can't encode instead of throwing
            Assert.IsType<System.Text.EncoderReplacementFallback>(http.TextEncoding.EncoderFallback);

            var https = Assert.IsType<BasicHttpsBinding>(HybridStoreConnection.CreateBinding(HybridStoreConnection.ParseUrl("https://host/HybridStore")));
            Assert.Equal(BasicHttpsSecurityMode.Transport, https.Security.Mode);
            Assert.IsType<System.Text.EncoderReplacementFallback>(https.TextEncoding.EncoderFallback);

            // A name without a scheme goes to the name callback, so its result is what
            // CreateClient returns.
            Assert.Equal("configured", HybridStoreConnection.CreateClient("MyEndpoint", (b, a) => "url", name => "configured"));
        }

        [Fact]
        public void AdminUrlIsDerivedFromTheServiceUrl()
        {
            // The admin URL appends "/Config" and keeps any "|" suffix; the tcp port 822 becomes
            // 8822 while the http port 821 stays as it is, and an endpoint name gets "_Config"
            // instead.
            Assert.Equal("net.tcp://host:8822/HybridStore/Config|secure", HybridStoreConnection.CreateAdminUrlOrName("net.tcp://host:822/HybridStore", true));
            Assert.Equal("http://host:821/HybridStore/Config|x", HybridStoreConnection.CreateAdminUrlOrName("http://host:821/HybridStore|x"));
            Assert.Equal("MyEndpoint_Config", HybridStoreConnection.CreateAdminUrlOrName("MyEndpoint"));
        }

        [Fact]
        public void UnknownSchemesAndPipesOffWindowsAreRefused()
        {
            Assert.Throws<ArgumentException>(() => HybridStoreConnection.CreateBinding(HybridStoreConnection.ParseUrl("ftp://host/x")));
            // A relative URL throws UriFormatException even when it carries a suffix.
            Assert.Throws<UriFormatException>(() => HybridStoreConnection.ParseUrl("http:relative|secure"));
            // On Windows nothing is asserted for named pipes; elsewhere building their binding
            // must throw PlatformNotSupportedException.
            if (!Utils.IsWindows)
                Assert.Throws<PlatformNotSupportedException>(() => HybridStoreConnection.CreateBinding(HybridStoreConnection.ParseUrl("net.pipe://localhost/HybridStore")));
        }
    }
}
