/*
 * Throttles by a temperature held between 0 and 1. Each call adds heatUpAmount. After
 * coolDownDelayMs without calls, the temperature falls by coolDownRate for each further second of
 * silence, never below 0. A call is throttled when the temperature had already reached 1 before
 * that call heated it.
 */
using System;
using PRIRORA.UtilsLib.Maths;

namespace PRIRORA.UtilsLib
{
    public class HotThrottler : IThrottles
    {
        private readonly double m_heatUpAmount;
        private readonly ulong m_coolDownDelayMs;
        private readonly double m_coolDownRate;

        private ulong m_prevTickCount;
        private double m_temp;

        public HotThrottler(double heatUpAmount, uint coolDownDelayMs, double coolDownRate)
        {
            m_heatUpAmount = heatUpAmount;
            m_coolDownDelayMs = coolDownDelayMs;
            m_coolDownRate = coolDownRate;
        }

        public bool ShouldThrottle()
        {
            var tickCount = EnvironmentEx.TickCount64;
            var tickCountSincePrev = tickCount - m_prevTickCount;
            {
                // The previous tick is updated on every call, throttled or not, so steady calls
                // keep the gap short and cooling never starts.
                m_prevTickCount = tickCount;
            } // update prev

            if (tickCountSincePrev > m_coolDownDelayMs)
            {
                var elapsed = tickCountSincePrev - m_coolDownDelayMs;
                // For example, with a delay of 500 ms, a rate of 2 and a gap of 1500 ms, elapsed
                // is 1000 ms, which cools by 2.0 and clamps to 0.
                m_temp = Math.Max(m_temp - elapsed * 0.001 * m_coolDownRate, 0.0);
            }

            // The check comes before heating. With heatUpAmount 0.25 from cold, calls one to four
            // see 0, 0.25, 0.5 and 0.75, so the fifth rapid call is the first one throttled.
            var currentlyThrottled = FloatingPointExtensions.ApproximatelyEquals(m_temp, 1.0);

            m_temp = Math.Min(m_temp + m_heatUpAmount, 1.0); // heat up

            return currentlyThrottled;
        }

        public void ResetState()
        {
            // Zeroing the previous tick makes the next gap equal the whole tick count, which cools
            // the temperature fully.
            m_prevTickCount = 0;
            m_temp = 0;
        }
    }
}
