/*
 * Lets the first maxCount calls through and throttles every later one until ResetState zeroes the
 * count. For example, maxCount 3 throttles the fourth call onward.
 */
namespace PRIRORA.UtilsLib
{
    public class MaxCountThrottler : IThrottles
    {
        private readonly int m_maxCount;
        private int m_count;

        public MaxCountThrottler(int maxCount)
        {
            m_maxCount = maxCount;
        }

        public bool ShouldThrottle()
        {
            return ++m_count > m_maxCount;
        }

        public void ResetState()
        {
            m_count = 0;
        }
    }
}
