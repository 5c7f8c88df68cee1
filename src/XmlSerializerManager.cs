using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace PRIRORA.UtilsLib
{
    /// <summary>
    /// Caches XmlSerializer instances per root type plus extra-type set, because constructors that
    /// take extra types generate a new assembly each time and that assembly is never unloaded.
    /// </summary>
    internal static class XmlSerializerManager
    {
        private static readonly Dictionary<long /*hash of types*/, XmlSerializer> s_xmlSerializers =
            new Dictionary<long, XmlSerializer>();

        public static XmlSerializer GetXmlSerializer(Type type, Type[] extraTypes = null)
        {
            // The key is a hash, so two different type sets that collide would share a serializer;
            // the cache never checks the types themselves.
            var typeInfoId = GetKey(type, extraTypes);

            // The constructor runs under the lock, so concurrent first requests for the same key
            // build only one serializer.
            lock (s_xmlSerializers)
            {
                if (!s_xmlSerializers.ContainsKey(typeInfoId))
                {
                    s_xmlSerializers.Add(typeInfoId,
                        extraTypes == null || extraTypes.Length == 0
                            ? new XmlSerializer(type)
                            : new XmlSerializer(type, extraTypes));
                }

                return s_xmlSerializers[typeInfoId];
            }
        }

        /// this hashing methode "works" for Type.TypeHandle.Value, since these values are not random, but they are constistent
        private static long GetKey(Type type, Type[] extraTypes = null)
        {
            // Extra types are sorted before XOR, so their order does not change the key. XOR of
            // equal values cancels, so duplicated extra types are dropped from the key, and an odd
            // number of repeats equals one. Only the root type is scaled, so swapping the root type
            // with an extra type gives another key.
            var key = type.TypeHandle.Value.ToInt64() * 397;
            if (extraTypes != null && extraTypes.Length != 0)
            {
                key ^= extraTypes
                    .Select(et => et.TypeHandle.Value.ToInt64())
                    .OrderBy(t => t)
                    .Aggregate((et, et2) => et ^ et2);
            }

            return key;
        }
    }
}
