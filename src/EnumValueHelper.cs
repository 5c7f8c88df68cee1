/*
 * Returns an enum value's Description attribute text, or its member name when the attribute is
 * absent, taking a generic struct value instead of an Enum.
 */
using System.ComponentModel;
using System.Diagnostics.Contracts;
using System.Linq;

namespace PRIRORA.UtilsLib
{
	public static class EnumValueHelper<TEnum> where TEnum : struct
	{
		[Pure]
		public static string GetEnumValueDisplayName(TEnum value)
		{
			var descriptionAttributes = (DescriptionAttribute[])value.GetType().GetField(value.ToString()).GetCustomAttributes(typeof(DescriptionAttribute), false);
			if (descriptionAttributes.Length == 0)
				return value.ToString();

			return descriptionAttributes.First().Description;
		}
	}
}
