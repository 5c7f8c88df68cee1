/*
 * Orders rotated file statuses for the rotator's read and write choices. Reading takes numbered
 * files newest first. Writing takes free slots, then corrupt ones, then valid files from the
 * oldest number up. A third ordering ranks statuses by their last successful read. All three are
 * lazy, so IsCorrupt and the event logs are consulted when the result is enumerated, not when the
 * method is called.
 */
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.UtilsLib.FileRotate
{
    public static class FileStatusExtensions
    {
        public static IEnumerable<RotatedFileStatus> OrderByDescendingSequenceNumber(this IEnumerable<RotatedFileStatus> fileStatuses)
        {
            // Statuses without a sequence number have no file to read, so they are dropped here.
            return fileStatuses.Where(fileStatus => fileStatus.CurrentSequenceNumber.HasValue)
                               .OrderByDescending(fileStatus => fileStatus.CurrentSequenceNumber.Value);
        }

        /// <summary>
        /// Prefers files with no sequence number (which are free for use), then corrupt files, then valid files
        /// from the lowest sequence number to the highest.
        /// </summary>
        public static IEnumerable<RotatedFileStatus> OrderByPreferenceForWriting(this IEnumerable<RotatedFileStatus> fileStatuses)
        {
            // The grouping runs on the first MoveNext of the result, not when the method is
            // called.
            var fileStatusesGroupings = fileStatuses
                                            .GroupBy(fileStatus => fileStatus.CurrentSequenceNumber.HasValue)
                                            .ToArray();
            // Unknown files first.
            var unknownFileStatuses = fileStatusesGroupings.FirstOrDefault(g => g.Key == false);
            if (unknownFileStatuses != null)
            {
                foreach (var fileStatus in unknownFileStatuses)
                {
                    yield return fileStatus;
                }
            }

            var knownFileStatuses = fileStatusesGroupings.FirstOrDefault(g => g.Key == true);
            // Corrupt statuses file next
            if (knownFileStatuses == null)
            {
                // With no numbered status at all, only the free slots are produced.
                yield break;
            }
            
            var knownFileStatusesGroupings = knownFileStatuses
                                                .GroupBy(fileStatus => fileStatus.IsCorrupt)
                                                .ToArray();
            // Corrupt statuses keep their input order; only the valid ones are sorted.
            var corruptFileStatuses = knownFileStatusesGroupings.FirstOrDefault(g => g.Key == true);
            if (corruptFileStatuses != null)
            {
                foreach (var fileStatus in corruptFileStatuses)
                {
                    yield return fileStatus;
                }
            }

            // The rest.
            var validFileStatuses = knownFileStatusesGroupings.FirstOrDefault(g => g.Key == false);
            if (validFileStatuses == null)
            {
                yield break;
            }
            
            // Worked case: statuses holding no number, 5 (corrupt), 3 and 7 yield no number, 5, 3,
            // 7, so a write goes to the empty slot. With no empty or corrupt slot, the write goes
            // to the lowest-numbered valid file.
            foreach (var fileStatus in validFileStatuses.OrderBy(fs => fs.CurrentSequenceNumber.Value))
            {
                yield return fileStatus;
            }
        }
        
        /// <summary>
        /// Orders statuses by their latest successful read, least recent first. Statuses never read
        /// successfully are left out entirely.
        /// </summary>
        public static IEnumerable<RotatedFileStatus> OrderByLeastRecentlyRead(this IEnumerable<RotatedFileStatus> fileStatuses)
            => fileStatuses.Select(fs => new {fs, readEvent = fs.EventsLog.GetMostRecentRecordOfEvent(FileEvent.SuccessfulRead)})
                           .Where(pair => pair.readEvent != null)
                           .OrderBy(pair => pair.readEvent.SequenceNumber)
                           .Select(pair => pair.fs);
    }
}
