using System;
using System.Threading;
using System.Threading.Tasks;

namespace PRIRORA.UtilsLib
{
    /// <summary>
    ///     Base class for a generic task runner. This makes possible a more unified approach to task management in
    ///     the case where there is the need to handle the 'completing' event. It also makes the code terser due to task
    ///     management boilerplate.
    /// </summary>
    public abstract class TaskRunner<TResult> : DisposableObject
    {
        /// <summary>
        ///     Must override this method, it is the target of the created task.
        /// </summary>
        protected abstract TResult TaskCallback();

        /// <summary>
        ///     Base class ctor requires a unique task name that is used for thread naming when the task is
        ///     running, and in profiling when the task is completing.
        /// </summary>
        /// <param name="taskName">A unique task name that is used for thread naming and profiling.</param>
        protected TaskRunner(string taskName)
        {
            m_taskName = taskName;

            m_cancellation = new CancellationTokenSource();
        }

        protected CancellationTokenSource Cancellation => m_cancellation;

        /// <summary>
        ///     The pending result holds the result returned by the task callback.
        /// </summary>
        public TResult PendingResult { get; private set; }

        /// <summary>
        ///     Begin task thread execution. The task thread will invoke OnCompleting when it completes.
        /// </summary>
        public void RunTask()
        {
            // Each call starts a new task and overwrites m_task, and PendingResult is shared
            // between such runs. The token is only checked before the task starts; afterwards the
            // callback must observe Cancellation itself.
            m_task = Task.Run(() =>
            {
                try
                {
                    ThreadManager.AddAndSetDebugName(m_taskName);

                    // PendingResult is set before Completing fires, so handlers can read it.
                    PendingResult = TaskCallback();

                    // Notify the object using this base class that we finished this stage.
                    OnCompleting();

                    return PendingResult;
                }
                catch (Exception e)
                {
                    Console.WriteLine($"TaskRunner '{m_taskName}' RunTask: Exception {e}");

                    // When exceptions are not configured to terminate, the task completes
                    // successfully with default(TResult), Completing is not raised, and
                    // PendingResult keeps its earlier value. When rethrown, the exception faults
                    // the task instead.
                    if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                    {
                        throw;
                    }
                }
                finally
                {
                    // This runs on the pool thread, so the debug name is cleared before the thread
                    // is reused; the thread stays registered in ThreadManager.
                    ThreadManager.ClearDebugName();
                }

                return default(TResult);
            }, Cancellation.Token);
        }

        /// <summary>
        ///     Returns the task or null. The return value can be ignored if you simply want to wait for the 'completing' event, but
        ///     you may use the task if you need the PendingResult after the completing event.
        /// </summary>
        public Task<TResult> GetTask()
        {
            return m_task;
        }

        /// <summary>
        ///     Cooperatively cancel the task. Note if the task callback is not implemented with this in mind the task will NOT cancel
        ///     when this is called.
        /// </summary>
        public void AbortTask()
        {
            Cancellation.Cancel();
        }

        /// <summary>
        ///     The completing event is raised after the task callback exits and the pending result has been set.
        /// </summary>
        public event EventHandler Completing;

        private void OnCompleting()
        {
            // Handlers run on the task's pool thread, not on the caller's thread.
            Completing?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        ///     Base class requires unique timer name for profiling.
        /// </summary>
        private readonly string m_taskName;

        private Task<TResult> m_task;
        private CancellationTokenSource m_cancellation;

        protected override void Dispose(bool canDisposeManagedResources)
        {
            try
            {
                if (!canDisposeManagedResources || m_isDisposed)
                {
                    return;
                }

                // Dispose does not cancel or wait for a running task; clearing the event only
                // prevents later notifications. AbortTask after Dispose throws a
                // NullReferenceException because m_cancellation is null.
                Completing = null;

                m_task = null;

                m_cancellation.Dispose();
                m_cancellation = null;

                m_isDisposed = true;
            }
            finally
            {
                base.Dispose(canDisposeManagedResources);
            }
        }

        private volatile bool m_isDisposed;
    }
}
