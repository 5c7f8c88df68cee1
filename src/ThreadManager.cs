using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace PRIRORA.UtilsLib
{
    public static class ThreadManager
    {
        /// <summary>
        ///     Dictionary for tracking known threads, guarded by a lock on itself.
        /// </summary>
        private static readonly Dictionary<int, ThreadInfo> s_threads = new Dictionary<int, ThreadInfo>();

        /// <summary>
        /// The timer purges dead threads every 10 seconds, starting 10 seconds after the first use
        /// of the class. The static field keeps the timer from being garbage collected.
        /// </summary>
        private static readonly Timer s_timer = new Timer(_ => RemoveStoppedThreads(), null, 10000, 10000);

        public static event EventHandler<ThreadInfo> ThreadRegistered;

        public static event EventHandler<ThreadInfo> ThreadUnregistered;

        /// <summary>
        ///     Purge dead threads every time the timer expires. Use care to prevent dead lock on the dictionary lock
        ///     while firing an event with the lock posted. The fired event could be one that will depend on the dictionary
        ///     and hence lead to deadlock.
        /// </summary>
        private static void RemoveStoppedThreads()
        {
            try
            {
                // The timer callback runs on a pool thread, which therefore registers itself with
                // this name while it runs.
                AddAndSetDebugName("RemoveStoppedThreads");

                // Threads removed under the lock are collected here and raised to subscribers after the lock is released.
                var deletedThreads = new List<ThreadInfo>();

                lock (s_threads)
                {
                    // ToList takes a snapshot so the dictionary can be modified inside the loop.
                    foreach (var t in s_threads.Where(p => !p.Value.ManagedThread.IsAlive).ToList())
                    {
                        s_threads.Remove(t.Key);
                        deletedThreads.Add(t.Value);
                    }
                }

                // Events are raised outside the lock, so handlers that call back into
                // ThreadManager cannot deadlock on s_threads.
                foreach (var t in deletedThreads)
                {
                    OnThreadUnregistered(t);
                }
            }
            catch (Exception)
            {
                if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                {
                    throw;
                }
            }
            finally
            {
                ClearDebugName();
            }
        }

        /// <summary>
        ///     Add a thread reference. Note the thread's managed thread id will not persist, it is only used during
        ///     creation of the dictionary key.
        /// </summary>
        /// <param name="thread"></param>
        public static void Add(Thread thread)
        {
            ThreadInfo replaced = null;
            lock (s_threads)
            {
                // A live thread's id cannot collide. An entry for the same thread is kept; an entry
                // for a dead thread whose id was reused is replaced, and unregistered below.
                var id = thread.ManagedThreadId;
                if (!s_threads.TryGetValue(id, out var existing) || existing.ManagedThread != thread)
                {
                    //don't know if this thread has been registered before.
                    replaced = existing;
                    s_threads[id] = new ThreadInfo { ManagedThread = thread, DebugName = "", RaisedRegistered = false };
                }
            }

            if (replaced != null)
            {
                OnThreadUnregistered(replaced);
            }
        }

        /// <summary>
        /// This registers the calling thread. The registration event is raised outside the lock and
        /// retried on later calls while there are no subscribers. The RaisedRegistered flag is not
        /// synchronized, so concurrent callers could raise the event twice.
        /// </summary>
        public static void Add(string debugName = null)
        {
            ThreadInfo info;
            ThreadInfo replaced = null;
            lock (s_threads)
            {
                var id = Thread.CurrentThread.ManagedThreadId;
                // An entry left by a dead thread whose id was reused is replaced, and unregistered
                // below.
                if (!s_threads.TryGetValue(id, out info) || info.ManagedThread != Thread.CurrentThread)
                {
                    replaced = info;
                    info = new ThreadInfo
                    {
                        ManagedThread = Thread.CurrentThread,
                        DebugName = debugName,
                        RaisedRegistered = false
                    };

                    s_threads[id] = info;
                }
                else
                {
                    // A null name is stored as null, replacing the current name.
                    info.DebugName = debugName;
                }
            }

            if (replaced != null)
            {
                OnThreadUnregistered(replaced);
            }

            if (!info.RaisedRegistered)
            {
                info.RaisedRegistered = OnThreadRegistered(info);
            }
        }

        public static void AddAndSetDebugName(string debugName)
        {
            Add(debugName);
        }

        public static void ClearDebugName()
        {
            lock (s_threads)
            {
                var id = Thread.CurrentThread.ManagedThreadId;
                ThreadInfo info;
                if (s_threads.TryGetValue(id, out info))
                {
                    // The name being cleared is kept in LastDebugName so it stays visible after
                    // the work ends.
                    info.LastDebugName = info.DebugName;
                    info.DebugName = null;
                }
            }
        }

        /// <summary>
        ///     Returns a copy of the dictionary values as a list.  Values contained in the list may no longer exist,
        ///     and their thread may have safely terminated.
        /// </summary>
        public static List<ThreadInfo> GetThreads()
        {
            lock (s_threads)
            {
                // The list is a copy, but its ThreadInfo objects are shared and are still updated
                // by other threads.
                return s_threads.Values.ToList();
            }
        }

        private static bool OnThreadRegistered(ThreadInfo threadInfo)
        {
            // The event is read once, so true means a handler has run.
            var threadRegistered = ThreadRegistered;
            if (threadRegistered != null)
            {
                threadRegistered.Invoke(null, threadInfo);

                return true;
            }

            //Generally the subscription model relies on 'all or no subscribers' before writing events.
            //But if there are no subscribers, return false so we will raise events later.
            return false;
        }

        private static void OnThreadUnregistered(ThreadInfo threadInfo)
        {
            ThreadUnregistered?.Invoke(null, threadInfo);
        }

        /// <summary>
        ///     Caches a thread reference with its debug names. This is necessary because a managed thread id is not
        ///     persistent, it is a key that may be reused after a thread is terminated.
        /// </summary>
        public class ThreadInfo
        {
            public Thread ManagedThread { get; set; }

            public string DebugName { get; set; }

            public string LastDebugName { get; set; }

            public bool RaisedRegistered { get; set; }
        }
    }
}
