using System;
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.UtilsLib
{
    /// <summary> This class contains helper Attributes methods </summary>
    public static class AttributeHelpers
    {
        /// <summary> This method returns attribute for the target object </summary>
        public static TAttribute? GetAttribute<TAttribute>(this object toInterrogate, bool inherit = false) where TAttribute : Attribute
        {
            // Uses the runtime type of the instance, so a derived object is checked against its
            // own type rather than the declared type. A null target throws from GetType.
            return toInterrogate.GetType().GetAttribute<TAttribute>(inherit);
        }

        /// <summary>
        /// This method returns specific attribute type for the target type. It returns
        /// only first instance of the specified attribute.
        /// </summary>
        /// <typeparam name="TAttribute">Attribute type to be return.</typeparam>
        /// <param name="type">Type containing attribute.</param>
        /// <returns>Instance of <see cref="TAttribute"/>.</returns>
        public static TAttribute? GetAttribute<TAttribute>(this Type type, bool inherit = false) where TAttribute : Attribute
        {
            // Returns null when nothing matches. When several match, which one comes back depends
            // on reflection order.
            return type.GetCustomAttributes(typeof(TAttribute), inherit).FirstOrDefault() as TAttribute;
        }

        /// <summary>
        /// This method returns specific attribute types for the target type.        
        /// </summary>
        /// <typeparam name="TAttribute">Attribute type to be return.</typeparam>
        /// <param name="type">Type containing attribute.</param>
        /// <returns>Instance of <see cref="TAttribute"/>.</returns>
        public static IEnumerable<TAttribute> GetAttributes<TAttribute>(this Type type, bool inherit = false) where TAttribute : Attribute
        {
            // The cast cannot fail because reflection already filtered by TAttribute. A type
            // without the attribute yields an empty sequence.
            return type.GetCustomAttributes(typeof(TAttribute), inherit).Cast<TAttribute>();
        }

        /// <summary>
        /// Retrieves a specified target attribute for each entry in the enumeration.
        /// Returned set of attributes can be used to construct a lookup dictionary, see
        /// <see cref="Dictionary{TKey,TValue}"/> extension for an example.
        /// </summary>
        /// <typeparam name="TAttribute">Type of <see cref="Attribute"/> to target.</typeparam>
        /// <param name="enumType">Source <see cref="Type"/> to interrogate.</param>
        /// <returns>Targeted attributes from the enumeration types.</returns>
        /// <exception cref="ArgumentException"><paramref name="enumType"/> is not an enumeration type.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="enumType"/> is <c>null</c>.</exception>
        /// <remarks>
        /// If an attribute does not exist for an enumeration value, the returned attribute will be <c>null</c>.
        /// </remarks>
        public static IEnumerable<TAttribute?> GetFromEnumEntries<TAttribute>(this Type enumType) where TAttribute : Attribute
        {
            // Enum.GetNames runs now, so a non-enum type throws immediately, but the field lookups
            // run only when the result is enumerated. Each name is a public static field of the
            // enum, so GetField always finds it. Entries without the attribute give null, which
            // keeps one result per name, in name order.
            return Enum.GetNames(enumType).Select(enumType.GetField).Select(fi => fi!.GetCustomAttributes(typeof(TAttribute), false).Cast<TAttribute>().FirstOrDefault());
        }

        /// <summary>
        /// Retrieves all of the targeted attributes for a single entry in the enumeration.
        /// Returned set of attributes can be used to construct a lookup dictionary, see
        /// <see cref="Dictionary{TKey,TValue}"/> extension for an example.
        /// </summary>
        /// <typeparam name="TAttribute">Type of <see cref="Attribute"/> to target.</typeparam>
        /// <param name="enumType">Source <see cref="Type"/> to interrogate.</param>
        /// <returns>Targeted attributes from the enumeration types.</returns>
        /// <exception cref="ArgumentException"><paramref name="enumType"/> is not an enumeration type.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="enumType"/> is <c>null</c>.</exception>
        /// <remarks>
        /// If an attribute does not exist for an enumeration value, an empty array will be returned.
        /// </remarks>
        public static IEnumerable<TAttribute[]> GetMultiFromEnumEntries<TAttribute>(this Type enumType) where TAttribute : Attribute
        {
            // Same traversal as the single-attribute version, but an entry without the attribute
            // gives an empty array instead of null.
            return Enum.GetNames(enumType).Select(enumType.GetField).Select(fi => fi!.GetCustomAttributes(typeof(TAttribute), false).Cast<TAttribute>().ToArray());
        }

        /// <summary>
        /// Retrieves a specified target attribute for each entry in the enumeration.
        /// Returned set of attributes can be used to construct a lookup dictionary, see
        /// <see cref="Dictionary{TKey,TValue}"/> extension for an example.
        /// </summary>
        /// <typeparam name="TEnum">Enumeration <see cref="Type"/> to interrogate.</typeparam>
        /// <typeparam name="TAttribute">Type of <see cref="Attribute"/> to target.</typeparam>
        /// <returns>Targeted attributes from the <typeparamref name="TEnum"/>.</returns>
        /// <exception cref="ArgumentException"><typeparamref name="TEnum"/> is not an enumeration type.</exception>
        /// <remarks>
        /// If an attribute does not exist for an enumeration value, the returned attribute will be <c>null</c>.
        /// </remarks>
        public static Dictionary<TEnum, TAttribute?> GetFromEnumEntries<TEnum, TAttribute>() where TEnum : struct where TAttribute : Attribute
        {
            // The struct constraint does not guarantee an enum. A non-enum struct fails inside
            // Enum.GetValues with an ArgumentException.
            Type enumType = typeof(TEnum);

            // Zip pairs values and attributes by position, so this relies on GetValues and
            // GetNames listing entries in the same order. Two names sharing one value produce a
            // duplicate key, and ToDictionary then throws ArgumentException.
            return
                Enum.GetValues(enumType).Cast<TEnum>().Zip(enumType.GetFromEnumEntries<TAttribute>(), (id, attribute) => new
                {
                    id,
                    attribute
                })
                .ToDictionary(pair => pair.id, pair => pair.attribute);
        }

        /// <summary>
        /// Retrieves all of the targeted attributes for a single entry in the enumeration.
        /// Returned set of attributes can be used to construct a lookup dictionary, see
        /// <see cref="Dictionary{TKey,TValue}"/> extension for an example.
        /// </summary>
        /// <typeparam name="TEnum">Enumeration <see cref="Type"/> to interrogate.</typeparam>
        /// <typeparam name="TAttribute">Type of <see cref="Attribute"/> to target.</typeparam>
        /// <returns>All of the targeted attributes from the <typeparamref name="TEnum"/> for a single enumeration entry.</returns>
        /// <exception cref="ArgumentException"><typeparamref name="TEnum"/> is not an enumeration type.</exception>
        /// <remarks>
        /// If an attribute does not exist for an enumeration value, an empty array will be returned.
        /// </remarks>
        public static Dictionary<TEnum, TAttribute[]> GetMultiFromEnumEntries<TEnum, TAttribute>() where TEnum : struct where TAttribute : Attribute
        {
            Type enumType = typeof(TEnum);

            // Pairs values with attribute arrays by position, under the same ordering and
            // duplicate-value rules as the single-attribute dictionary.
            return
                Enum.GetValues(enumType).Cast<TEnum>().Zip(enumType.GetMultiFromEnumEntries<TAttribute>(), (id, attribute) => new
                {
                    id,
                    attribute
                })
                .ToDictionary(pair => pair.id, pair => pair.attribute);
        }

        /// <summary>
        /// Gets target attribute value from provided <paramref name="toInterrogate"/> - or provided default value, if not found - using 
        /// given <paramref name="valueGetter"/> function.
        /// </summary>
        /// <typeparam name="TAttribute">Type of target <see cref="Attribute"/>.</typeparam>
        /// <typeparam name="TValue">Type of target attribute value.</typeparam>
        /// <param name="toInterrogate">Source <see cref="Type"/> to interrogate.</param>
        /// <param name="valueGetter">Source value getter for target attribute.</param>
        /// <param name="defaultValue">Assumed default value for <typeparamref name="TValue"/> if target attribute does not exist on <paramref name="toInterrogate"/>.</param>
        /// <returns>Target attribute value from source options.</returns>
        public static TValue? GetValueFromAttribute<TAttribute, TValue>(this object toInterrogate, Func<TAttribute, TValue?> valueGetter, TValue? defaultValue = default) where TAttribute : Attribute
        {
            // Uses the default inherit of false, so attributes declared only on a base type are
            // not found.
            TAttribute? attribute = toInterrogate.GetAttribute<TAttribute>();
            
            // When the attribute is missing, valueGetter is never called and defaultValue is
            // returned as given.
            if (attribute is null)
                return defaultValue;

            // The getter's result is returned even when it is null. A present attribute does not
            // guarantee a non-null value.
            return valueGetter(attribute);
        } 
    }

    /// <summary>
    /// Defines a short description for an enumeration entry, i.e., code, value
    /// or setting. This attribute can be used to extend or alias any related 
    /// documentation properties, e.g., source element summary, that may exist.
    /// </summary>
    /// <remarks>
    /// This attribute should be used with <see cref="AttributeHelpers.GetFromEnumEntries{TAttribute}"/> method.
    /// </remarks>
    [AttributeUsage(AttributeTargets.All)]
    public sealed class ShortDescriptionAttribute : Attribute
    {
        /// <summary>
        /// Creates a new <see cref="ShortDescriptionAttribute"/>.
        /// </summary>
        /// <param name="shortDescription">Defines a short description for an enumeration entry.</param>
        public ShortDescriptionAttribute(string shortDescription)
        {
            ShortDescription = shortDescription;
        }

        /// <summary>
        /// Gets short description defined for this <see cref="ShortDescriptionAttribute"/>
        /// </summary>
        public string ShortDescription { get; }
    }

}
