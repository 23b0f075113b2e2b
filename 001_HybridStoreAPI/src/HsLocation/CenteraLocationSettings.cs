/*
 * Extends the base location settings with connection addresses, authentication, an embedded-blob
 * value, a memory-stream size limit, and connection cache size and lifetime, each written as an
 * XML attribute.
 */
namespace HybridStore.API.HsLocation
{
    public class CenteraLocationSettings : BaseLocationSettings
    {
        [System.Xml.Serialization.XmlAttribute]
        public string[] Addresses;
        [System.Xml.Serialization.XmlAttribute]
        public string Authentication;
        [System.Xml.Serialization.XmlAttribute]
        public int EmbeddedBlobs;
        [System.Xml.Serialization.XmlAttribute]
        public long MaxMemStream;
        [System.Xml.Serialization.XmlAttribute]
        public int MaxConnectionCacheSize;
        [System.Xml.Serialization.XmlAttribute]
        public int MaxConnectionCacheTimeSeconds;
    }
}
