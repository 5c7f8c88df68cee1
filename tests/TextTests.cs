/*
 * Checks the string shortening, unit-prefix formatting and abbreviation helpers by feeding them
 * fixed inputs and comparing against the exact strings they must return. Each fact covers one
 * family of helpers, and its expected values pin down details such as which characters Compact
 * removes first, where the prefix formatters put spaces and letter case, and when RemoveVowels
 * appends an ellipsis.
 */
using PRIRORA.UtilsLib.Strings;
using Xunit;

namespace PRIRORA.UtilsLib.Tests
{
    public class TextTests
    {
        [Fact]
        public void StringsAreShortenedToALength()
        {
            Assert.Equal("abc", "abcdef".Truncate(3));
            Assert.Equal("ab", "ab".Truncate(3));
            // "Hello World" has 11 characters. Reaching 8 drops three of them: the space, the e
            // and the first o. The o in World stays because the limit has been reached.
            Assert.Equal("HllWorld", "Hello World".Compact(8));
            Assert.Equal("Short", "Short".Compact(8));
            // VowelLowercase removes only lowercase vowels, so the space and capitals survive: 13
            // characters lose e, a and e to reach 10.
            Assert.Equal("Mixr Chnnl", "Mixer Channel".Compact(CompactMode.VowelLowercase, 10));
            // A null limit removes every listed character, not just enough of them to reach a
            // length.
            Assert.Equal("ad", "audio".Compact("aeiou", null));
            Assert.Equal("MB", "Master Bus".JustUpper());
            Assert.Equal("Freq", "freq".FirstToUpper());
            // An empty string must come back empty rather than throw on the missing first
            // character.
            Assert.Equal("", "".FirstToUpper());
        }

        [Fact]
        public void CompactFollowsItsRemovalOrderAndLimits()
        {
            Assert.Equal("ABCDF", "ABCDEFGHIJ".Compact(5));
            Assert.Equal("Aud", "Audio".Compact(CompactMode.Vowel, 3));
            Assert.Equal("Aud", "Audio".Compact(CompactMode.AllAlpha, 3));
            // Unlike the capital A kept above, a lowercase leading a is the character that goes
            // when one removal reaches length 4.
            Assert.Equal("udio", "audio".Compact(CompactMode.AllAlpha, 4));
            Assert.Equal("aud", "audio".Compact(CompactMode.VowelLowercase, 3));
            // Only the uppercase consonants S and R go. M and T stay because four characters are
            // already reached.
            Assert.Equal("MATE", "MASTER".Compact(CompactMode.ConsonantUppercase, 4));
            // Numeric mode removes the digit 1 and leaves the letters and the space alone.
            Assert.Equal("Ch 2", "Ch 12".Compact(CompactMode.Numeric, 4));
            // The expected result is the input unchanged. Removing u, i and o alone would still
            // leave "Ad", which is longer than 1.
            Assert.Equal("Audio", "Audio".Compact("aeiou", 1));
            // With a third argument of 5, equal to the input's length, the string is expected back
            // unchanged.
            Assert.Equal("Audio", "Audio".Compact("o", 3, 5));
        }

        [Fact]
        public void ValuesAreFormattedWithMetricAndBinaryPrefixes()
        {
            Assert.Equal("48kHz", MetricUnitsHelper.ToPrefixedUnits(48000, "Hz"));
            Assert.Equal("2.5ms", MetricUnitsHelper.ToPrefixedUnits(0.0025, "s"));
            Assert.Equal("-2.5MV", MetricUnitsHelper.ToPrefixedUnits(-2500000, "V"));
            // 1e-13 is below one pico, so it is shown as a fraction of p instead of a smaller
            // prefix.
            Assert.Equal("0.1p", MetricUnitsHelper.ToPrefixedUnits(1e-13));
            Assert.Equal("0", MetricUnitsHelper.ToPrefixedUnits(0));
            Assert.Equal("1.50k", MetricUnitsHelper.ToPrefixedUnits(1500, formatString: "0.00"));
            // 2e21 is past the largest prefix, E, so the number before it grows to 2000.
            Assert.Equal("2000EHz", MetricUnitsHelper.ToPrefixedUnits(2e21, "Hz"));

            // Byte sizes step by 1024 and use a lowercase k: 1536 / 1024 = 1.5kB.
            Assert.Equal("512B", MetricUnitsHelper.ToPrefixedBytes(512));
            Assert.Equal("1.5kB", MetricUnitsHelper.ToPrefixedBytes(1536));
            Assert.Equal("1.5MB", MetricUnitsHelper.ToPrefixedBytes(0x180000));
            Assert.Equal("3GB", MetricUnitsHelper.ToPrefixedBytes(3L << 30));
            Assert.Equal("2TB", MetricUnitsHelper.ToPrefixedBytes(2L << 40));
            Assert.Equal("5PB", MetricUnitsHelper.ToPrefixedBytes(5L << 50));
            Assert.Equal("1EB", MetricUnitsHelper.ToPrefixedBytes(1L << 60));
            Assert.Equal("-5B", MetricUnitsHelper.ToPrefixedBytes(-5));
            Assert.Equal("-1.5kB", MetricUnitsHelper.ToPrefixedBytes(-1536));

            // Unlike ToPrefixedBytes, plain bytes get a space before B, while larger units use an
            // uppercase K and no space.
            Assert.Equal("100 B", MemoryStrings.GetSizeReadable(100));
            Assert.Equal("1.5KB", MemoryStrings.GetSizeReadable(1536));
            Assert.Equal("3.5MB", MemoryStrings.GetSizeReadable(3670016));
            Assert.Equal("1GB", MemoryStrings.GetSizeReadable(1L << 30));
            Assert.Equal("5TB", MemoryStrings.GetSizeReadable(5L << 40));
            Assert.Equal("5PB", MemoryStrings.GetSizeReadable(5L << 50));
            Assert.Equal("1EB", MemoryStrings.GetSizeReadable(1L << 60));
            Assert.Equal("-100 B", MemoryStrings.GetSizeReadable(-100));
            Assert.Equal("-1.5KB", MemoryStrings.GetSizeReadable(-1536));
        }

        [Fact]
        public void DisplayStringsAreAbbreviated()
        {
            // The call returns true when some word was abbreviated. Only Channel has an
            // abbreviation here, so Frequency stays as written.
            Assert.True(StringCompactLibrary.AbbreviateWords("Channel Frequency", out var abbreviation));
            Assert.Equal("CHAN Frequency", abbreviation);
            StringCompactLibrary.AbbreviateWords("frequency", out abbreviation, AbbreviationInvariantCaseEquivalent.PascalInvariant);
            Assert.Equal("Freq", abbreviation);
            StringCompactLibrary.AbbreviateWords("Low Pass", out abbreviation, AbbreviationInvariantCaseEquivalent.LowerInvariant);
            Assert.Equal("lp", abbreviation);
            // None applies no case change, so the abbreviation keeps its lowercase stored form.
            StringCompactLibrary.AbbreviateWords("Auxiliaries", out abbreviation, AbbreviationInvariantCaseEquivalent.None);
            Assert.Equal("auxes", abbreviation);
            // With no known word, the result is false and the out value is empty, not null.
            Assert.False(StringCompactLibrary.AbbreviateWords("Gain", out abbreviation));
            Assert.Equal("", abbreviation);

            Assert.Equal("Cmprssr", StringCompactLibrary.RemoveVowels("Compressor"));
            // "BPM" has no vowels, so the last letter is replaced by an ellipsis to still shorten
            // it.
            Assert.Equal("BP\u2026", StringCompactLibrary.RemoveVowels("BPM"));
            // An existing ellipsis is dropped together with the letter before it before a new one
            // is added.
            Assert.Equal("B\u2026", StringCompactLibrary.RemoveVowels("BP\u2026"));
            // Passing false shortens without appending the ellipsis.
            Assert.Equal("BP", StringCompactLibrary.RemoveVowels("BPM", false));

            Assert.Equal("Hi\u00A0there", "Hi there".ReplaceSpacesWithNonBreakingSpaces());
            Assert.Equal("1,2,3", new[] { 1, 2, 3 }.ArrayToString(","));
        }
    }
}
