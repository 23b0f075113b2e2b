// Stand-in for the outside library's serialization helpers (Pam.Utils.Serialization):
// cached XmlSerializer instances per type and extra-type set.
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Xml.Serialization;

namespace Pam.Utils
{
    public static class Serialization
    {
        private static readonly ConcurrentDictionary<string, XmlSerializer> serializers = new ConcurrentDictionary<string, XmlSerializer>();

        /// <summary>Returns an XmlSerializer for T that also knows the given extra types; one instance per set.</summary>
        public static XmlSerializer GetXmlSerializer<T>(Type[] extraTypes)
        {
            extraTypes ??= Type.EmptyTypes;
            var key = string.Join("|", new[] { typeof(T) }.Concat(extraTypes).Select(t => t.AssemblyQualifiedName));
            return serializers.GetOrAdd(key, _ => new XmlSerializer(typeof(T), extraTypes));
        }
    }
}
