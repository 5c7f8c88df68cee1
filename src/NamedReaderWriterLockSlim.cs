/*
 * Wraps ReaderWriterLockSlim so that each read, write and upgradeable-read entry records a name
 * supplied by the caller. An entry that waits more than a second prints who held the lock when its
 * wait began. A separate small lock guards the recorded names, which are read before blocking, set
 * after entry and cleared before exit. GetUsers reports the current names, and Read and Write
 * return disposable tokens that pair each entry with its exit in a using block.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;

namespace PRIRORA.UtilsLib
{
    /// <summary>
    /// An extension of ReaderWriterLockSlim that allows names to be associated with lock operations
    /// </summary>
    public class NamedReaderWriterLockSlim : ReaderWriterLockSlim
    {
        /// <summary>
        /// Guards only the name fields and is never held while waiting on the reader-writer lock
        /// itself.
        /// </summary>
        readonly object m_namesLock = new object();

        /// <summary>
        /// A list because many readers can hold the lock at once. The same name can appear twice,
        /// and removal takes out the first match.
        /// </summary>
        private readonly List<string> m_readers = new List<string>();
        private string m_writer;
        private string m_upgrader;

        /// <summary>
        /// Initializes a new instance of the <see cref="NamedReaderWriterLockSlim"/> class.
        /// </summary>
        /// <param name="recursionPolicy">The recursion policy to apply.</param>
        public NamedReaderWriterLockSlim(LockRecursionPolicy recursionPolicy) : base(recursionPolicy)
        {
        }

        /// <summary>
        /// Returns a description of all the task names currently holding the lock.
        /// </summary>
        /// <returns></returns>
        public string GetUsers()
        {
            var nameBuilder = new StringBuilder("Readers:[");
            lock (m_namesLock)
            {
                nameBuilder.Append(GetReaders());
                nameBuilder.Append("] Writer:\"");
                nameBuilder.Append(m_writer);
                nameBuilder.Append("\" Upgrader:\"");
                nameBuilder.Append(m_upgrader);
                nameBuilder.Append("\"");
            }
            return nameBuilder.ToString();
        }

        /// <summary>
        /// Callers hold m_namesLock. Example: readers "a" and "b" give ` "a" "b" `.
        /// </summary>
        private string GetReaders()
        {
            var readerNameBuilder = new StringBuilder(" ");
            foreach (var name in m_readers)
            {
                readerNameBuilder.Append("\"").Append(name).Append("\" ");
            }
            return readerNameBuilder.ToString();
        }

        /// <summary>
        /// Enters the read lock, identified using a task name
        /// </summary>
        /// <param name="name"></param>
        public void NamedEnterReadLock(string name)
        {
            // The holders are read before blocking so a slow entry can report who held the lock at
            // the start of the wait. The names lock is released before EnterReadLock because the
            // exit methods take it before releasing, so holding it while waiting would deadlock.
            var startTicks = Environment.TickCount;
            string readersStr;
            string writerStr;
            string upgraderStr;
            lock (m_namesLock)
            {
                readersStr = GetReaders();
                writerStr = m_writer;
                upgraderStr = m_upgrader;
            }
            EnterReadLock();
            lock (m_namesLock)
            {
                m_readers.Add(name);
            }
            var endTicks = Environment.TickCount;
            // TickCount differences are in milliseconds, and int subtraction keeps the difference
            // correct across the counter's wrap. Example: a 1500 ms wait is logged.
            if (endTicks - startTicks > 1000)
            {
                Console.WriteLine(@"{0} took {1} to enter read lock. (Readers:[{2}] Writer:""{3}"", Upgrader:""{4}"")", name, endTicks - startTicks, readersStr, writerStr, upgraderStr);
            }
        }

        /// <summary>
        /// Exits the read lock.
        /// </summary>
        /// <param name="name">The name.</param>
        public void NamedExitReadLock(string name)
        {
            // The name is removed while the lock is still held, so GetUsers never lists a reader
            // that has already left.
            lock (m_namesLock)
            {
                m_readers.Remove(name);
            }
            ExitReadLock();
        }

        /// <summary>
        /// Enters the write lock.
        /// </summary>
        /// <param name="name">The name.</param>
        public void NamedEnterWriteLock(string name)
        {
            var startTicks = Environment.TickCount;
            string readersStr;
            string writerStr;
            string upgraderStr;
            lock (m_namesLock)
            {
                readersStr = GetReaders();
                writerStr = m_writer;
                upgraderStr = m_upgrader;
            }
            EnterWriteLock();
            lock (m_namesLock)
            {
                m_writer = name;
            }
            var endTicks = Environment.TickCount;
            if (endTicks - startTicks > 1000)
            {
                Console.WriteLine(@"{0} took {1} to enter write lock. (Readers:[{2}] Writer:""{3}"", Upgrader:""{4}"")", name, endTicks - startTicks, readersStr, writerStr, upgraderStr);
            }
        }

        /// <summary>
        /// Exits the write lock.
        /// </summary>
        public void NamedExitWriteLock()
        {
            // Cleared before ExitWriteLock. The other order would let the next writer enter and
            // record its name, which this null would then erase.
            lock (m_namesLock)
            {
                m_writer = null;
            }
            ExitWriteLock();
        }

        /// <summary>
        /// Enters the upgradeable read lock.
        /// </summary>
        /// <param name="name">The name.</param>
        public void NamedEnterUpgradeableReadLock(string name)
        {
            var startTicks = Environment.TickCount;
            string readersStr;
            string writerStr;
            string upgraderStr;
            lock (m_namesLock)
            {
                readersStr = GetReaders();
                writerStr = m_writer;
                upgraderStr = m_upgrader;
            }
            EnterUpgradeableReadLock();
            lock (m_namesLock)
            {
                m_upgrader = name;
            }
            var endTicks = Environment.TickCount;
            if (endTicks - startTicks > 1000)
            {
                Console.WriteLine(@"{0} took {1} to enter upgradeable read lock.(Readers:[{2}] Writer:""{3}"", Upgrader:""{4}"")", name, endTicks - startTicks, readersStr, writerStr, upgraderStr);
            }
        }

        /// <summary>
        /// Exits the upgradeable read lock.
        /// </summary>
        public void NamedExitUpgradeableReadLock()
        {
            // Cleared before exit for the same reason as the writer name.
            lock (m_namesLock)
            {
                m_upgrader = null;
            }
            ExitUpgradeableReadLock();
        }

        /// <summary>
        /// Enters the lock in its constructor and exits it once on the first Dispose. Later Dispose
        /// calls do nothing because m_sync is nulled.
        /// </summary>
        private sealed class ReadLockToken : IDisposable
        {
            private NamedReaderWriterLockSlim m_sync;
            /// <summary>
            /// The name is kept because the reader exit removes the entry by name. The write token
            /// keeps no name because its exit needs none.
            /// </summary>
            private readonly string m_name;

            public ReadLockToken(NamedReaderWriterLockSlim sync, string name)
            {
                m_sync = sync;
                m_name = name;
                m_sync.NamedEnterReadLock(m_name);
            }

            public void Dispose()
            {
                if (m_sync != null)
                {
                    m_sync.NamedExitReadLock(m_name);
                    m_sync = null;
                }
            }
        }

        private sealed class WriteLockToken : IDisposable
        {
            private NamedReaderWriterLockSlim m_sync;

            public WriteLockToken(NamedReaderWriterLockSlim sync, string name)
            {
                m_sync = sync;
                m_sync.NamedEnterWriteLock(name);
            }

            public void Dispose()
            {
                if (m_sync != null)
                {
                    m_sync.NamedExitWriteLock();
                    m_sync = null;
                }
            }
        }

        /// <summary>
        /// Reads the specified name.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns></returns>
        public IDisposable Read(string name)
        {
            // The lock is held until the token is disposed. ReaderWriterLockSlim requires the exit
            // to happen on the thread that entered.
            return new ReadLockToken(this, name);
        }

        /// <summary>
        /// Writes the specified name.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns></returns>
        public IDisposable Write(string name)
        {
            return new WriteLockToken(this, name);
        }
    }
}
