/*
 * Wraps an int into an inclusive range using modulo.
 */
namespace PRIRORA.UtilsLib.Ranges
{
    public static class RangeWrap
    {
        /// <summary>
        ///     From: http://stackoverflow.com/questions/14415753/wrap-value-into-range-min-max-without-division
        /// </summary>
        public static int Wrap(int x, int lowerBound, int upperBound)
        {
            // The bounds are inclusive, so 0 to 4 has size 5.
            var range_size = upperBound - lowerBound + 1;

            if (x < lowerBound)
            {
                // x is first lifted to lowerBound or above, because % keeps the dividend's sign.
                // For example, x -3 in 0 to 4 becomes 2.
                x += range_size * ((lowerBound - x) / range_size + 1);
            }

            return lowerBound + (x - lowerBound) % range_size;
        }
    }
}
