/*
 * Wraps one file event with its path, a timestamp and a sequence number taken from a process-wide
 * counter, so records made anywhere in the process can be put in creation order by comparing
 * sequence numbers.
 */
using System;
using System.Linq;
using System.Text;

namespace PRIRORA.UtilsLib.FileRotate
{
    /// <summary>
    /// Event with associated meta data.
    /// </summary>
    public class FileEventRecord
    {
        public FileEventRecord(string filePath, FileEvent @event, DateTime? time = null)
        {
            PriroraAssert.Assert(filePath != null);
            FilePath = filePath;
            Event = @event;
            SequenceNumber = NextSequenceNumber;
            Time = time ?? DateTime.Now;
        }

        /// <summary>
        /// Shared by every instance; the first record created gets 1.
        /// </summary>
        private static uint s_sequenceNumberSeed = 1;

        private static readonly object s_lock = new object();

        public uint SequenceNumber { get; }

        public string FilePath { get; }

        public FileEvent Event { get; }
        
        public DateTime Time { get; }

        public override string ToString() => new StringBuilder().Append(Event).Append(" ").Append("[seq: ").Append(SequenceNumber).Append("]").Append("[").Append(FilePath).Append("]").Append("[").Append(Time).Append("]").ToString();

        private static uint NextSequenceNumber
        {
            // Post-increment under the lock, so records built concurrently never get the same
            // number.
            get { lock (s_lock) return s_sequenceNumberSeed++; }
        }
    }
}
