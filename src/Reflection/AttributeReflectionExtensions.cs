/*
 * Reads a property's value together with its first TPropertyAttribute. Attribute lookups go
 * through one static AttributedPropertyCache that is shared by all callers.
 */
using System;
using System.Linq;
using System.Reflection;

namespace PRIRORA.UtilsLib.Reflection
{
    public static class AttributeReflectionExtensions
    {
        private static readonly AttributedPropertyCache s_attributedPropertyCache = new AttributedPropertyCache();

        public static AttributedValue<TPropertyAttribute, TValue> GetPropertyValue<TPropertyAttribute, TValue>(
            this object toInterrogate, PropertyInfo propertyInfo)
            where TPropertyAttribute : Attribute
        {
            var attribute = s_attributedPropertyCache.GetCustomAttributes<TPropertyAttribute>(propertyInfo).FirstOrDefault();
            if (attribute == null)
            {
                // A property without the attribute yields null, not an AttributedValue.
                return null;
            }

            var value = propertyInfo.GetValue(toInterrogate, null);
            // A value of another type, or a null value, becomes default(TValue) instead of
            // throwing.
            return new AttributedValue<TPropertyAttribute, TValue>(attribute, value is TValue ? (TValue)value : default(TValue));
        }
    }
}
