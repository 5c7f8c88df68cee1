using System;
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.UtilsLib
{
    /// <summary>
    /// Combines the progress that each part of an operation reports under its own priority into
    /// one figure.
    /// </summary>
    public class ProgressCombiner
    {
        private readonly object m_lock = new object();

        /// <summary>
        /// Progress of each part, from 0 to 1, kept in priority order.
        /// </summary>
        private readonly SortedDictionary<int, double> m_progressByPriority = new SortedDictionary<int, double>();

        /// <summary>
        /// Raised by UpdateProgress with the combined progress.
        /// </summary>
        public event EventHandler<double> ProgressUpdated;

        /// <summary>
        /// Records the progress, from 0 to 1, of the part with the given priority.
        /// </summary>
        public void SetProgress(int priority, double progress)
        {
            lock (m_lock)
            {
                m_progressByPriority[priority] = progress;
            }
        }

        /// <summary>
        /// Raises ProgressUpdated once with the mean progress of the parts, or 1 when no part has
        /// reported. The event is raised outside the lock.
        /// </summary>
        public void UpdateProgress()
        {
            double progress;
            lock (m_lock)
            {
                progress = m_progressByPriority.Count == 0 ? 1.0 : m_progressByPriority.Values.Average();
            }

            ProgressUpdated?.Invoke(this, progress);
        }
    }
}
