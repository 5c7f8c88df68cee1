using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace PRIRORA.UtilsLib
{
    /// <summary>
    /// Provides a way to batch up data that needs to be processed after some
    /// period of inactivity.
    /// </summary>
    /// <remarks>
    /// The current batcher implementation does not allow more than one batcher
    /// task to run at a time.
    /// </remarks>
    public class Batcher<T> : IDisposable
    {
        /// <summary>
        /// Default for both sleeps in the inactivity wait.
        /// </summary>
        public const int DefaultTimeoutMilliseconds = 1000;

        // The data that needs to be batched up for code that will
        // run after some period of inactivity.
        private readonly object m_batchedDataLock = new object();
        /// <summary>
        /// Set to null by Dispose. AddData and the task treat null as the disposed state.
        /// </summary>
        private List<T>? m_batchedData = new List<T>();

        // Keeps track of whether or not the batcher task is
        // currently running on a separate thread.
        private readonly object m_taskLock = new object();
        /// <summary>
        /// Written only while m_taskLock is held, in StartTask and the continuation. This keeps at
        /// most one batcher task alive.
        /// </summary>
        private bool m_taskRunning;

        // Used by the batcher task to wait until some period of inactivity passes
        // since the last activity, and to process the batched data in a callback.
        private readonly AutoResetEvent m_dataAdded = new AutoResetEvent(false);
        /// <summary>
        /// Cleared by Dispose. The task copies it to a local before calling it, so a concurrent
        /// clear cannot turn into a null invocation.
        /// </summary>
        private Action<T[]>? m_processBatchAction;

        // Process name for debug tracing
        private readonly string m_processName = Process.GetCurrentProcess().ProcessName;

        // Name of this batcher to use for the debug name of the task
        private string m_name;

        // Trace source for generating debug output
        private readonly TraceSource? m_trace;

        // Timeout used by the batcher task to wait for inactivity
        private readonly int m_timeoutMilliseconds;

        // Set to true when disposed
        private bool m_disposed;

        /// <summary>
        /// Remembers the parameters for the batcher instance for future activity.
        /// </summary>
        /// <param name="name">
        /// Name to use for the debug name of the batcher processing task,
        /// which is started when data is added. Cannot be null or empty.
        /// </param>
        /// <param name="trace"> Trace source for debug output, if enabled. </param>
        /// <param name="processBatchAction">
        /// Action to be called from a dedicated task when the batcher is no longer active.
        /// Will never be invoked when there is no data in the batch.
        /// </param>
        /// <param name="timeoutMilliseconds">
        /// The length of time, in milliseconds, to sleep the batcher task
        /// when it wakes up looking for data to batch up.
        /// </param>
        public Batcher(string name, TraceSource trace, Action<T[]> processBatchAction, int timeoutMilliseconds = DefaultTimeoutMilliseconds)
        {
            // The action is required. A batch with nothing to hand it to would be collected and
            // dropped.
            PriroraAssert.Assert(processBatchAction != null);

            m_name = name;
            m_trace = trace;
            m_processBatchAction = processBatchAction;
            m_timeoutMilliseconds = timeoutMilliseconds;
        }

        /// <summary>
        /// Change the name of the batcher's task.
        /// Can be used prior to adding and batching data.
        /// </summary>
        public string Name
        {
            get
            {
                return m_name;
            }
            set
            {
                PriroraAssert.Assert(!string.IsNullOrEmpty(value), "Name must not be empty");
                m_name = value;
            }
        }

        /// <summary>
        /// Adds data to the list of data that needs to be batched up and processed
        /// after activity dies down, then tells the batcher task that data was added.
        /// </summary>
        /// <param name="data"> The data item to be processed by the batcher. </param>
        /// <returns>
        /// Returns the current number of items in the batch. If the batcher is
        /// currently aborting, 0 is returned and the item is not added.
        /// </returns>
        public int AddData(T data)
        {
            int batchedDataCount;

            lock (m_batchedDataLock)
            {
                // This will happen if someone calls Dispose
                if (m_batchedData == null) return 0;

                // This cannot happen if T is a structure, but it can happen if it's a reference class
                if (data == null)
                {
                    m_trace?.TraceEvent(TraceEventType.Warning, 0, "An attempt was made to add a null reference to the batched data.");
                    // A null item is dropped, but the current count is still returned, so the
                    // return value alone does not show the rejection.
                    return m_batchedData.Count;
                }

                m_batchedData.Add(data);
                batchedDataCount = m_batchedData.Count;
            }

            // Runs after m_batchedDataLock is released, so this method never holds both locks at
            // once.
            DeferProcessing();

            return batchedDataCount;
        }

        /// <summary>
        /// If called, will cause processing of batch to be re-deferred while new data will be allowed to be added.
        /// </summary>
        public void DeferProcessing()
        {
            // Checking ShouldTrace first skips the timestamp and formatting work when verbose
            // tracing is off.
            if (m_trace?.Switch.ShouldTrace(TraceEventType.Verbose) ?? false) m_trace.TraceEvent(TraceEventType.Verbose, 0, "{0} {1}: batcher setting flag", m_processName, Stopwatch.GetTimestamp());

            lock (m_taskLock)
            {
                // Dispose sets m_disposed and disposes the event under this lock.
                if (m_disposed)
                    return;

                // The flag is set before the running check. A task already sleeping then sees it
                // on its next check and waits again instead of processing early.
                m_dataAdded.Set();

                if (!m_taskRunning)
                    StartTask();
            }
        }

        // This method would be called with the m_taskLock locked from two spots:
        // 1. From within the DeferProcessing method, if the task was no longer running,
        //    just before the taskLock lock was released.
        // 2. From within the TaskContinuationAction method, if the dataAdded flag
        //    was set before the taskLock lock was freed by the DeferProcessing method.
        private void StartTask()
        {
            if (m_trace?.Switch.ShouldTrace(TraceEventType.Verbose) ?? false)
                m_trace.TraceEvent(TraceEventType.Verbose, 0, "{0} {1}: starting batcher task", m_processName, Stopwatch.GetTimestamp());

            // Set while the lock is still held, so a concurrent DeferProcessing waiting on the
            // lock sees a running task and does not start a second one.
            m_taskRunning = true;

            // Kick off a new task to handle the batched data at a later time.
            // Continue the task, when it's finished, on a different task because
            // the batcher task might call 'StartTask' from within its continuation,
            // which would result in a deadlock when waiting for the task to finish.
            Task
                .Factory
                .StartNew(TaskAction, CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default)
                .ContinueWith(TaskContinuationAction, CancellationToken.None, TaskContinuationOptions.None, TaskScheduler.Default);
        }

        // Code that runs on a separate task to process the batched data if and when
        // another thread determines that it needs to be processed. This code will
        // wait until some period of inactivity passes while new data may constantly
        // be added. The inactivity timeout is periodically reset when new data
        // is added. This task will process the batched data after the inactivity
        // timeout expires to implement the deferred processing functionality,
        // which boils down to allowing code to run once the activity dies down.
        //
        // After the batcher task finishes, the continuation action is run on a
        // separate task. It locks the taskLock and starts a new task if it finds
        // the dataAdded flag is set. The new task would either be created from
        // within the continuation (locking taskLock), or from within the
        // DeferProcessing method (locking taskLock).
        private void TaskAction()
        {
            try
            {
                ThreadManager.AddAndSetDebugName(m_name + " Batcher");

                if (m_trace?.Switch.ShouldTrace(TraceEventType.Start) ?? false)
                    m_trace.TraceEvent(TraceEventType.Start, 0, "{0} {1}: batcher task started", m_processName, Stopwatch.GetTimestamp());

                // Wait until some period of inactivity passes, in order to
                // try to get it all processed at the same time as a batch.
                do
                {
                    // Each WaitOne(0) consumes the flag. Data added during a sleep causes another
                    // full sleep. The flag is set before the task starts, so the first check
                    // always succeeds. With the 1000 ms default, a lone item is therefore
                    // processed after about 2000 ms.
                    Thread.Sleep(m_timeoutMilliseconds);
                } while (m_dataAdded.WaitOne(0));

                T[]? batchedData = null;

                lock (m_batchedDataLock)
                {
                    if (m_batchedData is not null)
                    {
                        // Copying and clearing under the lock means items added while the action
                        // runs go into the next batch, never this one.
                        batchedData = m_batchedData.ToArray();
                        m_batchedData.Clear();
                    }
                }

                // Empty batches never reach the action.
                if (batchedData is not null && batchedData.Length > 0)
                {
                    Action<T[]>? processBatchAction = m_processBatchAction;

                    if (processBatchAction is not null)
                    {
                        try
                        {
                            processBatchAction(batchedData);
                        }
                        catch (Exception ex)
                        {
                            m_trace?.TraceEvent(TraceEventType.Error, 0, string.Format("TaskAction -> {0}: {1}", nameof(processBatchAction), ex));
                            // Rethrown to the outer handler, which records the exception again
                            // before deciding whether to propagate it.
                            throw;
                        }
                    }
                }

                if (m_trace?.Switch.ShouldTrace(TraceEventType.Stop) ?? false)
                    m_trace.TraceEvent(TraceEventType.Stop, 0, "{0} {1}: batcher task finished", m_processName, Stopwatch.GetTimestamp());
            }
            catch (Exception e)
            {
                m_trace?.TraceEvent(TraceEventType.Error, 0, "TaskAction: {0}", e);

                // Propagate exception upwards.
                if (ProcessUtil.UnhandledExceptionsTerminateProcess)	
                    throw;
            }
            finally
            {
                // Runs on every exit path, including rethrown exceptions, so the debug name never
                // outlives the task.
                ThreadManager.ClearDebugName();
            }
        }

        private void TaskContinuationAction(Task task)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("Batcher.TaskContinuationAction");

                bool traceVerbose = m_trace?.Switch.ShouldTrace(TraceEventType.Verbose) ?? false;

                if (traceVerbose)
                    m_trace?.TraceEvent(TraceEventType.Verbose, 0, "{0} {1}: update task finished", m_processName, Stopwatch.GetTimestamp());

                lock (m_taskLock)
                {
                    // Consumes the flag. If it was set, data arrived after the task's last check,
                    // so a new task must start or that data would wait indefinitely.
                    // DeferProcessing sets the flag under this same lock, so it either sees the
                    // task still running or starts its own.
                    if (m_dataAdded.WaitOne(0))
                    {
                        if (traceVerbose)
                            m_trace?.TraceEvent(TraceEventType.Verbose, 0, "{0} {1}: data added since batcher task finished, so restarting task", m_processName, Stopwatch.GetTimestamp());

                        StartTask();
                    }
                    else
                    {
                        if (traceVerbose)
                            m_trace?.TraceEvent(TraceEventType.Verbose, 0, "{0} {1}: all done", m_processName, Stopwatch.GetTimestamp());

                        // Set this before releasing the lock
                        m_taskRunning = false;

                        // Dispose skips the event while a task is running, so the last
                        // continuation disposes it here once it finds m_disposed set.
                        if (m_disposed)
                            m_dataAdded.Dispose();
                    }
                }
            }
            catch (Exception e)
            {
                m_trace?.TraceEvent(TraceEventType.Error, 0, "TaskContinuationAction: {0}", e);

                // Propagate exception upwards.
                if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                    throw;
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        #region [ IDisposable ]

        /// <summary>
        /// Disposes this instance and cleans up the managed and unmanaged resources 
        /// used by the processing code for the batched items.
        /// </summary>
        /// <remarks>
        /// Will be called implicitly via the <see cref="IDisposable"/> "using" call.
        /// </remarks>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes this instance and any unmanaged resources, if any, that it may use. 
        /// </summary>
        /// <param name="canDisposeOfManagedObjects"><c>true</c> if can dispose of managed and unmanaged; <c>false</c> for unmanaged only.</param>
        /// <remarks>
        /// Leave protected virtual in case an extended class needs to override default disposal behavior.
        /// </remarks>
        protected virtual void Dispose(bool canDisposeOfManagedObjects)
        {
            // Any inheriting classes should be able to dispose of their unmanaged objects always; however,
            // managed objects may have already been disposed from the parent Dispose call, so don't call
            // again in that case...
            if (!canDisposeOfManagedObjects)
                return;

            // Clear batched data list
            lock (m_batchedDataLock)
            {
                if (m_batchedData is not null)
                {
                    m_batchedData.Clear();
                    m_batchedData = null;
                }

                // Disposes the event only when no task is running. Otherwise the continuation does
                // it, as it reads m_disposed and m_taskRunning under the same m_taskLock.
                lock (m_taskLock)
                {
                    m_disposed = true;
                    if (!m_taskRunning)
                        m_dataAdded.Dispose();
                }
            }

            // A task that already copied the action to a local can still run it once.
            m_processBatchAction = null;
        }

        #endregion
    }
}
