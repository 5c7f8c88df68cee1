/*
 * Runs actions and functions inside a catch-all that logs any exception as an Error event on the
 * given TraceSource. When a name is given, the thread is named through ThreadManager for the
 * duration of the call. Wrap returns a delegate that applies the same handling only when invoked.
 * ProcessUtil.UnhandledExceptionsTerminateProcess decides whether the exception is rethrown or
 * swallowed.
 */
using System;
using System.Diagnostics;

namespace PRIRORA.UtilsLib
{
    public static class TopLevelExceptionHandling
    {
        public static Action Wrap(Action action, TraceSource trace, string threadName = null)
        {
            return () => Invoke(action, trace, threadName);
        }

        public static void Invoke(Action action, TraceSource trace, string threadName = null)
        {
            try
            {
                if (threadName != null)
                {
                    // The name is set inside the try, so the finally clears it even if setting the
                    // name or running the action throws.
                    ThreadManager.AddAndSetDebugName(threadName);
                }

                action();
            }
            catch (Exception ex)
            {
                // trace must not be null, or the catch itself throws and replaces the original
                // exception.
                trace.TraceEvent(TraceEventType.Error, 0, "{0} failed with {1}", threadName ?? "Action", ex);
                if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                {
                    // throw; keeps the original stack trace, and the finally still clears the
                    // debug name.
                    throw;
                }
            }
            finally
            {
                if (threadName != null)
                {
                    // The name is cleared only when one was given.
                    ThreadManager.ClearDebugName();
                }
            }
        }

        public static Func<T> Wrap<T>(Func<T> func, TraceSource trace, string threadName = null)
        {
            return () => Invoke(func, trace, threadName);
        }

        public static T Invoke<T>(Func<T> func, TraceSource trace, string threadName = null)
        {
            // When the exception is swallowed, the caller gets default(T), such as null or 0,
            // which cannot be told apart from a real result of that value.
            var returnvalue = default(T);
            try
            {
                if (threadName != null)
                {
                    ThreadManager.AddAndSetDebugName(threadName);
                }

                returnvalue = func();
            }
            catch (Exception ex)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "{0} failed with {1}", threadName ?? "Func<T>", ex);

                if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                {
                    throw;
                }
            }
            finally
            {
                if (threadName != null)
                {
                    ThreadManager.ClearDebugName();
                }
            }

            return returnvalue;
        }
    }
}
