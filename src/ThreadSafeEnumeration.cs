/*
 * Wraps a sequence so that enumerating it holds a read lock on a ReaderWriterLockSlim supplied by
 * the caller. AsLockedReader returns a lazy enumerable whose GetEnumerator delegates to
 * GetLockedReader. GetLockedReader builds an enumerator that enters the read lock when created and
 * exits it on Dispose. Writers on the same lock wait until every live enumerator is disposed, so
 * callers must dispose it, as foreach does.
 */
using System.Collections;
using System.Collections.Generic;
using System.Threading;

namespace PRIRORA.UtilsLib
{
    public static class ThreadSafeEnumeration
    {
        public static IEnumerable<T> AsLockedReader<T>(this IEnumerable<T> theEnumerable, ReaderWriterLockSlim rwLock)
        {
            PriroraAssert.Assert(theEnumerable != null);
            PriroraAssert.Assert(rwLock != null);

            return new ReaderEnumerable<T>(theEnumerable, rwLock);
        }

        public static IEnumerator<T> GetLockedReader<T>(this IEnumerable<T> theEnumerable, ReaderWriterLockSlim rwLock)
        {
            PriroraAssert.Assert(theEnumerable != null);
            PriroraAssert.Assert(rwLock != null);

            return new ReaderEnumerator<T>(theEnumerable, rwLock);
        }

        private class ReaderEnumerator<T> : IEnumerator<T>
        {
            private readonly IEnumerator<T> m_wrappedEnumerator;
            private readonly ReaderWriterLockSlim m_lock;

            public ReaderEnumerator(IEnumerable<T> theEnumerable, ReaderWriterLockSlim rwLock)
            {
                PriroraAssert.Assert(theEnumerable != null);
                PriroraAssert.Assert(rwLock != null);

                m_lock = rwLock;
                // The read lock is entered before the wrapped enumerator is created, so writers
                // using this lock cannot change the collection while it is obtained.
                m_lock.EnterReadLock();

                m_wrappedEnumerator = theEnumerable.GetEnumerator();
            }

            public void Dispose()
            {
                // The wrapped enumerator is disposed before the lock is released. This must run on
                // the thread that created the enumerator, because read locks belong to the thread
                // that entered them and exiting from another thread throws
                // SynchronizationLockException.
                m_wrappedEnumerator.Dispose();
                m_lock.ExitReadLock();
            }

            public bool MoveNext()
            {
                return m_wrappedEnumerator.MoveNext();
            }

            public void Reset()
            {
                // Reset rewinds the wrapped enumerator and keeps the read lock held.
                m_wrappedEnumerator.Reset();
            }

            public T Current => m_wrappedEnumerator.Current;

            object IEnumerator.Current => Current;
        }

        private class ReaderEnumerable<T> : IEnumerable<T>
        {
            private readonly IEnumerable<T> m_wrappedEnumerable;
            private readonly ReaderWriterLockSlim m_lock;

            public ReaderEnumerable(IEnumerable<T> wrappedEnumerable, ReaderWriterLockSlim rwLock)
            {
                PriroraAssert.Assert(wrappedEnumerable != null);
                PriroraAssert.Assert(rwLock != null);

                m_wrappedEnumerable = wrappedEnumerable;
                m_lock = rwLock;
            }

            public IEnumerator<T> GetEnumerator()
            {
                // Each GetEnumerator call takes its own read lock. Two nested loops over the same
                // wrapper on one thread therefore need a lock created with recursion support, or
                // the inner entry throws LockRecursionException.
                return m_wrappedEnumerable.GetLockedReader(m_lock);
            }

            IEnumerator IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }
        }
    }
}
