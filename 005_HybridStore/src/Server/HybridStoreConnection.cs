/*
 * Builds CoreWCF bindings for named pipes, HTTP, HTTPS and TCP, and CreateBinding picks one from a
 * URL scheme. All four share the same tuning: streamed transfer, the same XML namespace, raised
 * reader quotas with 25 MB per read, and send and receive timeouts given in minutes. IsUrl,
 * CreateAdminUrlOrName and ParseUrl pass straight through to API.HybridStoreConnection, so server
 * and client read URLs the same way.
 */
using CoreWCF;
using CoreWCF.Channels;
using HybridStore.API.Config;
using System;

namespace HybridStore.Server
{
    public class HybridStoreConnection
    {

        /// <summary>
        /// Throws PlatformNotSupportedException on any non-Windows system before building anything.
        /// secure=true selects transport security; otherwise none is used. With the default of 60,
        /// both timeouts are one hour.
        /// </summary>
        public static NetNamedPipeBinding CreateNamedPipeBinding(bool secure = false, int timeOutMinutes = 60)
        {
            if (!API.Utils.IsWindows)
            {
                throw new PlatformNotSupportedException($"Named pipes are not supported on this platform (Platform: {Environment.OSVersion.Platform})");
            }

            NetNamedPipeBinding binder = new NetNamedPipeBinding(secure ? NetNamedPipeSecurityMode.Transport : NetNamedPipeSecurityMode.None);

            binder.Namespace = "http://www.lormezo.com/webservices/HybridStore";
            // Streamed transfer hands message bodies over as streams instead of buffering them
            // whole. With MaxReceivedMessageSize at long.MaxValue, the binding places practically
            // no cap on message size.
            binder.TransferMode = TransferMode.Streamed;
            binder.ReaderQuotas.MaxStringContentLength = int.MaxValue;
            // 25 * 1024 * 1024 = 26,214,400 bytes per read.
            binder.ReaderQuotas.MaxBytesPerRead = 25 * 1024 * 1024; // 25 MB
            binder.ReaderQuotas.MaxArrayLength = int.MaxValue;
            binder.MaxReceivedMessageSize = long.MaxValue;

            // Caps pooled or pending connections at 1001 for this binding.
            binder.MaxConnections = 1001;
            binder.SendTimeout = TimeSpan.FromMinutes(timeOutMinutes);
            binder.ReceiveTimeout = TimeSpan.FromMinutes(timeOutMinutes);

            return binder;
        }

        // funktioniert nicht im WebBrowser -> 
        // transferMode="Streamed" nicht kompatibel mit wsHttpBinding oder ws2007HttpBinding
        public static BasicHttpBinding CreateBasicHttpBinding(int timeOutMinutes = 60)
        {
            BasicHttpBinding binder = new BasicHttpBinding(BasicHttpSecurityMode.None);

            // An empty replacement string means characters the text encoding cannot represent are
            // dropped instead of causing an encoding exception.
            binder.TextEncoding.EncoderFallback = new System.Text.EncoderReplacementFallback("");
            binder.Namespace = "http://www.lormezo.com/webservices/HybridStore";
            binder.TransferMode = TransferMode.Streamed;
            // MTOM sends binary content as raw MIME parts instead of base64 text, which keeps
            // large binary payloads compact.
            binder.MessageEncoding = WSMessageEncoding.Mtom;
            binder.ReaderQuotas.MaxStringContentLength = int.MaxValue;
            binder.ReaderQuotas.MaxBytesPerRead = 25 * 1024 * 1024; // 25 MB
            binder.ReaderQuotas.MaxArrayLength = int.MaxValue;
            binder.MaxReceivedMessageSize = long.MaxValue;
            binder.SendTimeout = TimeSpan.FromMinutes(timeOutMinutes);
            binder.ReceiveTimeout = TimeSpan.FromMinutes(timeOutMinutes);

            return binder;
        }

        // funktioniert nicht im WebBrowser -> 
        // transferMode="Streamed" nicht kompatibel mit wsHttpBinding oder ws2007HttpBinding
        public static BasicHttpBinding CreateBasicHttpsBinding(int timeOutMinutes = 60)
        {
            // Same settings as the plain HTTP binding, but with transport security (TLS).
            // ClientCredentialType None below means clients are not asked to authenticate at the
            // HTTP level.
            BasicHttpBinding binder = new BasicHttpBinding(BasicHttpSecurityMode.Transport);

            binder.TextEncoding.EncoderFallback = new System.Text.EncoderReplacementFallback("");
            binder.Namespace = "http://www.lormezo.com/webservices/HybridStore";
            binder.TransferMode = TransferMode.Streamed;
            binder.MessageEncoding = WSMessageEncoding.Mtom;
            binder.ReaderQuotas.MaxStringContentLength = int.MaxValue;
            binder.ReaderQuotas.MaxBytesPerRead = 25 * 1024 * 1024; // 25 MB
            binder.ReaderQuotas.MaxArrayLength = int.MaxValue;
            binder.MaxReceivedMessageSize = long.MaxValue;
            binder.SendTimeout = TimeSpan.FromMinutes(timeOutMinutes);
            binder.ReceiveTimeout = TimeSpan.FromMinutes(timeOutMinutes);
            binder.Security.Transport.ClientCredentialType = HttpClientCredentialType.None;

            return binder;
        }

        public static NetTcpBinding CreateNetTcpBinding(bool secure = false, int timeOutMinutes = 60)
        {
            NetTcpBinding binder = new NetTcpBinding(secure ? SecurityMode.Transport : SecurityMode.None);

            // StrongWildcard ignores the host name when matching incoming addresses to endpoints,
            // so any host name or IP that reaches the port is accepted.
            binder.HostNameComparisonMode = HostNameComparisonMode.StrongWildcard;
            binder.Namespace = "http://www.lormezo.com/webservices/HybridStore";
            binder.TransferMode = TransferMode.Streamed;
            binder.ReaderQuotas.MaxStringContentLength = int.MaxValue;
            binder.ReaderQuotas.MaxBytesPerRead = 25 * 1024 * 1024; // 25 MB
            binder.ReaderQuotas.MaxArrayLength = int.MaxValue;
            binder.MaxReceivedMessageSize = long.MaxValue;
            binder.MaxConnections = 1001;
            binder.SendTimeout = TimeSpan.FromMinutes(timeOutMinutes);
            binder.ReceiveTimeout = TimeSpan.FromMinutes(timeOutMinutes);
            // The message credential type matters only for message-level security, which neither
            // mode chosen above uses.
            binder.Security.Message.ClientCredentialType = MessageCredentialType.None;

            return binder;
        }

        public static bool IsUrl(string urlOrName)
        {
            return API.HybridStoreConnection.IsUrl(urlOrName);
        }

        public static string CreateAdminUrlOrName(string urlOrName)
        {
            return API.HybridStoreConnection.CreateAdminUrlOrName(urlOrName);
        }

        /// <summary>
        /// Picks the binding from the URL scheme: "net.pipe" and "net.tcp" honor settings.secure
        /// (null counts as false), while "http" and "https" decide security by scheme alone. All of
        /// them use the default 60-minute timeouts. A null url gives a null scheme and ends up in
        /// the default branch, so it throws ArgumentException just like an unknown scheme such as
        /// "ftp".
        /// </summary>
        public static CoreWCF.Channels.Binding CreateBinding(API.HybridStoreConnection.ConnectionSettings settings)
        {
            CoreWCF.Channels.Binding binding = null;

            switch (settings.url?.Scheme)
            {
                case "net.pipe":
                    binding = CreateNamedPipeBinding(settings.secure ?? false);
                    break;
                case "http":
                    binding = CreateBasicHttpBinding();
                    break;
                case "https":
                    binding = CreateBasicHttpsBinding();
                    break;
                case "net.tcp":
                    binding = CreateNetTcpBinding(settings.secure ?? false);
                    break;
                default:
                    throw new ArgumentException($"The url to HybridStore was not recognized ({settings.url})!");
            }

            return binding;
        }

        public static API.HybridStoreConnection.ConnectionSettings ParseUrl(string textUrl)
        {
            return API.HybridStoreConnection.ParseUrl(textUrl);
        }
    }
}
