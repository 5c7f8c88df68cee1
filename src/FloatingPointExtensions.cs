/*
 * Tolerant equality for float and double: NaN never matches, values whose magnitude reaches 1 are
 * compared by how many representable steps (ULPs) apart they are, and smaller values, or any
 * values when a precision is given, are compared by absolute difference. The ULP test reads the
 * bits through explicit-layout unions, where same-sign values order like their integer bit
 * patterns.
 */
using System;
using System.Runtime.InteropServices;

namespace PRIRORA.UtilsLib
{
	public static class FloatingPointExtensions
	{
		public static bool ApproximatelyEquals(this double a, double b, double? precision = null, int? maxUlpsDifference = null)
		{
			if (double.IsNaN(a) || double.IsNaN(b))
				return false;

			// Relative comparison for larger values unless an absolute precision was requested
			if ((Math.Abs(a) >= 1.0 || Math.Abs(b) >= 1.0) && precision == null)
				return AlmostEqualUlps(a, b, maxUlpsDifference ?? defaultMaxUlpsDifference);

			// With no precision given, 0.5 and 0.5 + 1e-15 differ by about 1e-15, which is within
			// 1e-14, so they match.
			return Math.Abs(a - b) <= (precision ?? defaultDoubleEpsilon);
		}

		public static bool ApproximatelyEquals(this float a, float b, float? precision = null, int? maxUlpsDifference = null)
		{
			if (float.IsNaN(a) || float.IsNaN(b))
				return false;

			// Relative comparison for larger values unless an absolute precision was requested
			if ((Math.Abs(a) >= 1f || Math.Abs(b) >= 1f) && precision == null)
				return AlmostEqualUlps(a, b, maxUlpsDifference ?? defaultMaxUlpsDifference);

			return Math.Abs(a - b) <= (precision ?? defaultFloatEpsilon);
		}

		private static bool AlmostEqualUlps(float A, float B, int maxUlpsDiff)
		{
			var unionA = new FloatIntUnion { Float = A };
			var unionB = new FloatIntUnion { Float = B };

			// Different signs only match when both are zero
			if (unionA.IsNegative != unionB.IsNegative)
				return A == B;

			// Adjacent same-sign floats have bit patterns differing by one, so this difference
			// counts the representable values between A and B.
			return Math.Abs(unionA.Int - unionB.Int) <= maxUlpsDiff;
		}

		private static bool AlmostEqualUlps(double A, double B, long maxUlpsDiff)
		{
			var unionA = new DoubleLongUnion { Double = A };
			var unionB = new DoubleLongUnion { Double = B };

			// Different signs only match when both are zero
			if (unionA.IsNegative != unionB.IsNegative)
				return A == B;

			return Math.Abs(unionA.Long - unionB.Long) <= maxUlpsDiff;
		}

		[StructLayout(LayoutKind.Explicit)]
		private struct FloatIntUnion
		{
			[FieldOffset(0)]
			public int Int;
			[FieldOffset(0)]
			public float Float;

			/// <summary>
			/// Bit 31 is the IEEE sign bit; masking the arithmetic shift with 1 reads it as 0 or 1.
			/// </summary>
			public bool IsNegative => ((Int >> 31) & 1) == 1;
		}

		[StructLayout(LayoutKind.Explicit)]
		private struct DoubleLongUnion
		{
			[FieldOffset(0)]
			public long Long;
			[FieldOffset(0)]
			public double Double;

			public bool IsNegative => ((Long >> 63) & 1L) == 1L;
		}

		private const double defaultDoubleEpsilon = 1e-14;
		private const float defaultFloatEpsilon = 1e-06f;
		private const int defaultMaxUlpsDifference = 4;
	}
}
