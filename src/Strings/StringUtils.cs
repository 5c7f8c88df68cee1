using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.UtilsLib.Strings
{
    /// <summary>
    /// String helper extensions.
    /// </summary>
    public static class StringUtils
    {
        /// <summary>
        /// Replace space character (char 32 or UTF+32 or \u0020) with non-breaking space (char 160 or UTF+0A0 or \u00A0)
        /// Useful when you don't want to split a string "Hi there " ending with space and don't want the start of next word to appear under "there"
        /// in i.e. HTML label control. 
        /// </summary>
        /// <param name="sourceString">The string to be processed</param>
        /// <returns>The processed string</returns>
        public static string ReplaceSpacesWithNonBreakingSpaces(this string sourceString)
        {
            // Keeps a label from wrapping at spaces; the output looks the same but no longer
            // equals the input in comparisons.
            return sourceString.Replace(" ", "\u00A0"); // Non-breaking space character unicode
        }

        /// <summary>
        /// Gets the string representation of an array, separated by a character
        /// </summary>
        public static string ArrayToString<T>(this T[] items, string separator = " ")
        {
            // A null element throws NullReferenceException from ToString. An empty array gives an
            // empty string.
            return string.Join(separator, new List<T>(items).ConvertAll(i => i.ToString()).ToArray());
        }
    }
}
