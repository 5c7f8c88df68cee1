/*
 * Tracks which sequence number one rotation slot holds, together with that slot's event history,
 * and derives from the history whether the slot's file counts as corrupt. The rotator and the read
 * and write operations update the number and log events. Copies made through the copy constructor
 * get their own event lists.
 */
using System;
using System.Globalization;

namespace PRIRORA.UtilsLib.FileRotate
{
    /// <summary>
    /// Encapsulates the current sequence number and associated file events for a rotated file.
    /// </summary>
    public sealed class RotatedFileStatus
    {
        private readonly System.Diagnostics.TraceSource m_traceSource;

        public RotatedFileStatus(System.Diagnostics.TraceSource traceSource)
        {
            m_traceSource = traceSource;
            EventsLog = new FileEventsLog();
        }

        public RotatedFileStatus(RotatedFileStatus other)
        {
            m_traceSource = other.m_traceSource;
            EventsLog = new FileEventsLog(other.EventsLog);
            CurrentSequenceNumber = other.CurrentSequenceNumber;
        }

        public ulong? CurrentSequenceNumber { get; private set; }

        internal void UpdateSequenceNumber(ulong? value)
        {
            m_traceSource?.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0,
                                     $"Replacing sequence number {CurrentSequenceNumber?.ToString(CultureInfo.InvariantCulture) ?? "<unset>"} with {value?.ToString(CultureInfo.InvariantCulture) ?? "<unset>"}.");
            CurrentSequenceNumber = value;
        }

        public FileEventsLog EventsLog { get; }

        public bool IsCorrupt
        {
            get
            {
                if (!CurrentSequenceNumber.HasValue)
                {
                    // wait until we have a sequence number
                    return false;
                }

                // Only a failed read can mark a file corrupt. A later successful read does not
                // clear the mark, but a later successful write does.
                var mostRecentReadEvent = EventsLog.GetMostRecentRecordOfEvent(FileEvent.FailedRead);
                if (mostRecentReadEvent == null)
                {
                    return false;
                }

                var mostRecentWriteEvent = EventsLog.GetMostRecentRecordOfEvent(FileEvent.SuccessfulWrite);
                if (mostRecentWriteEvent == null)
                {
                    return true;
                }
                else
                {
                    // For example, a successful write numbered 10 followed by a failed read
                    // numbered 12 is corrupt; a further successful write numbered 15 clears it.
                    return mostRecentWriteEvent.SequenceNumber < mostRecentReadEvent.SequenceNumber;
                }
            }
        }

        public bool LogEventNow(FileEvent fileEvent, string filePath)
        {
            // Always returns true. StoreEvent throws if a record created later than this one has
            // already been stored.
            EventsLog.StoreEvent(new FileEventRecord(filePath, fileEvent, DateTime.Now));
            return true;
        }
    }
}
