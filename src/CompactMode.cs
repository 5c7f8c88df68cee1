/*
 * Declares nine enum values naming letter, case, digit and space categories, with no logic.
 */
namespace PRIRORA.UtilsLib
{
    public enum CompactMode
    {
        Vowel,
        Consonant,
        VowelUppercase,
        VowelLowercase,
        ConsonantUppercase,
        ConsonantLowercase,
        AllAlpha,
        Numeric,
        Space
    }
}
