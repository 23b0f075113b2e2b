namespace HybridStore.API
{
    using System;
    using System.Linq;
    using System.ServiceModel;
    using System.ServiceModel.Channels;
    
    /// <summary>
    /// Static factory for WCF client bindings and endpoint resolution; every binding it builds uses
    /// streamed transfer, a fixed XML namespace and a SendTimeout taken from timeOutMinutes.
    /// </summary>
    public class HybridStoreConnection
    {
        /// <summary>
        /// Named pipe for service hosted by WAS/IIS in the same machine
        /// </summary>
        public static NetNamedPipeBinding CreateNamedPipeBinding(bool secure = false, int timeOutMinutes = 60)
        {
            // Named pipes exist only on Windows, so this fails fast with a clear error before WCF
            // would throw a less specific one.
            if (!Utils.IsWindows)
            {
                throw new PlatformNotSupportedException($"Named pipes are not supported on this platform (Platform: {Environment.OSVersion.Platform})");
            }

            // When secure is true the pipe uses transport security; otherwise it runs with no
            // security at all.
            NetNamedPipeBinding nmpBinding = new NetNamedPipeBinding(secure ? NetNamedPipeSecurityMode.Transport : NetNamedPipeSecurityMode.None);
            // The namespace has to match the one the service uses, or the contract metadata will
            // not line up.
            nmpBinding.Namespace = "http://www.vendor.example/webservices/HybridStore";

            // Streamed transfer lets large files go through without buffering the whole message in
            // memory.
            nmpBinding.TransferMode = TransferMode.Streamed;
            nmpBinding.ReaderQuotas.MaxStringContentLength = int.MaxValue;

            nmpBinding.ReaderQuotas.MaxBytesPerRead = 26214400; // 25MB - has to be adjusted on the server side and on the client side
            //"nmpBinding.ReaderQuotas.MaxBytesPerRead" is not allowed to exceed the limit imposed by the NetNamedPipeBinding. The value of 
            // NetNamedPipeBinding.MaxBufferPoolSize is also used to enforce such a limit and to avoid the scenarios where receive buffers can potentially starve out send buffers.
            nmpBinding.ReaderQuotas.MaxArrayLength = int.MaxValue;
            // long.MaxValue lifts the size cap on received messages, so large archived files are
            // never rejected for size on the client.
            nmpBinding.MaxReceivedMessageSize = long.MaxValue;
            // This allows 1001 concurrent connections on the binding.
            nmpBinding.MaxConnections = 1000 + 1;

            // Only the send timeout comes from the parameter; for example the default of 60 gives
            // a one-hour limit on sending a large stream.
            nmpBinding.SendTimeout = TimeSpan.FromMinutes(timeOutMinutes);
            return nmpBinding;
        }

        /// <summary>
        /// Http service replacement (not recommended).
        /// </summary>
        public static BasicHttpBinding CreateBasicHttpBinding(int timeOutMinutes = 60)
        {
            // This is plain HTTP with no transport or message security.
            BasicHttpBinding httpBinding = new BasicHttpBinding(BasicHttpSecurityMode.None);
            // Characters the encoding can't represent are dropped instead of failing the message.
            httpBinding.TextEncoding = System.Text.Encoding.GetEncoding(httpBinding.TextEncoding.WebName, new System.Text.EncoderReplacementFallback(""), System.Text.DecoderFallback.ReplacementFallback);
            httpBinding.Namespace = "http://www.vendor.example/webservices/HybridStore";

            httpBinding.TransferMode = TransferMode.Streamed;
            // MTOM carries the streamed body as binary instead of base64 text.
            httpBinding.MessageEncoding = WSMessageEncoding.Mtom;
            httpBinding.ReaderQuotas.MaxStringContentLength = int.MaxValue;
            httpBinding.ReaderQuotas.MaxBytesPerRead = 26214400; // 25MB - has to be adjusted on the server side and on the client side
            httpBinding.ReaderQuotas.MaxArrayLength = int.MaxValue;
            httpBinding.MaxReceivedMessageSize = long.MaxValue;
            httpBinding.SendTimeout = TimeSpan.FromMinutes(timeOutMinutes);
            return httpBinding;
        }

        /// <summary>
        /// Https service replacement (not recommended).
        /// </summary>
        public static BasicHttpsBinding CreateBasicHttpsBinding(int timeOutMinutes = 60)
        {
            // Transport security only: the HTTPS variant has no mode without security.
            BasicHttpsBinding httpsBinding = new BasicHttpsBinding(BasicHttpsSecurityMode.Transport);
            // As with the HTTP binding, unrepresentable characters are dropped.
            httpsBinding.TextEncoding = System.Text.Encoding.GetEncoding(httpsBinding.TextEncoding.WebName, new System.Text.EncoderReplacementFallback(""), System.Text.DecoderFallback.ReplacementFallback);
            httpsBinding.Namespace = "http://www.vendor.example/webservices/HybridStore";

            httpsBinding.TransferMode = TransferMode.Streamed;
            httpsBinding.MessageEncoding = WSMessageEncoding.Mtom;
            httpsBinding.ReaderQuotas.MaxStringContentLength = int.MaxValue;
            httpsBinding.ReaderQuotas.MaxBytesPerRead = 26214400; // 25MB - has to be adjusted on the server side and on the client side
            httpsBinding.ReaderQuotas.MaxArrayLength = int.MaxValue;
            httpsBinding.MaxReceivedMessageSize = long.MaxValue;
            httpsBinding.SendTimeout = TimeSpan.FromMinutes(timeOutMinutes);

            // No client credential is sent over the transport.
            httpsBinding.Security.Transport.ClientCredentialType = HttpClientCredentialType.None;
            return httpsBinding;
        }

        /// <summary>
        /// Builds a TCP binding with the same quotas and streaming as the named pipe; secure
        /// selects transport security.
        /// </summary>
        public static NetTcpBinding CreateNetTcpBinding(bool secure = false, int timeOutMinutes = 60)
        {
            NetTcpBinding netTcpBinding = new NetTcpBinding(secure ? SecurityMode.Transport : SecurityMode.None);
            netTcpBinding.Namespace = "http://www.vendor.example/webservices/HybridStore";

            // The message credential type is set to None whatever mode the binding has.
            netTcpBinding.Security.Message.ClientCredentialType = MessageCredentialType.None;
            netTcpBinding.TransferMode = TransferMode.Streamed;
            netTcpBinding.ReaderQuotas.MaxStringContentLength = int.MaxValue;
            netTcpBinding.ReaderQuotas.MaxBytesPerRead = 26214400; // 25MB - has to be adjusted on the server side and on the client side
            netTcpBinding.ReaderQuotas.MaxArrayLength = int.MaxValue;
            netTcpBinding.MaxReceivedMessageSize = long.MaxValue;
            // The connection limit matches the named-pipe binding: 1001.
            netTcpBinding.MaxConnections = 1000 + 1;
            netTcpBinding.SendTimeout = TimeSpan.FromMinutes(timeOutMinutes);
            return netTcpBinding;
        }

        /// <summary>
        /// Decides whether the caller passed an address or a configured endpoint name. The match is
        /// a case-insensitive prefix check on the scheme only. A null argument throws.
        /// </summary>
        public static bool IsUrl(string urlOrName)
        {
            // grpc and grpcs count as addresses here, and ParseUrl later rewrites them to http or
            // https.
            if (urlOrName.StartsWith("https:", StringComparison.InvariantCultureIgnoreCase) ||
                urlOrName.StartsWith("http:", StringComparison.InvariantCultureIgnoreCase) ||
                urlOrName.StartsWith("net.tcp:", StringComparison.InvariantCultureIgnoreCase) ||
                urlOrName.StartsWith("net.pipe:", StringComparison.InvariantCultureIgnoreCase) ||
                urlOrName.StartsWith("grpc:", StringComparison.InvariantCultureIgnoreCase) ||
                urlOrName.StartsWith("grpcs:", StringComparison.InvariantCultureIgnoreCase))
                return true;
            else
                return false;
        }

        /// <summary>
        /// Creates the url to the admin service. The url to the HybridStore is expected
        /// to be defined already and entered in urlOrName. The returned value is either
        /// the name/suffix to the configured name (config) or the path/url to the service
        /// (when an url is entered).
        /// </summary>
        public static string CreateAdminUrlOrName(string urlOrName)
            => CreateAdminUrlOrName(urlOrName, false);


        /// <summary>
        /// Creates the url to the admin service. The url to the HybridStore is expected
        /// to be defined already and entered in urlOrName. The returned value is either
        /// the name/suffix to the configured name (config) or the path/url to the service
        /// (when an url is entered).
        /// </summary>
        public static string CreateAdminUrlOrName(string urlOrName, bool fixPortAndUrl)
        {
            if (IsUrl(urlOrName))
            {
                string[] urlParts = urlOrName.Split('|');
                // Only the address part (index 0) is parsed, and an address that does not parse is
                // left unchanged.
                if (fixPortAndUrl && Uri.TryCreate(urlParts[0], UriKind.Absolute, out Uri? uri))
                {
                    // A net.tcp address, or any address with a port below 8000, gets 8000 added to
                    // its port. For example, port 1234 becomes 9234, and net.tcp port 8010 becomes
                    // 16010.
                    if ((uri.Scheme.Equals("net.tcp", StringComparison.CurrentCultureIgnoreCase)) || uri.Port < 8000)
                    {
                        UriBuilder uriBuilder = new UriBuilder(uri);
                        uriBuilder.Port = 8000 + uri.Port;
                        // UriBuilder.ToString writes the address back in full, with the scheme and
                        // the new port.
                        urlParts[0] = uriBuilder.ToString();
                    }
                }

                // Apply
                urlParts[0] = urlParts[0] + "/Config";

                // If no option follows the address, "|secure" is appended, so the admin endpoint
                // defaults to secure.
                if (urlParts.Length == 1)
                    return urlParts[0] + "|secure";
                else
                    return string.Join("|", urlParts);
            }
            else
            {
                // Known suffix for configuration only clients
                return urlOrName + "_Config";
            }
        }

        /// <summary>
        /// Create a binding from a url.
        /// </summary>
        public static Binding CreateBinding(ConnectionSettings settings)
        {
            // Only the parsed scheme picks the binding; a null url reaches the default branch.
            switch (settings.url?.Scheme)
            {
                case "net.pipe":
                    // When secure is unset it counts as false; pipe and TCP bindings read it,
                    // while the HTTP bindings ignore it.
                    return HybridStoreConnection.CreateNamedPipeBinding(settings.secure ?? false);

                case "http":
                    return HybridStoreConnection.CreateBasicHttpBinding();

                case "https":
                    return HybridStoreConnection.CreateBasicHttpsBinding();
                
                case "net.tcp":
                    return HybridStoreConnection.CreateNetTcpBinding(settings.secure ?? false);

                default:
                    // Every other scheme, including the original grpcs text when it was not
                    // rewritten, ends up here.
                    throw new ArgumentException(string.Format("The url to HybridStore was not recognized ({0})!", settings.url));
            }
        }

        /// <summary>
        /// Splits "address|option|..." into a Uri and flags. "secure" in any position, in any case,
        /// turns on secure.
        /// </summary>
        public static ConnectionSettings ParseUrl(string textUrl)
        {
            ConnectionSettings connSettings = new ConnectionSettings();
            if (textUrl.StartsWith("grpc", StringComparison.InvariantCultureIgnoreCase))
                textUrl = "http" + textUrl.Substring(4); // Convert "grpc" to "http"

            string[] parts = textUrl.Split('|');

            // new Uri throws UriFormatException if the address part is not an absolute address.
            connSettings.url = new Uri(parts[0]);

            if (parts.Contains("secure", StringComparer.OrdinalIgnoreCase))
                connSettings.secure = true;

            return connSettings;
        }

        /// <summary>
        /// Builds a client either from an address, with a binding made here, or from a configured
        /// endpoint name handed to createByName.
        /// </summary>
        public static T CreateClient<T>(string urlOrName, Func<Binding, EndpointAddress, T> createWithUrl, Func<string, T> createByName)
        {
            if (IsUrl(urlOrName))
            {
                var connSettings = ParseUrl(urlOrName);
                var binding = CreateBinding(connSettings);
                // The endpoint uses the address without the "|" options.
                var endPointAddress = new EndpointAddress(connSettings.url);
                return createWithUrl(binding, endPointAddress);
            }
            else
            {
                return createByName(urlOrName);
            }
        }

        /// <summary>
        /// A URL parsed out of a connection string; secure stays null unless the "secure" option
        /// was given.
        /// </summary>
        public class ConnectionSettings
        {
            public Uri? url;
            public bool? secure;
        }
    }
}
