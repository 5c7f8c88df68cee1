/*
 * Caches reflection results in two maps: the public properties of each Type, and, for each
 * PropertyInfo, the non-inherited attributes of each requested attribute type. Each map has its
 * own ReaderWriterLockSlim. Readers take the upgradeable read lock, which only one thread holds at
 * a time, and upgrade to the write lock to fill a miss. Dispose releases both locks, and any later
 * lookup throws ObjectDisposedException from the lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace PRIRORA.UtilsLib.Reflection
{
    public class AttributedPropertyCache : IDisposable
    {
        private readonly ReaderWriterLockSlim m_typePropertyInfoCacheLock = new ReaderWriterLockSlim();
        /// <summary>
        /// Maps each type to the array returned by Type.GetProperties().
        /// </summary>
        private readonly Dictionary<Type, PropertyInfo[]> m_typePropertyInfoCache = new Dictionary<Type, PropertyInfo[]>();

        private readonly ReaderWriterLockSlim m_propertyInfoCustomAttributesCacheLock = new ReaderWriterLockSlim();

        /// <summary>
        /// The outer key is the property and the inner key is the requested attribute type. Each
        /// Array is a TAttribute[] built for that inner key.
        /// </summary>
        private readonly Dictionary<PropertyInfo, Dictionary<Type, Array>> m_propertyInfoCustomAttributesCache =
            new Dictionary<PropertyInfo, Dictionary<Type, Array>>();

        public IEnumerable<PropertyInfo> GetPropertyInfo(Type type)
        {
            PropertyInfo[] properties;

            // Upgradeable mode admits one thread at a time, so two threads cannot both miss and
            // insert the same type.
            m_typePropertyInfoCacheLock.EnterUpgradeableReadLock();

            try
            {
                if (!m_typePropertyInfoCache.TryGetValue(type, out properties))
                {
                    m_typePropertyInfoCacheLock.EnterWriteLock();

                    try
                    {
                        // The same array instance is stored and handed to every caller, so callers
                        // must not modify it.
                        m_typePropertyInfoCache[type] = properties = type.GetProperties();
                    }
                    finally
                    {
                        m_typePropertyInfoCacheLock.ExitWriteLock();
                    }
                }
            }
            finally
            {
                m_typePropertyInfoCacheLock.ExitUpgradeableReadLock();
            }

            return properties;
        }

        public IEnumerable<TAttribute> GetCustomAttributes<TAttribute>(PropertyInfo propertyInfo)
            where TAttribute : Attribute
        {
            var attributeType = typeof(TAttribute);

            m_propertyInfoCustomAttributesCacheLock.EnterUpgradeableReadLock();

            try
            {
                Dictionary<Type, Array> propertyInfoCustomAttributesCacheItem;
                Array attributesArray;

                if (!m_propertyInfoCustomAttributesCache.TryGetValue(propertyInfo,
                    out propertyInfoCustomAttributesCacheItem))
                {
                    // This is the first request for this property, so the inner dictionary is
                    // built with only the current attribute type.
                    m_propertyInfoCustomAttributesCacheLock.EnterWriteLock();

                    try
                    {
                        var attributes = GetCustomAttributesByReflection<TAttribute>(propertyInfo);

                        m_propertyInfoCustomAttributesCache[propertyInfo] = new Dictionary<Type, Array>
                        {
                            {attributeType, attributes}
                        };

                        // Returning inside the try still runs both finally blocks: the write lock
                        // is exited first, then the upgradeable read lock.
                        return attributes;
                    }
                    finally
                    {
                        m_propertyInfoCustomAttributesCacheLock.ExitWriteLock();
                    }
                }

                // The property is known but this attribute type is not yet cached. Reflection runs
                // while only the upgradeable lock is held, and no other thread can be inside this
                // method meanwhile.
                if (!propertyInfoCustomAttributesCacheItem.TryGetValue(attributeType, out attributesArray))
                {
                    attributesArray = GetCustomAttributesByReflection<TAttribute>(propertyInfo);

                    m_propertyInfoCustomAttributesCacheLock.EnterWriteLock();

                    try
                    {
                        propertyInfoCustomAttributesCacheItem[attributeType] = attributesArray;
                    }
                    finally
                    {
                        m_propertyInfoCustomAttributesCacheLock.ExitWriteLock();
                    }
                }

                // The stored array was built as TAttribute[] under this exact key, so the cast
                // yields it. An empty array means the property has no such attribute.
                return attributesArray as TAttribute[];
            }
            finally
            {
                m_propertyInfoCustomAttributesCacheLock.ExitUpgradeableReadLock();
            }
        }

        private static TAttribute[] GetCustomAttributesByReflection<TAttribute>(PropertyInfo propertyInfo)
            where TAttribute : Attribute
        {
            // Only attributes declared with inherit false are requested, and the type filter makes
            // every returned item castable to TAttribute.
            return propertyInfo
                .GetCustomAttributes(typeof(TAttribute), false)
                .Cast<TAttribute>()
                .ToArray();
        }

        protected virtual void Dispose(bool canDisposeManagedResources)
        {
            // Only the two locks are disposed, and the cached arrays are left to the garbage
            // collector.
            if (canDisposeManagedResources)
            {
                m_typePropertyInfoCacheLock.Dispose();
                m_propertyInfoCustomAttributesCacheLock.Dispose();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
