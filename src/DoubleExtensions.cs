using System;
using System.Runtime.InteropServices;

namespace PRIRORA.UtilsLib
{
    public static class DoubleExtensions
    {
        /// <summary>
        /// Treats two doubles as equal when their ordered bit patterns differ by at most
        /// representationTolerance steps.
        /// </summary>
        public static bool ApproximatelyEquals(this double left, double right, long representationTolerance = 5L) => 
            ApproximatelyEqual(left, right, representationTolerance);
        /// <summary>
        /// Subtracting as decimal avoids long overflow when the two mapped values lie far apart.
        /// </summary>
        private static bool ApproximatelyEqual(double a, double b, long representationTolerance) =>
            Math.Abs((decimal)DoubleToTwosCompliment(a) - DoubleToTwosCompliment(b)) <= representationTolerance;

        private static long DoubleToTwosCompliment(double value)
        {
            var d = DoubleToLong(value);
            // A negative double's bits read as a negative long, so subtracting from long.MinValue
            // maps it to minus its magnitude bits and keeps integer order numeric; -0.0 maps to 0.
            return d < 0L ? long.MinValue - d : d;
        }

        private static long DoubleToLong(double d) => new DoubleLongUnion { Double = d }.Long;

        /// <summary>
        /// Both fields share offset 0, so reading Long gives the double's raw bits.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        private struct DoubleLongUnion
        {
            [FieldOffset(0)]
            public readonly long Long;

            [FieldOffset(0)]
            public double Double;
        }
    }
}
