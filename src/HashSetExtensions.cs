/*
 * Renders a HashSet as bracketed, comma-separated text through the AsString extension, passing the
 * optional modifier through unchanged.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace PRIRORA.UtilsLib
{
	public static class HashSetExtensions
	{
		/// <summary>
		/// To all string.
		/// </summary>
		/// <param name="modifier">Example: ".ToHexString()"</param>
		/// <unittest>Utils/HashSetExtensionsUnitTest.cs::TestToAllStringWithStrings()</unittest>
		/// <unittest>Utils/HashSetExtensionsUnitTest.cs::TestToAllStringWithUInts()</unittest>
		/// <unittest>Utils/HashSetExtensionsUnitTest.cs::TestToAllStringWithByteArrays()</unittest>
		public static string ToAllString<T>(this HashSet<T> hashSet, Func<string, string> modifier = null)
		{
			// A null set yields an empty string instead of the brackets that a non-null set always
			// gets.
			if (hashSet == null)
			{
				return "";
			}
			var sb = new StringBuilder("[");
			sb.Append(hashSet.AsString(false, false, ", ", null, modifier));
			sb.Append("]");
			return sb.ToString();
		}
	}
}
