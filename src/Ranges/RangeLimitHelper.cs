using System;

namespace PRIRORA.UtilsLib.Ranges
{
    /// <summary>
    /// Clamps value into [minValue, maxValue]. The bounds are not checked: if min is greater than
    /// max, values below min return min.
    /// </summary>
    public static class RangeLimitHelper
    {
        /// <summary>
        ///     Limit a number between a range.
        /// </summary>
        /// <param name="value">original number.</param>
        /// <param name="minValue">minimum number.</param>
        /// <param name="maxValue">maximum number.</param>
        public static T RangeLimit<T>(this T value, T minValue, T maxValue) where T : IComparable
        {
            T numResult;

            if (value.CompareTo(minValue) < 0)
            {
                numResult = minValue;
            }
            else if (value.CompareTo(maxValue) > 0)
            {
                numResult = maxValue;
            }
            else
            {
                numResult = value;
            }

            return numResult;
        }
    }
}
