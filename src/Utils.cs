using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Management;
using System.Threading;

namespace PRIRORA.UtilsLib
{
    #region Utility classes related to the Multi-Threaded Synchronization Library (MTSL)

    /// <summary>
    ///     Provides an extension method, Read, that can be used on a ReaderWriterLockSlim to acquire a read lock.
    /// </summary>
    public static class ReaderWriterLockSlimExtensions
    {
        /// <summary>
        ///     Acquires a read lock on the provided ReaderWriterLockSlim.
        /// </summary>
        /// <param name="readerWriterLockSlim">ReaderWriterLockSlim object on which read lock is acquired.</param>
        /// <param name="name">
        ///     (optional, diagnostics only) Name of the lock, useful for profiling but not needed in general
        ///     use.
        /// </param>
        /// <returns></returns>
        public static IDisposable Read(this ReaderWriterLockSlim readerWriterLockSlim, string name = null)
        {
            // The name argument is accepted but never used; the lock is entered inside the token
            // constructor, so the caller must dispose the returned token exactly once on the same
            // thread, typically through a using block.
            return new ReadLockToken(readerWriterLockSlim);
        }

        /// <summary>
        ///     Acquires a write lock on the provided ReaderWriterLockSlim.
        /// </summary>
        /// <param name="readerWriterLockSlim">ReaderWriterLockSlim object on which write lock is acquired.</param>
        /// <param name="name">
        ///     (optional, diagnostics only) Name of the lock, useful for profiling but not needed in general
        ///     use.
        /// </param>
        /// <returns></returns>
        public static IDisposable Write(this ReaderWriterLockSlim readerWriterLockSlim, string name = null)
        {
            // As with Read, the name is ignored and the write lock is held until the returned
            // token is disposed.
            return new WriteLockToken(readerWriterLockSlim);
        }

        /// <summary>
        ///     Lock token class for read locks.
        /// </summary>
        private sealed class ReadLockToken : IDisposable
        {
            private readonly ReaderWriterLockSlim m_sync;

            public ReadLockToken(ReaderWriterLockSlim sync)
            {
                m_sync = sync;
                sync.EnterReadLock();
            }

            /// <summary>
            /// Disposing twice calls ExitReadLock twice, which throws SynchronizationLockException
            /// once the lock is no longer held.
            /// </summary>
            public void Dispose()
            {
                m_sync.ExitReadLock();
            }
        }

        /// <summary>
        ///     Lock token class for write locks.
        /// </summary>
        private sealed class WriteLockToken : IDisposable
        {
            private readonly ReaderWriterLockSlim m_sync;

            public WriteLockToken(ReaderWriterLockSlim sync)
            {
                m_sync = sync;
                sync.EnterWriteLock();
            }

            public void Dispose()
            {
                m_sync.ExitWriteLock();
            }
        }
    }

    /// <summary>
    ///     This is a read-only container class for use with MTSL (Multi Thread Synchronization Library).  To be thread-safe
    ///     and therefore eligible for use in the MTSL, a collection must be enumerable without locking.  The MTSL allows you
    ///     to safely modify immutable collections (such as this one) without acquiring a lock as required with the generic
    ///     MTSL containers. This simpler container is a substantial performance advantage and great for const collections
    ///     initialized at load-time.
    /// </summary>
    public sealed class ReadOnlyDistinctCollection<T> : ICollection<T>
    {
        private readonly T[] m_data;

        /// <summary>
        ///     Constructor requires an IEnumerable, which it copies to create an internal array of values - so the source
        ///     sequence is released once the constructor runs.
        ///     It will throw an exception unless the source IEnumerable enumerates a distinct set of values.
        /// </summary>
        public ReadOnlyDistinctCollection(IEnumerable<T> values)
        {
            // The copy is taken first, so a lazy or one-shot sequence is enumerated only once and
            // later changes to the source are not seen.
            m_data = values.ToArray();

            // Duplicates are detected with the default equality comparer for T; for example {1, 2,
            // 2} gives three values but two distinct, so it throws. An empty sequence is accepted.
            if (m_data.Distinct().Count() != m_data.Length)
            {
                throw new ArgumentException("Values must be distinct.");
            }
        }

        public IEnumerator<T> GetEnumerator()
        {
            // The cast selects the array's generic enumerator rather than the non-generic
            // Array.GetEnumerator.
            return ((IEnumerable<T>)m_data).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public bool Contains(T item)
        {
            return ((ICollection<T>)m_data).Contains(item);
        }

        /// <summary>
        /// Copying into the caller's array cannot change the internal array, so the collection
        /// stays read-only.
        /// </summary>
        public void CopyTo(T[] array, int arrayIndex)
        {
            ((ICollection<T>)m_data).CopyTo(array, arrayIndex);
        }

        public int Count => m_data.Length;

        public bool IsReadOnly => true;

        /// <summary>
        /// Mutators are implemented explicitly so they are hidden on the concrete type, and they
        /// throw if reached through ICollection&lt;T&gt;.
        /// </summary>
        void ICollection<T>.Add(T item)
        {
            throw new NotSupportedException();
        }

        void ICollection<T>.Clear()
        {
            throw new NotSupportedException();
        }

        bool ICollection<T>.Remove(T item)
        {
            throw new NotSupportedException();
        }
    }

    #endregion

    /// <summary>
    ///     This is a ring buffer container class that has a max size. Each timeswatch can have one of these for capturing
    ///     individual timing values. It is an enumerable container but not threadsafe so
    ///     for now only individual stopwatch timings, which occur in separate threads, should be used.
    /// </summary>
    /// <typeparam name="T">The buffer element type.</typeparam>
    public class RingBuffer<T> : IEnumerable<T>
    {
        /// <summary>
        ///     Ctor
        /// </summary>
        /// <param name="maxSize">Max size of queue, after which oldest values are removed in favor of the newest.</param>
        public RingBuffer(int maxSize)
        {
            // MaxSize is never validated. With a value of zero, the first Write dequeues from an
            // empty queue and throws. A negative value makes the Queue constructor throw.
            MaxSize = maxSize;
            Queue = new Queue<T>(MaxSize);
        }

        private int MaxSize { get; }

        private Queue<T> Queue { get; }

        /// <summary>
        ///     Size of buffer.
        /// </summary>
        public int Count => Queue.Count;

        /// <summary>
        ///     Add an item to the queue.
        /// </summary>
        /// <param name="value"></param>
        public void Write(T value)
        {
            // Evicting the oldest item before enqueueing keeps Count at or below MaxSize. For
            // example, with MaxSize 3, writing 1, 2, 3, 4 leaves 2, 3, 4.
            if (Queue.Count == MaxSize)
            {
                Read();
            }

            Queue.Enqueue(value);
        }

        /// <summary>
        ///     Remove the oldest item from the queue.
        /// </summary>
        /// <returns></returns>
        public T Read()
        {
            // Throws InvalidOperationException when the buffer is empty, as does Peek.
            return Queue.Dequeue();
        }

        /// <summary>
        ///     Return a reference to the oldest item.
        /// </summary>
        /// <returns></returns>
        public T Peek()
        {
            return Queue.Peek();
        }

        /// <summary>
        ///     Clear the queue.
        /// </summary>
        public void Clear()
        {
            Queue.Clear();
        }

        /// <summary>
        ///     Required for IEnumerable interface.
        /// </summary>
        /// <returns></returns>
        public IEnumerator<T> GetEnumerator()
        {
            // Enumeration runs oldest to newest; a Write during enumeration invalidates the
            // enumerator.
            return Queue.GetEnumerator();
        }

        /// <summary>
        ///     Required for IEnumerable interface.
        /// </summary>
        /// <returns></returns>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    ///     Base class for classes that run threads for asynchronous operations.
    /// </summary>
    public abstract class RunableThread : IDisposable
    {
        /// <summary>
        /// Runs on the background thread. Implementations should watch StopEvent and return
        /// promptly, because StopRunning waits only 2 seconds.
        /// </summary>
        protected abstract void OnRun();

        private Thread m_thread;
        private readonly ManualResetEvent m_stopEvent = new ManualResetEvent(false);

        protected RunableThread()
        {
        }

        protected ManualResetEvent StopEvent => m_stopEvent;

        public bool IsRunning => m_thread != null && m_thread.IsAlive;

        /// <summary>
        ///     Implementers should call this from their start methods. It stops a running thread first and then starts
        ///     a new background thread.
        /// </summary>
        public virtual void StartRunning(string threadName)
        {
            if (IsRunning)
            {
                StopRunning();
            }

            // A background thread does not keep the process alive, so an OnRun that never returns
            // will not block shutdown.
            m_thread = new Thread(OnRun) { IsBackground = true, Name = threadName };

            // The event is reset before the thread starts, so a Set left over from an earlier
            // StopRunning cannot stop the new thread immediately.
            m_stopEvent.Reset();

            m_thread.Start();
            // The thread is registered by Thread object; ThreadManager raises no registration
            // event here, only when the thread itself calls Add with a name.
            ThreadManager.Add(m_thread);

            // Wait for the thread to have started. An OnRun that has already returned counts as
            // started, so the loop cannot keep spinning.
            while ((m_thread.ThreadState & System.Threading.ThreadState.Unstarted) != 0)
            {
                Thread.Sleep(1);
            }
        }

        /// <summary>
        ///     Implementers should call this from their stop methods. It signals the stop event and waits for the thread.
        /// </summary>
        public virtual void StopRunning()
        {
            if (IsRunning)
            {
                m_stopEvent.Set();
                // Join waits at most 2000 ms and the result is ignored. The reference is dropped
                // even if the thread is still running, so IsRunning reports false while it may
                // still be executing.
                m_thread.Join(2000);
                m_thread = null;
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Only the event is disposed; Dispose does not call StopRunning, so a running
                // thread must be stopped first or its StopEvent will be unusable.
                m_stopEvent.Dispose();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }

    /// <summary>
    ///     A class to manage the registered service management interface.
    /// </summary>
    public static class ServiceManager
    {
        private static IProvidesServiceManagement s_serviceManagementProvider;

        public static IProvidesServiceManagement ServiceManagement
        {
            get
            {
                // Assert only logs and does not throw, so an unset provider is returned as null
                // after the message.
                PriroraAssert.Assert(s_serviceManagementProvider != null,
                    "You must set a service management provider if you want to use service management.");
                return s_serviceManagementProvider;
            }
        }

        public static void SetServiceManagementProvider(IProvidesServiceManagement serviceManagementProvider)
        {
            // A second call logs an assert failure but still replaces the provider.
            PriroraAssert.Assert(s_serviceManagementProvider == null, "A service management provider is already set.");
            s_serviceManagementProvider = serviceManagementProvider;
        }
    }

    /// <summary>
    ///     Template for a 'singleton-like' object.
    ///     In a true singleton you must protect the constructor from use by derived classes,
    ///     to do this you need a private singleton. You can still inherit from this class,
    ///     the constructor only asserts that a single object is created.
    /// </summary>
    [Serializable]
    public class Singleton<T> where T : new()
    {
        /// <summary>
        /// The nested class delays creating T until Instance is first read, and the CLR makes that
        /// initialization thread-safe.
        /// </summary>
        [Serializable]
        private class Nested
        {
            public static readonly T instance = new T();

            /// <summary>
            /// An explicit static constructor removes beforefieldinit, so the instance is created
            /// on first access rather than at an earlier point chosen by the runtime.
            /// </summary>
            static Nested()
            {
            }
        }

        public Singleton()
        {
            // The counter is per closed generic type and is not incremented atomically. A second
            // construction only logs an assert failure; it is not prevented.
            s_numObjects++;
            PriroraAssert.Assert(s_numObjects == 1);
        }

        public static T Instance => Nested.instance;

        private static int s_numObjects;
    }

    #region Debug assert helpers

    /// <summary>
    ///     The PriroraAssert class provides an Assert method that is appropriate for debug and release builds.
    /// </summary>
    public static class PriroraAssert
    {
        /// <summary>
        ///     Registers a TraceSource for use by Assert methods.  If no TraceSource is registered, the
        ///     Console is used instead.
        /// </summary>
        public static void RegisterTraceSource(TraceSource traceSource)
        {
            // Re-registering only logs an assert failure; the new source still replaces the old
            // one.
            Assert(s_traceSource == null, "Assert TraceSource already set.");

            s_traceSource = traceSource;
        }

        /// <summary>
        /// Calls to these methods, including evaluation of their arguments, are removed from
        /// callers compiled without DEBUG.
        /// </summary>
        [Conditional("DEBUG")]
        public static void DebugOnlyAssert(bool condition)
        {
            Assert(condition);
        }

        [Conditional("DEBUG")]
        public static void DebugOnlyAssert(bool condition, string message)
        {
            Assert(condition, message);
        }

        [Conditional("DEBUG")]
        public static void DebugOnlyFail(string message)
        {
            Assert(false, message);
        }

        public static void Fail(string message)
        {
            Assert(false, message);
        }

        public static void Assert(bool condition)
        {
            Assert(condition, null);
        }

        /// <summary>
        /// Assert never throws or stops execution. A failure is only written, with the current
        /// stack trace, to the registered TraceSource or otherwise the console.
        /// </summary>
        public static void Assert(bool condition, string message)
        {
            var hasMessage = !string.IsNullOrEmpty(message);

            if (!condition)
            {
                var output = "Assert failure";

                if (hasMessage)
                {
                    output += ": " + message;
                }

                output += Environment.NewLine + Environment.StackTrace;

                if (s_traceSource != null)
                {
                    s_traceSource.TraceEvent(TraceEventType.Error, 0, output);
                }
                else
                {
                    Console.WriteLine(output);
                }
            }
        }

        /// <summary>
        /// Throws on null inputs; for an empty sequence it returns true, following Enumerable.All.
        /// </summary>
        public static bool ForAll<T>(IEnumerable<T> enumerable, Func<T, bool> predicate)
        {
            if (enumerable == null)
            {
                throw new ArgumentNullException(nameof(enumerable));
            }

            if (predicate == null)
            {
                throw new ArgumentNullException(nameof(predicate));
            }

            return enumerable.All(predicate);
        }

        /// <summary>
        /// For an empty sequence this returns false, following Enumerable.Any.
        /// </summary>
        public static bool ForAny<T>(IEnumerable<T> enumerable, Func<T, bool> predicate)
        {
            if (enumerable == null)
            {
                throw new ArgumentNullException(nameof(enumerable));
            }

            if (predicate == null)
            {
                throw new ArgumentNullException(nameof(predicate));
            }

            return enumerable.Any(predicate);
        }

        public static bool Any<T>(IEnumerable<T> enumerable)
        {
            if (enumerable == null)
            {
                throw new ArgumentNullException(nameof(enumerable));
            }

            return enumerable.Any();
        }

        private static TraceSource s_traceSource;
    }

    #endregion

    #region Classes for collecting statistics on performance counters

    /// <summary>
    ///     The MaxMinReservoirProfilingStopwatch extends the ReservoirProfilingStopwatch to collect and
    ///     report Max and Min values.
    /// </summary>
    public class MaxMinReservoirProfilingStopwatch : ReservoirProfilingStopwatch
    {
        /// <summary>
        /// The sentinels mean that, before any reading, Min reports long.MaxValue ticks and Max
        /// reports long.MinValue ticks converted to milliseconds; Reset restores them.
        /// </summary>
        private long m_minIntervalTime = long.MaxValue;
        private long m_maxIntervalTime = long.MinValue;

        public MaxMinReservoirProfilingStopwatch(string name, int reservoirSize = 10000) : base(name, reservoirSize)
        {
        }

        public override void Reset()
        {
            base.Reset();
            m_minIntervalTime = long.MaxValue;
            m_maxIntervalTime = long.MinValue;
        }

        public float MaxIntervalTime => StopwatchHelperFunctions.TimestampTicksToMilliseconds(m_maxIntervalTime);

        public float MinIntervalTime => StopwatchHelperFunctions.TimestampTicksToMilliseconds(m_minIntervalTime);

        /// <summary>
        /// Min and Max cover every reading ever added, not only the ones kept in the reservoir.
        /// </summary>
        public override void AddReading(long elapsedTicks)
        {
            base.AddReading(elapsedTicks);

            if (elapsedTicks < m_minIntervalTime)
            {
                m_minIntervalTime = elapsedTicks;
            }

            if (elapsedTicks > m_maxIntervalTime)
            {
                m_maxIntervalTime = elapsedTicks;
            }
        }

        public override void Show(string preamble = null)
        {
            base.Show(preamble);
            Console.WriteLine("{0}  Min: {1} Max: {2}", preamble, MinIntervalTime, MaxIntervalTime);
        }
    }

    /// <summary>
    ///     The ProfilingStopwatch class defines methods and properties that can be used to gather profiling information.
    ///     See classes that derive from this class for more details about their respective implementations.
    /// </summary>
    public abstract class ProfilingStopwatch
    {
        /// <summary>
        ///     Constructor takes a unique name for the stopwatch.  Profiling stopwatches will create a static member list,
        ///     and automatically add themselves at construction and remove themselves from the list if they go out of scope.
        /// </summary>
        /// <param name="name"></param>
        protected ProfilingStopwatch(string name)
        {
            // Duplicate names get a numeric suffix: a second "Load" becomes "Load1" and a third
            // "Load2". The suffixed names can also clash with a real name, which the loop handles
            // by trying the next number.
            m_name = name;

            var num = 1;

            while (s_allStopwatches.ContainsKey(m_name))
            {
                m_name = name + num;
                ++num;
            }

            // Registration in the static dictionary is not synchronized, so stopwatches must not
            // be constructed concurrently.
            s_allStopwatches.Add(Name, this);
        }

        /// <summary>
        /// The static dictionary holds a strong reference, so this finalizer does not run while the
        /// stopwatch is registered. The removal also runs on the finalizer thread without a lock.
        /// </summary>
        ~ProfilingStopwatch()
        {
            s_allStopwatches.Remove(Name);
        }

        public string Name => m_name;

        /// <summary>
        ///     Clears all readings.
        /// </summary>
        public abstract void Reset();

        /// <summary>
        ///     Called at the beginning of a timed interval.
        /// </summary>
        public abstract void StartProfiling();

        /// <summary>
        ///     Called at the end of a timed interval.  Returns the timed interval in timestamp ticks.
        ///     Uses Stopwatch.GetTimestamp() to capture begin and end ticks.
        /// </summary>
        /// <returns></returns>
        public abstract long StopProfiling();

        /// <summary>
        ///     Called at the end of a timed interval.
        ///     Normally the timed reading is derived from Stopwatch.GetTimestamp(), but there can be cases where we only have
        ///     the elapsed ticks, for example:
        ///     - time spent blocked on the UI thread while other thread is running
        ///     - CPU time: use QueryThreadCycleTime()
        /// </summary>
        public abstract void AddReading(long elapsedTicks);

        /// <summary>
        ///     Prints debugging information about the this stopwatch.
        /// </summary>
        public virtual void Show(string preamble = null)
        {
            // The preamble is printed before the name, and a null preamble prints as empty.
            Console.WriteLine("{0}Stopwatch \"{1}\":", preamble, Name);
        }

        private readonly string m_name;

        private static readonly Dictionary<string, ProfilingStopwatch> s_allStopwatches =
            new Dictionary<string, ProfilingStopwatch>();

        /// <summary>
        ///     Prints debugging information about all stopwatches.
        /// </summary>
        public static void ListAll()
        {
            Console.WriteLine("Listing {0} stopwatches:", s_allStopwatches.Count);

            foreach (var stopwatch in s_allStopwatches.Values)
            {
                Console.WriteLine(stopwatch.Name);
            }
        }

        public static void ShowByName(string name)
        {
            Console.WriteLine("Showing detail for stopwatch " + name + ":");

            ProfilingStopwatch stopwatch;

            if (s_allStopwatches.TryGetValue(name, out stopwatch))
            {
                stopwatch.Show("  ");
            }
            else
            {
                Console.WriteLine("Could not find stopwatch.");
            }
        }
    }

    /// <summary>
    ///     The ReservoirProfilingStopwatch class preserves a random sample of timings in an array and computes the mean plus
    ///     mean absolute deviation.
    /// </summary>
    public class ReservoirProfilingStopwatch : ProfilingStopwatch
    {
        public ReservoirProfilingStopwatch(string name, int reservoirSize = 10000) : base(name)
        {
            // A reservoir size of zero leaves no storage; in that case AddReading only counts, and
            // the means divide by zero once readings exist.
            m_readings = new long[reservoirSize];
            m_random = new Random();
        }

        public override void Reset()
        {
            // Only the counter is cleared; the old readings are overwritten as new ones arrive.
            m_count = 0;
        }

        public override void StartProfiling()
        {
            // A single begin timestamp is kept, so overlapping Start/Stop pairs on one instance
            // measure the wrong interval.
            m_beginTicks = Stopwatch.GetTimestamp();
        }

        public override long StopProfiling()
        {
            var elapsed = Stopwatch.GetTimestamp() - m_beginTicks;
            AddReading(elapsed);

            return elapsed;
        }

        /// <summary>
        /// This is reservoir sampling, which keeps a uniform random sample of all readings. Once
        /// the reservoir is full, the nth reading (zero-based m_count) replaces a random slot with
        /// probability size/(n+1). For example, with size 10000, the 20000th reading is kept about
        /// half the time.
        /// </summary>
        public override void AddReading(long elapsedTicks)
        {
            var size = m_readings.Length;

            if (m_count < size)
            {
                m_readings[m_count] = elapsedTicks;
            }
            else
            {
                var index = m_random.Next(0, m_count + 1);

                if (index < size)
                {
                    m_readings[index] = elapsedTicks;
                }
            }

            // The counter is an int and keeps growing after the reservoir is full, so it overflows
            // after int.MaxValue readings.
            ++m_count;
        }

        public float MeanInterval
        {
            get
            {
                if (m_count > 0)
                {
                    var actualSize = Math.Min(m_count, m_readings.Length);

                    long sumInterval = 0;

                    for (var i = 0; i < actualSize; ++i)
                    {
                        sumInterval += m_readings[i];
                    }

                    // Integer division truncates sub-tick remainders before the conversion to
                    // milliseconds. The sum is a long and can overflow only for very large tick
                    // totals.
                    return StopwatchHelperFunctions.TimestampTicksToMilliseconds(sumInterval / actualSize);
                }

                return 0.0f;
            }
        }

        public float MeanAbsoluteDeviation
        {
            get
            {
                if (m_count > 0)
                {
                    var actualSize = Math.Min(m_count, m_readings.Length);

                    // calculate the mean interval
                    long meanInterval = 0;

                    for (var i = 0; i < actualSize; ++i)
                    {
                        meanInterval += m_readings[i];
                    }

                    // The mean is truncated to whole ticks, so the deviations are measured from a
                    // value up to one tick below the true mean.
                    meanInterval /= actualSize;

                    // now calculate mean absolute deviation
                    long sumAbsDev = 0;

                    for (var i = 0; i < actualSize; ++i)
                    {
                        sumAbsDev += Math.Abs(m_readings[i] - meanInterval);
                    }

                    return StopwatchHelperFunctions.TimestampTicksToMilliseconds(sumAbsDev / actualSize);
                }

                return 0.0f;
            }
        }

        public int IntervalCount => m_count;

        public override void Show(string preamble = null)
        {
            base.Show(preamble);
            Console.WriteLine("{0}  IntervalCount: {1} Mean: {2} MeanAbsDeviation: {3}",
                preamble, IntervalCount, MeanInterval, MeanAbsoluteDeviation);
        }

        private readonly long[] m_readings;
        private int m_count;
        private readonly Random m_random;

        private long m_beginTicks;
    }

    /// <summary>
    ///     The StandardProfilingStopwatch class calculates the mean of the stopwatch timings.
    /// </summary>
    public class StandardProfilingStopwatch : ProfilingStopwatch
    {
        public StandardProfilingStopwatch(string name) : base(name)
        {
        }

        public override void Reset()
        {
            m_count = 0;
            m_mean = 0;
        }

        public override void StartProfiling()
        {
            m_beginTicks = Stopwatch.GetTimestamp();
        }

        public override long StopProfiling()
        {
            var elapsed = Stopwatch.GetTimestamp() - m_beginTicks;
            AddReading(elapsed);

            return elapsed;
        }

        public override void AddReading(long elapsedTicks)
        {
            // This is a running mean in integer ticks. For example, with a mean of 10 over 2
            // readings and a new reading of 15, the result is 35/3 = 11, truncated. m_mean *
            // m_count can overflow on long runs.
            m_mean = (m_mean * m_count + elapsedTicks) / (m_count + 1);
            ++m_count;
        }

        public float MeanInterval
        {
            get
            {
                if (m_count > 0)
                {
                    return StopwatchHelperFunctions.TimestampTicksToMilliseconds(m_mean);
                }

                return 0.0f;
            }
        }

        public int IntervalCount => m_count;

        public override void Show(string preamble = null)
        {
            base.Show(preamble);
            Console.WriteLine("{0}  IntervalCount: {1} Mean: {2}", preamble, IntervalCount, MeanInterval);
        }

        private int m_count;
        private long m_mean;

        private long m_beginTicks;
    }

    #endregion


    /// <summary>
    ///     Associated class for ProfilingStopwatch.  Some static helper functions are in a static class.
    /// </summary>
    public static class StopwatchHelperFunctions
    {
        public static float TimestampTicksToMilliseconds(long timeStampTicks)
        {
            // The multiplication happens in long before the cast, so ticks above
            // long.MaxValue/1000 overflow. With a 10 MHz Frequency, 5,000,000 ticks gives 500 ms.
            return (float)(timeStampTicks * 1000) / Stopwatch.Frequency;
        }

        public static long MillisecondsToTimestampTicks(int milliseconds)
        {
            // The int is promoted to long before the multiplication, so it does not overflow. With
            // a 10 MHz Frequency, 250 ms gives 2,500,000 ticks.
            return milliseconds * Stopwatch.Frequency / 1000;
        }

        public static float MillisecondsSinceTimestamp(long startTimestamp)
        {
            return TimestampTicksToMilliseconds(Stopwatch.GetTimestamp() - startTimestamp);
        }
    }

    #region Related to string processing

    /// <summary>
    ///     Extensions for the string class - like Truncate().
    /// </summary>
    public static class StringHelperFunctions
    {
        public static string Truncate(this string str, int maxLength)
        {
            // Throws on a null string. A negative maxLength makes Remove throw once the length
            // exceeds it.
            return str.Length > maxLength ? str.Remove(maxLength) : str;
        }

        public const string LowerVowels = "aeiou";
        public const string LowerConsonants = "bcdfghjklmnpqrstvwxyz";

        public static readonly string UpperVowels = LowerVowels.ToUpperInvariant();
        public static readonly string UpperConsonants = LowerConsonants.ToUpperInvariant();

        public static readonly string AllVowels = LowerVowels + UpperVowels;
        public static readonly string AllConsonants = LowerConsonants + UpperConsonants;
        public static readonly string AllAlpha = LowerVowels + LowerConsonants + UpperVowels + UpperConsonants;
        public const string Numbers = "0123456789";

        /// <summary>
        /// Spaces are removed first, then lowercase vowels, lowercase consonants and uppercase
        /// vowels; uppercase consonants, digits and punctuation are never removed by this order.
        /// </summary>
        private static readonly CompactMode[] s_compactOrder = new[]
        {
            CompactMode.Space, CompactMode.VowelLowercase, CompactMode.ConsonantLowercase, CompactMode.VowelUppercase
        };

        /// <summary>
        ///     Removes input characters in a search order until the desired maximum length is achieved (or best attempt).
        /// </summary>
        public static string Compact(this string str, int maxLength)
        {
            if (str.Length <= maxLength)
            {
                return str;
            }

            var removeAttempt = str;

            foreach (var compactMode in s_compactOrder)
            {
                removeAttempt = Compact(removeAttempt, compactMode, maxLength);

                if (removeAttempt.Length <= maxLength)
                {
                    break;
                }
            }

            // If the modes could not reach maxLength, the result is cut to the limit; the >= also
            // truncates a string that is already exactly at the limit, which has no effect.
            if (removeAttempt.Length >= maxLength)
            {
                removeAttempt = Truncate(removeAttempt, maxLength);
            }

            return removeAttempt;
        }

        /// <summary>
        ///     Removes input characters in a search order until the desired maximum length is achieved (or best attempt).
        ///     Searches only from the indicated start position onward.
        /// </summary>
        public static string Compact(this string str, string unwantedChars, int? maxLength, int searchStartPos = 1)
        {
            // The lifted comparisons are false when maxLength is null, so a null maxLength goes on
            // to remove every unwanted character. A maxLength below 2 returns an unchanged copy.
            if ((maxLength < 2) || (unwantedChars.Length == 0) || (str.Length <= maxLength || searchStartPos >= str.Length))
            {
                return string.Copy(str);
            }

            // The first character is skipped by default (searchStartPos 1), so for example a
            // leading capital or vowel of a word is kept.
            IReadOnlyList<char> c = str.ToCharArray();

            // Characters are tried in the order given, one kind per pass. For example, "aeiou"
            // removes every 'a' before any 'e'.
            foreach (var unwantedChar in unwantedChars.ToArray())
            {
                c = RemoveChar(c, unwantedChar, searchStartPos, maxLength);

                if (c.Count <= maxLength)
                {
                    break;
                }
            }

            return new string(c.ToArray());
        }

        /// <summary>
        ///     Removes all instances of a character from the array. If the 'desired length' parameter is specified,
        ///     then removal stops once the desired length is reached.
        ///     Copies all chars before the start position = startPos in all cases. Char(s) to remove are
        ///     only searched for at or after startPos.
        /// </summary>
        private static IReadOnlyList<char> RemoveChar(IReadOnlyList<char> strArray, char charToRemove, int startPos, int? desiredLength = null)
        {
            var outList = new List<char>(strArray.Count);

            //copy everything before the start position
            var len = strArray.Count;
            int i;

            for (i = 0; i < len && i < startPos; i++)
            {
                outList.Add(strArray[i]);
            }

            //specified or maximum number of characters to remove
            var charsToRemove = desiredLength == null ? len : len - desiredLength;

            for (var j = startPos; j < len; j++)
            {
                var c = strArray[j];

                if (charsToRemove <= 0)
                {
                    outList.Add(c);
                }
                else if (c == charToRemove)
                {
                    charsToRemove = charsToRemove - 1;
                }
                else
                {
                    outList.Add(c);
                }
            }

            return outList;
        }

        public static string Compact(this string str, CompactMode mode, int? maxLength)
        {
            switch (mode)
            {
                case CompactMode.Vowel:
                    return Compact(str, AllVowels, maxLength);
                case CompactMode.Consonant:
                    return Compact(str, AllConsonants, maxLength);
                case CompactMode.VowelLowercase:
                    return Compact(str, LowerVowels, maxLength);
                case CompactMode.VowelUppercase:
                    return Compact(str, UpperVowels, maxLength);
                case CompactMode.ConsonantLowercase:
                    return Compact(str, LowerConsonants, maxLength);
                case CompactMode.ConsonantUppercase:
                    return Compact(str, UpperConsonants, maxLength);
                case CompactMode.AllAlpha:
                    // This is the only mode that also searches from position 0.
                    return Compact(str, AllAlpha, maxLength, 0);
                case CompactMode.Numeric:
                    return Compact(str, Numbers, maxLength);
                case CompactMode.Space:
                    return Compact(str, " ", maxLength);
                default:
                    Console.WriteLine("StringHelperFunctions: bad compact mode!");
                    return str;
            }
        }

        public static string JustUpper(this string str)
        {
            return new string(str.Where(char.IsUpper).ToArray());
        }

        public static string FirstToUpper(this string str)
        {
            var chars = str.ToCharArray();

            if (chars.Length > 0)
            {
                chars[0] = char.ToUpperInvariant(chars[0]);
            }

            return new string(chars);
        }
    }

    #endregion

    #region Metric units helper class.

    /// <summary>
    ///     The MetricUnits helper provides static functions for displaying metric units.
    /// </summary>
    public static class MetricUnitsHelper
    {
        /// <summary>
        /// Index 4 is the empty prefix, so each step of the index scales by 1000. "u" stands in for
        /// micro.
        /// </summary>
        private static readonly string[] s_unitPrefixes = { "p", "n", "u", "m", "", "k", "M", "G", "T", "P", "E" };

        private const int UnprefixedIndex = 4;

        /// <summary>
        ///     Returns a string with the indicated value scaled with the correct metric prefix.
        /// </summary>
        /// <param name="value">The unscaled value to be converted to a string representation.</param>
        /// <param name="units">Optional unit text, appended to the resulting string.</param>
        /// <param name="formatString">
        ///     Optional format string, the resulting string will be formatted using this string. Default is
        ///     '0.###'.
        /// </param>
        /// <returns>String representation of the value with the correct metric prefix and units as requested.</returns>
        public static string ToPrefixedUnits(double value, string units = "", string formatString = "0.###")
        {
            var index = UnprefixedIndex;

            // Small values scale up no further than "p"; zero is skipped to avoid an endless loop.
            // For example, 0.0025 gives "2.5m".
            while (value != 0.0 && Math.Abs(value) < 1.0 && index > 0)
            {
                --index;
                value *= 1000.0;
            }

            // Large values scale down no further than "E". For example, 1500 gives "1.5k".
            while (Math.Abs(value) >= 1000.0 && index < s_unitPrefixes.Length - 1)
            {
                ++index;
                value /= 1000.0;
            }

            return value.ToString(formatString, CultureInfo.InvariantCulture) + s_unitPrefixes[index] + units;
        }

        /// <summary>
        ///     Returns a string with the indicated bytes value using 'binary' scaling, eg: 1 KB (KiB) = 1024.
        ///     Binary scaling is used as opposed to metric scaling because it is more useful when dealing in sizes of
        ///     memory and memory buffers in computer programming.
        /// </summary>
        /// <param name="bytes">The unscaled value to be converted to a string representation.</param>
        /// <param name="formatString">
        ///     Optional format string, the resulting string will be formatted using this string. Default is
        ///     '0.###'.
        /// </param>
        /// <returns>String representation of the value with the correct metric prefix and units as requested.</returns>
        public static string ToPrefixedBytes(long bytes, string formatString = "0.###")
        {
            // The thresholds and shifts work on the magnitude; the sign is put in front once.
            var sign = bytes < 0 ? "-" : "";
            bytes = Math.Abs(bytes);

            double readable;
            string suffix;

            // Each branch shifts by 10 bits less than the unit, and the final /1024 makes up the
            // difference while keeping a fraction. For example, 0x180000 (1.5 MiB) >> 10 gives
            // 1536, and 1536/1024 gives 1.5MB. The EB threshold of 2^60 is compared against a
            // shift of 50, which matches the other branches.
            if (bytes >= 0x1000000000000000)
            {
                //EB: exabyte 
                suffix = "EB";
                readable = bytes >> 50;
            }
            else if (bytes >= 0x4000000000000)
            {
                //PB: petabyte 
                suffix = "PB";
                readable = bytes >> 40;
            }
            else if (bytes >= 0x10000000000)
            {
                //TB: terabyte 
                suffix = "TB";
                readable = bytes >> 30;
            }
            else if (bytes >= 0x40000000)
            {
                //GB: gigabyte 
                suffix = "GB";
                readable = bytes >> 20;
            }
            else if (bytes >= 0x100000)
            {
                //MB: megabyte 
                suffix = "MB";
                readable = bytes >> 10;
            }
            else if (bytes >= 0x400)
            {
                //kB: kilobyte 
                suffix = "kB";
                readable = bytes;
            }
            else
            {
                return bytes.ToString(sign + "0B", CultureInfo.InvariantCulture);
            }

            // divide by 1024 to get fractional value
            readable /= 1024;

            // Return formatted number with suffix
            return sign + readable.ToString(formatString, CultureInfo.InvariantCulture) + suffix;
        }
    }

    #endregion
}
