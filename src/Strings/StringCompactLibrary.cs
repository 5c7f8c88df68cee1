/*
 * Shortens display strings in two independent ways. AbbreviateWords searches a fixed word table
 * and replaces the first matching entry everywhere in the string, in the chosen case style.
 * RemoveVowels drops every vowel that follows a letter. When no such vowel is left, it shortens
 * the string instead, with optional ellipsis marking.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace PRIRORA.UtilsLib.Strings
{
    public enum AbbreviationInvariantCaseEquivalent
    {
        LowerInvariant,
        None,
        PascalInvariant,
        UpperInvariant
    }

    public static class StringCompactLibrary
    {
        // eg: "Comp", vowels in the middle of words
        private const string VowelsAfterAnotherLetter = "(?<=[A-Za-z])[AEIOUaeiou]";

        private const char TerminatingChar = '…';

        /// <summary>
        /// Keys are used as case-insensitive regex patterns, not whole words. So "output" also
        /// matches inside "outputs", and a key's space must match exactly one space.
        /// </summary>
        private static readonly Dictionary<string, string> s_dictionary = new Dictionary<string, string>
        {
            {"auxiliaries", "auxes"},
            {"auxiliary", "aux"},
            {"blacklight", "bl"},
            {"channel", "chan"},
            {"compressor", "comp"},
            {"divergence", "div"},
            {"expander", "exp"},
            {"filter", "filt"},
            {"frequency", "freq"},
            {"high pass", "hp"},
            {"low pass", "lp"},
            {"master", "mast"},
            {"mute group", "mg"},
            {"output", "out"},
            {"polarity", "pol"},
            {"record", "rec"},
            {"release", "rel"},
            {"return", "ret"},
            {"sample", "samp"},
            {"stereo", "st"},
            {"talkback", "tb"},
            {"width", "wid"}
        };

        public static bool AbbreviateWords(string displayString, out string abbreviation,
            AbbreviationInvariantCaseEquivalent invariantCaseEquivalent =
                AbbreviationInvariantCaseEquivalent.UpperInvariant)
        {
            // abbreviation stays empty whenever false is returned.
            abbreviation = string.Empty;

            // Only the first matching entry is applied before the method returns, so a string
            // holding two table words gets a single abbreviation. A null displayString throws from
            // Regex.IsMatch.
            foreach (var kvp in s_dictionary.Where(kvp => Regex.IsMatch(displayString, kvp.Key, RegexOptions.IgnoreCase)))
            {
                var replaceString = string.Empty;
                switch (invariantCaseEquivalent)
                {
                    case AbbreviationInvariantCaseEquivalent.UpperInvariant:
                        replaceString = kvp.Value.ToUpperInvariant();
                        break;
                    case AbbreviationInvariantCaseEquivalent.LowerInvariant:
                        replaceString = kvp.Value.ToLowerInvariant();
                        break;
                    case AbbreviationInvariantCaseEquivalent.PascalInvariant:
                        replaceString = kvp.Value.FirstToUpper();
                        break;
                    case AbbreviationInvariantCaseEquivalent.None:
                        replaceString = kvp.Value;
                        break;
                    // An undefined enum value ends the search with false.
                    default:
                        return false;
                }

                // Every case-insensitive occurrence is replaced. For example, "Master Level" with
                // UpperInvariant becomes "MAST Level".
                abbreviation = Regex.Replace(displayString, kvp.Key, replaceString, RegexOptions.IgnoreCase);
                return true;
            }

            return false;
        }

        public static string RemoveVowels(string displayString, bool useTrimming = true)
        {
            string output;
            // The lookbehind keeps a leading vowel, so "Output" becomes "Otpt" in one pass.
            if (Regex.IsMatch(displayString, VowelsAfterAnotherLetter))
            {
                output = Regex.Replace(displayString, VowelsAfterAnotherLetter, "");
            }
            else if (useTrimming)
            {
                // Truncate is asked for the length minus 1, or minus 2 when the string already
                // ends in the ellipsis, so the new ellipsis replaces the old one rather than
                // adding to it. For example, "Cmp" requests 2 and "Cm…" requests 1. An empty
                // string throws from Last().
                output = displayString.Truncate(displayString.Length - (displayString.Last() != TerminatingChar ? 1 : 2)) + TerminatingChar;
            }
            else
            {
                // Without trimming, the requested length drops by one and no ellipsis is added.
                // When vowels are present, useTrimming has no effect.
                output = displayString.Truncate(displayString.Length - 1);
            }

            return output;
        }
    }
}
