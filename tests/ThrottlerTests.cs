/*
 * Checks the IThrottles implementations by recording whether each of a series of calls to
 * ShouldThrottle is refused, and checks that ResetState lets the next call through again.
 * ExpBackoffThrottler is also probed statically with single repeat counts.
 */
using System.Linq;
using System.Threading;
using Xunit;

namespace PRIRORA.UtilsLib.Tests
{
    public class ThrottlerTests
    {
        private static bool[] Calls(IThrottles throttler, int count)
        {
            return Enumerable.Range(0, count).Select(_ => throttler.ShouldThrottle()).ToArray();
        }

        [Fact]
        public void ExponentialBackoffLetsFewerRepeatsThroughAsTheCountGrows()
        {
            // Counts 7, 50, 300 and 4000 pass, while 11, 150 and 4001 are throttled, so fewer
            // counts pass as the count rises.
            Assert.False(ExpBackoffThrottler.ShouldThrottle(7));
            Assert.True(ExpBackoffThrottler.ShouldThrottle(11));
            Assert.False(ExpBackoffThrottler.ShouldThrottle(50));
            Assert.True(ExpBackoffThrottler.ShouldThrottle(150));
            Assert.False(ExpBackoffThrottler.ShouldThrottle(300));
            Assert.True(ExpBackoffThrottler.ShouldThrottle(4001));
            Assert.False(ExpBackoffThrottler.ShouldThrottle(4000));

            var throttler = new ExpBackoffThrottler();
            // Calls 10 and 11 match the static results for those counts: 10 passes and 11 is
            // throttled.
            Assert.Equal(new[] { false, true }, Calls(throttler, 11).Skip(9));
            throttler.ResetState();
            Assert.False(throttler.ShouldThrottle());
        }

        [Fact]
        public void MaxCountLetsTheFirstCallsThrough()
        {
            var throttler = new MaxCountThrottler(3);

            Assert.Equal(new[] { false, false, false, true, true }, Calls(throttler, 5));
            throttler.ResetState();
            Assert.False(throttler.ShouldThrottle());
        }

        [Fact]
        public void HotThrottlerThrottlesOnceHotAndCoolsAfterTheDelay()
        {
            // The huge cool-down delay keeps it hot, so after the first two calls every call is
            // throttled.
            var neverCools = new HotThrottler(0.5, uint.MaxValue, 1.0);
            Assert.Equal(new[] { false, false, true, true }, Calls(neverCools, 4));
            neverCools.ResetState();
            Assert.False(neverCools.ShouldThrottle());

            // A zero delay cools it before the next call, so calls 20 ms apart all pass.
            var coolsAtOnce = new HotThrottler(1.0, 0, 1000.0);
            Assert.False(coolsAtOnce.ShouldThrottle());
            Thread.Sleep(20);
            Assert.False(coolsAtOnce.ShouldThrottle());
        }
    }
}
