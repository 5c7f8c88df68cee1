/*
 * Builds a cubic between (x1, y1) and (x2, y2) that matches gradient1 at the start and gradient2
 * at the end, then evaluates it at any x or samples it evenly across the interval.
 */
namespace PRIRORA.UtilsLib.Maths
{
    public class SplineGenerator
    {
        private readonly double m_x1;
        private readonly double m_x2;
        private readonly double m_y1;
        private readonly double m_y2;
        private readonly double m_k1;
        private readonly double m_k2;

        private readonly double m_a;
        private readonly double m_b;

        public SplineGenerator(double x1, double x2, double y1, double y2, double gradient1, double gradient2)
        {
            m_x1 = x1;
            m_x2 = x2;
            m_y1 = y1;
            m_y2 = y2;
            m_k1 = gradient1;
            m_k2 = gradient2;

            // a and b correct the straight line toward the end slopes. When both gradients equal
            // (y2 - y1) / (x2 - x1), both are 0 and the curve is a straight line.
            m_a = m_k1 * (m_x2 - m_x1) - (m_y2 - m_y1);
            m_b = -m_k2 * (m_x2 - m_x1) + (m_y2 - m_y1);
        }

        public double GetSplineValue(double x)
        {
            // t maps x1 to 0 and x2 to 1. x1 must differ from x2, and an x outside the interval
            // gives a t outside 0 to 1, which extrapolates the cubic.
            var t = (x - m_x1) / (m_x2 - m_x1);

            return (1.0 - t) * m_y1 + t * m_y2 + t * (1 - t) * ((m_a * (1.0 - t)) + (m_b * t));
        }

        public double[] GetSplineArray(int numPoints)
        {
            var splineArray = new double[numPoints];

            // numPoints must be at least 2 so that both ends are sampled. For example, 5 points
            // over 0 to 4 sample 0, 1, 2, 3 and 4.
            var interval = (m_x2 - m_x1) / (numPoints - 1);

            for (var i = 0; i < numPoints; i++)
            {
                var input = m_x1 + (i * interval);
                splineArray[i] = GetSplineValue(input);
            }

            return splineArray;
        }
    }
}
