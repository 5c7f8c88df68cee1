using System;
using System.Collections.Generic;

namespace PRIRORA.UtilsLib
    {
    public class DoubleEqualityComparer : IEqualityComparer<double>
        {
        private readonly double      m_comparisonThreshold;

        public DoubleEqualityComparer(double threshold)
            {
            m_comparisonThreshold = threshold;
            }

        public bool Equals(double x, double y)
            {
            // Equal within the threshold, inclusive: with 0.5, 2.0 and 2.5 match but 2.0 and 2.6
            // do not. NaN never matches.
            return Math.Abs(x - y) <= m_comparisonThreshold;
            }

        public int GetHashCode(double obj)
            {
            // Values within the threshold must hash alike, and that chains across any range, so
            // every value shares one hash code.
            return 0;
            }
        }
    }
