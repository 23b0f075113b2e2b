// Stand-in for CoreWCF (not served here): the server bindings HybridStoreConnection builds, with
// the settings it makes. They describe an endpoint; this stand-in opens no channel with them.
using System;
using System.Text;
using System.Xml;

namespace CoreWCF.Channels
{
    public abstract class Binding
    {
        public string Namespace { get; set; } = "http://tempuri.org/";
        public TimeSpan SendTimeout { get; set; } = TimeSpan.FromMinutes(1);
        public TimeSpan ReceiveTimeout { get; set; } = TimeSpan.FromMinutes(10);
        public TransferMode TransferMode { get; set; }
        public XmlDictionaryReaderQuotas ReaderQuotas { get; } = new XmlDictionaryReaderQuotas();
        public long MaxReceivedMessageSize { get; set; } = 65536;

        /// <summary>
        /// The URI scheme of the addresses this binding serves.
        /// </summary>
        public abstract string Scheme { get; }
    }
}

namespace CoreWCF
{
    /// <summary>
    /// CoreWCF's TransferMode also has StreamedRequest and StreamedResponse; this stub has only
    /// Buffered and Streamed.
    /// </summary>
    public enum TransferMode
    {
        Buffered,
        Streamed
    }

    /// <summary>
    /// CoreWCF's SecurityMode also has Message and TransportWithMessageCredential, and
    /// HttpClientCredentialType has further kinds such as Basic, Ntlm and Certificate; here each
    /// enum keeps only the two values shown.
    /// </summary>
    public enum SecurityMode
    {
        None,
        Transport
    }

    public enum BasicHttpSecurityMode
    {
        None,
        Transport
    }

    public enum NetNamedPipeSecurityMode
    {
        None,
        Transport
    }

    public enum WSMessageEncoding
    {
        Text,
        Mtom
    }

    public enum HttpClientCredentialType
    {
        None,
        Windows
    }

    public enum MessageCredentialType
    {
        None,
        Windows
    }

    public enum HostNameComparisonMode
    {
        StrongWildcard,
        Exact
    }

    public class HttpTransportSecurity
    {
        public HttpClientCredentialType ClientCredentialType { get; set; }
    }

    public class BasicHttpSecurity
    {
        public BasicHttpSecurityMode Mode { get; set; }
        public HttpTransportSecurity Transport { get; } = new HttpTransportSecurity();
    }

    public class BasicHttpBinding : Channels.Binding
    {
        public BasicHttpBinding(BasicHttpSecurityMode securityMode)
        {
            Security.Mode = securityMode;
        }

        public BasicHttpSecurity Security { get; } = new BasicHttpSecurity();
        // A writable copy, so that callers may set its fallbacks.
        public Encoding TextEncoding { get; set; } = (Encoding)new UTF8Encoding(false).Clone();
        public WSMessageEncoding MessageEncoding { get; set; }

        public override string Scheme => Security.Mode == BasicHttpSecurityMode.Transport ? "https" : "http";
    }

    public class MessageSecurityOverTcp
    {
        public MessageCredentialType ClientCredentialType { get; set; } = MessageCredentialType.Windows;
    }

    public class NetTcpSecurity
    {
        public SecurityMode Mode { get; set; }
        public MessageSecurityOverTcp Message { get; } = new MessageSecurityOverTcp();
    }

    public class NetTcpBinding : Channels.Binding
    {
        public NetTcpBinding(SecurityMode securityMode)
        {
            Security.Mode = securityMode;
        }

        public NetTcpSecurity Security { get; } = new NetTcpSecurity();
        public HostNameComparisonMode HostNameComparisonMode { get; set; }
        public int MaxConnections { get; set; } = 10;

        public override string Scheme => "net.tcp";
    }

    public class NetNamedPipeBinding : Channels.Binding
    {
        public NetNamedPipeBinding(NetNamedPipeSecurityMode securityMode)
        {
            SecurityMode = securityMode;
        }

        public NetNamedPipeSecurityMode SecurityMode { get; }
        public int MaxConnections { get; set; } = 10;

        public override string Scheme => "net.pipe";
    }
}
