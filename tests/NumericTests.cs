using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.UtilsLib.Hashing;
using PRIRORA.UtilsLib.Maths;
using PRIRORA.UtilsLib.Ranges;
using Xunit;

namespace PRIRORA.UtilsLib.Tests
{
    public class NumericTests
    {
        [Fact]
        public void FloatingPointValuesCompareApproximately()
        {
            var comparer = new DoubleEqualityComparer(0.5);
            Assert.True(comparer.Equals(2.0, 2.5));
            Assert.False(comparer.Equals(2.0, 2.6));
            Assert.False(comparer.Equals(double.NaN, double.NaN));
            Assert.Single(new[] { 2.0, 2.3 }.Distinct(comparer));

            Assert.True(DoubleExtensions.ApproximatelyEquals(1.0, Math.BitIncrement(1.0)));
            Assert.True(DoubleExtensions.ApproximatelyEquals(-0.0, 0.0));
            Assert.False(DoubleExtensions.ApproximatelyEquals(1.0, 1.0 + 1e-12));
            Assert.True(DoubleExtensions.ApproximatelyEquals(1.0, 1.0 + 1e-12, 10000L));
            Assert.False(DoubleExtensions.ApproximatelyEquals(2.0, -2.0));
            Assert.False(DoubleExtensions.ApproximatelyEquals(1.5, -3.0));

            Assert.True(FloatingPointExtensions.ApproximatelyEquals(1e10, Math.BitIncrement(1e10)));
            Assert.False(FloatingPointExtensions.ApproximatelyEquals(1e10, 1e10 + 1));
            Assert.True(FloatingPointExtensions.ApproximatelyEquals(1e-15, 2e-15));
            Assert.False(FloatingPointExtensions.ApproximatelyEquals(0.1, 0.2));
            Assert.True(FloatingPointExtensions.ApproximatelyEquals(5.0, 5.05, 0.1));
            Assert.False(FloatingPointExtensions.ApproximatelyEquals(-1.0, 1.0));
            Assert.False(FloatingPointExtensions.ApproximatelyEquals(double.NaN, 1.0));
            Assert.True(FloatingPointExtensions.ApproximatelyEquals(1f, MathF.BitIncrement(1f)));
            Assert.False(FloatingPointExtensions.ApproximatelyEquals(1f, 1.001f));
            Assert.True(FloatingPointExtensions.ApproximatelyEquals(0.5f, 0.5000001f));
        }

        [Fact]
        public void MathsHelpersComputeModuloKneeAndSpline()
        {
            Assert.Equal(2.0, (-1.0).PositiveMod(3.0));
            Assert.Equal(1.0, 7.0.PositiveMod(3.0));

            var knee = new QuadCompKneeGenerator(0.5, -10.0, 4.0);
            Assert.Equal(-12.0, knee.GetQuadCompKneeValue(-12.0));
            Assert.Equal(-9.0, knee.GetQuadCompKneeValue(-8.0));

            var smoothStep = new SplineGenerator(0.0, 1.0, 0.0, 1.0, 0.0, 0.0);
            Assert.Equal(0.15625, smoothStep.GetSplineValue(0.25), 12);
            Assert.Equal(new[] { 0.0, 0.5, 1.0 }, smoothStep.GetSplineArray(3));
            Assert.Equal(0.25, new SplineGenerator(0.0, 1.0, 0.0, 1.0, 1.0, 1.0).GetSplineValue(0.25), 12);
        }

        [Fact]
        public void NumbersAreClampedWrappedAndRangeTested()
        {
            Assert.Equal(3, 5.RangeLimit(0, 3));
            Assert.Equal(0, (-1).RangeLimit(0, 3));
            Assert.Equal(2, 2.RangeLimit(0, 3));
            Assert.Equal((byte)100, ((byte)200).RangeLimit((byte)0, (byte)100));
            Assert.Equal((short)100, ((short)500).RangeLimit((short)0, (short)100));
            Assert.Equal('f', 'z'.RangeLimit('a', 'f'));
            Assert.Equal('a', 'A'.RangeLimit('a', 'f'));
            Assert.Equal(7, RangeWrap.Wrap(-3, 0, 9));
            Assert.Equal(2, RangeWrap.Wrap(12, 0, 9));
            Assert.Equal(10, RangeWrap.Wrap(15, 10, 14));
            Assert.True(3.IsWithinRange(3, 5));
            Assert.False(6.IsWithinRange(3, 5));
        }

        [Fact]
        public void IntegersAreCopiedToAndFromByteBuffersLeastSignificantFirst()
        {
            var buffer = new byte[16];

            IntegerBufferCopy.CopyToByteArray(0x12345678u, buffer, 4);
            IntegerBufferCopy.CopyToByteArray((ushort)0x1234, buffer, 0);
            IntegerBufferCopy.CopyToByteArray(-2L, buffer, 8);

            Assert.Equal(new byte[] { 0x34, 0x12, 0, 0, 0x78, 0x56, 0x34, 0x12 }, buffer[..8]);
            Assert.Equal(0x12345678u, IntegerBufferCopy.CopyUInt32FromByteArray(buffer, 4));
            Assert.Equal((ushort)0x1234, IntegerBufferCopy.CopyUInt16FromByteArray(buffer, 0));
            Assert.Equal(-2L, IntegerBufferCopy.CopyInt64FromByteArray(buffer, 8));
            Assert.Equal(0xFE, buffer[8]);
        }

        [Fact]
        public void StringHashesAreStableAndDistinguishStrings()
        {
            Assert.Equal(101 * 97 + 98, HashingJuce.GetJuceHash("ab"));
            Assert.Equal(0, HashingJuce.GetJuceHash(""));

            var jenkinsHashes = new HashSet<ulong>();
            for (var length = 0; length <= 13; length++)
            {
                var name = new string('n', length);
                Assert.Equal(JenkinsHash64.Calculate(name, "ab", 1, 2), JenkinsHash64.Calculate(name, "ab", 1, 2));
                Assert.True(jenkinsHashes.Add(JenkinsHash64.Calculate(name, "ab", 1, 2)));
            }
            Assert.NotEqual(JenkinsHash64.Calculate("name", "ab", 1, 2), JenkinsHash64.Calculate("name", "ab", 1, 3));

            using var sha = new SHA256Int64Hash();
            Assert.Equal(SHA256Int64Hash.GetInt64HashCodeUtil("mixer"), sha.GetInt64HashCode("mixer"));
            Assert.NotEqual(sha.GetInt64HashCode("mixer"), sha.GetInt64HashCode("mixes"));
            Assert.NotEqual(0, sha.GetInt64HashCode("mixer"));
            Assert.Equal(0, sha.GetInt64HashCode(""));
            Assert.Equal(0, SHA256Int64Hash.GetInt64HashCodeUtil(null));
        }
    }
}
