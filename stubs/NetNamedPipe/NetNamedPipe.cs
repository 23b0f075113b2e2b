// Stand-in (net10.0 only) for the WCF client's named-pipe binding types, whose package is not
// served for net10.0. It holds the members HybridStoreConnection sets; it opens no pipe.
namespace System.ServiceModel
{
    public enum NetNamedPipeSecurityMode
    {
        None,
        Transport
    }

    public class NetNamedPipeBinding : System.ServiceModel.Channels.Binding
    {
        public NetNamedPipeBinding(NetNamedPipeSecurityMode securityMode) => SecurityMode = securityMode;

        public NetNamedPipeSecurityMode SecurityMode { get; set; }
        public TransferMode TransferMode { get; set; }
        public System.Xml.XmlDictionaryReaderQuotas ReaderQuotas { get; set; } = new System.Xml.XmlDictionaryReaderQuotas();
        public long MaxReceivedMessageSize { get; set; }
        public int MaxConnections { get; set; }
        public override string Scheme => "net.pipe";

        public override System.ServiceModel.Channels.BindingElementCollection CreateBindingElements() =>
            throw new PlatformNotSupportedException("Named pipes are not supported on this platform");
    }
}
