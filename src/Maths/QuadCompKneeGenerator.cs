/*
 * Evaluates x + (S - 1)(x - T + W/2)² / (2W), with S, T and W fixed at construction.
 */
using System;

namespace PRIRORA.UtilsLib.Maths
{
    public class QuadCompKneeGenerator
    {
        private readonly double m_S;
        private readonly double m_T;
        private readonly double m_W;

        public QuadCompKneeGenerator(double S, double T, double W)
        {
            m_S = S;
            m_T = T;
            m_W = W;
        }

        public double GetQuadCompKneeValue(double x)
        {
            // W must be nonzero. For example, S 0.5, T -20, W 10 and x -20 give -20 + (-0.5 * 25 /
            // 20) = -20.625.
            return x + (m_S - 1.0) * Math.Pow(x - m_T + (m_W / 2.0), 2.0) / (2.0 * m_W);
        }
    }
}
