/*
 * Keeps one list of records per file event kind, in the order they were stored, and answers
 * queries about the newest record, the oldest record and the merged history. Every member locks
 * the dictionary itself. StoreEvent refuses a record whose sequence number is below the newest one
 * held, so each list stays in ascending sequence order. That ordering is what lets First and Last
 * stand for least and most recent.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.UtilsLib.FileRotate
{
    /// <summary>
    /// History of events of different types in the file.
    /// </summary>
    public sealed class FileEventsLog
    {
        private readonly Dictionary<FileEvent, LinkedList<FileEventRecord>> m_events;
        public FileEventsLog()
        {
            // One empty list is created for every defined FileEvent value, so later indexing by
            // any defined value finds a list instead of throwing.
            m_events = Enum
                .GetValues(typeof(FileEvent))
                .Cast<FileEvent>()
                .ToDictionary(k => k, _ => new LinkedList<FileEventRecord>());
        }

        public FileEventsLog(FileEventsLog eventsLog)
        {
            // The source log's lock is held while copying. The new lists are separate from the
            // source's lists but hold the same record objects.
            lock (eventsLog.m_events)
            {
                m_events = eventsLog.m_events.ToDictionary(pair => pair.Key, pair => new LinkedList<FileEventRecord>(pair.Value));
            }
        }

        public FileEventRecord[] AllEvents
        {
            get
            {
                lock (m_events)
                {
                    // Records of all kinds are merged and sorted by sequence number, which gives
                    // the order in which they were created.
                    return m_events
                            .Values
                            .SelectMany(records => records)
                            .OrderBy(record => record.SequenceNumber)
                            .ToArray();
                }
            }
        }

        public FileEventRecord MostRecentEvent
        {
            get
            {
                lock (m_events)
                {
                    // Takes the tail of each non-empty list and returns the one with the highest
                    // sequence number, or null when no record has been stored at all.
                    return m_events
                            .Values
                            .Select(records => records.Count > 0 ? records.Last : null)
                            .WhereNotNull()
                            .Select(linkedListNode => linkedListNode.Value)
                            .OrderByDescending(record => record.SequenceNumber)
                            .FirstOrDefault();
                }
            }
        }

        public FileEventRecord GetMostRecentRecordOfEvent(FileEvent @event)
        {
            lock (m_events)
            {
                var records = m_events[@event];
                
                if (records.Count == 0)
                {
                    return null;
                }

                return records.Last.Value;
            }
        }

        public FileEventRecord GetLeastRecentRecordOfEvent(FileEvent @event)
        {
            lock (m_events)
            {
                var records = m_events[@event];
                
                if (records.Count == 0)
                {
                    return null;
                }

                return records.First.Value;
            }
        }

        public bool HasEvent(FileEvent fileEvent)
        {
            lock (m_events)
            {
                return m_events[fileEvent].Count > 0;
            }
        }

        /// <summary>
        /// The number of stored records, of every kind.
        /// </summary>
        public int EventCount { get { lock (m_events) return m_events.Values.Sum(records => records.Count); } }

        public void StoreEvent(FileEventRecord newEvent)
        {
            lock (m_events)
            {
                // The lock is reentrant, so reading MostRecentEvent inside it does not block. An
                // equal sequence number passes the check: with a newest number of 7, a record
                // numbered 5 throws, while 7 or 8 is appended.
                var mostRecentEvent = MostRecentEvent;
                if (mostRecentEvent != null && mostRecentEvent.SequenceNumber > newEvent.SequenceNumber)
                {
                    throw new ArgumentException($"Sequence number ({newEvent.SequenceNumber}) of event to be stored is lower than that of last event in the history ({mostRecentEvent.SequenceNumber}).", nameof(newEvent));
                }

                m_events[newEvent.Event].AddLast(newEvent);
            }
        }
    }
}
