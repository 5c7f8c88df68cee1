/*
 * Enum helpers that list a type's values and map values to and from display text.
 * ToShortDescription falls back to ToDescription, which falls back to the member name;
 * TryGetEnumValue reverses the mapping through EnumValueHelper.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.Contracts;
using System.Linq;

namespace PRIRORA.UtilsLib
{
	public static class EnumExtensions
	{
		/// <summary>
		/// IsIn
		/// </summary>
		[Pure]
		public static bool IsIn(this Enum value, params Enum[] valuesToCheck)
		{
			// Contains uses Enum.Equals, so values of different enum types never match even when
			// their underlying numbers are equal.
			return valuesToCheck.Contains(value);
		}

		/// <summary>
		/// GetEnumEntries
		/// </summary>
		[Pure]
		public static IEnumerable<TEnum> GetEnumEntries<TEnum>() where TEnum : struct
		{
			var enumType = typeof(TEnum);
			// The struct constraint still admits non-enum value types, so the enum check has to
			// happen at run time.
			if (!enumType.IsEnum)
				throw new ArgumentException("Type " + enumType + " is not a valid enum.");

			return Enum.GetValues(enumType).Cast<TEnum>();
		}

		/// <unittest>EnumExtensionsUnitTest.ToShortDescriptionUnitTest</unittest>
		[Pure]
		public static string ToShortDescription(this Enum value)
		{
			var descriptionAttributes = (ShortDescriptionAttribute[])value.GetType().GetField(value.ToString()).GetCustomAttributes(typeof(ShortDescriptionAttribute), false);
			// With no ShortDescription attribute, the Description text or, failing that, the
			// member name is returned.
			if (descriptionAttributes.Length == 0)
				return ToDescription(value);

			return descriptionAttributes.First().ShortDescription;
		}

		/// <unittest>EnumExtensionsUnitTest.ToDescriptionUnitTest</unittest>
		[Pure]
		public static string ToDescription(this Enum value)
		{
			var descriptionAttributes = (DescriptionAttribute[])value.GetType().GetField(value.ToString()).GetCustomAttributes(typeof(DescriptionAttribute), false);
			if (descriptionAttributes.Length == 0)
				return value.ToString();

			return descriptionAttributes.First().Description;
		}

		/// <unittest>EnumExtensionsUnitTest.TryGetEnumValueUnitTest</unittest>
		[Pure]
		public static bool TryGetEnumValue<TEnum>(this string description, out TEnum enumValue) where TEnum : struct
		{
			// Matching is ordinal and case-sensitive against each value's display name; if two
			// members share a display name, or none matches, the result is false and enumValue is
			// default(TEnum).
			var rv = GetEnumEntries<TEnum>().Where(curEnum => String.Equals(description, EnumValueHelper<TEnum>.GetEnumValueDisplayName(curEnum), StringComparison.Ordinal)).ToArray();
			var foundOnlyOne = rv.Length == 1;
			enumValue = foundOnlyOne ? rv.First() : default(TEnum);
			return foundOnlyOne;
		}
	}
}
