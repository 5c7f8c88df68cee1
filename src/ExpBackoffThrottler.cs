/*
 * Counts calls and lets through calls 1 to 9, then every 10th below 100, every 100th below 1000
 * and every 1000th after that, throttling the rest until ResetState zeroes the count.
 */
namespace PRIRORA.UtilsLib
{
    public class ExpBackoffThrottler : IThrottles
    {
        private int m_count;

        public static bool ShouldThrottle(int count)
        {
            // For example, count 15 is throttled, 20 passes, 150 is throttled and 200 passes.
            return !(count < 10 || (count < 100 && count % 10 == 0) || (count < 1000 && count % 100 == 0) ||
                     count % 1000 == 0)
                ;
        }

        public bool ShouldThrottle()
        {
            return ShouldThrottle(++m_count);
        }

        public void ResetState()
        {
            m_count = 0;
        }
    }
}
