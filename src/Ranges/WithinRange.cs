/*
 * Tests inclusive membership: true when start <= value <= end, and always false when start exceeds
 * end.
 */
namespace PRIRORA.UtilsLib.Ranges
{
    public static class WithinRange
    {
        /// <summary>
        ///     From http://stackoverflow.com/questions/1766509/check-if-a-number-is-between-two-values
        /// </summary>
        public static bool IsWithinRange(this int value, int start, int end)
        {
            return value >= start && value <= end;
        }
    }
}
