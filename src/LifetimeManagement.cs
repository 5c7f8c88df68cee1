using System;
using System.Threading;

namespace PRIRORA.UtilsLib
{
    /// <summary>
    ///  A class to handle application initialization and shutdown events
    /// The C# application construct gives initialisation events to each type in the
    /// assembly, but it is easier to deal with just one function that the main application
    /// calls to initialize.  The class also provides a set of events for tasks such as 
    /// notifying on shutdown
    /// </summary>
    public static class LifetimeManagement
    {
        static LifetimeManagement()
        {
            // Created before the try so the shutdown event exists even if the combiner fails to
            // construct.
            ApplicationHasBegunShuttingDownEvent = new ManualResetEvent(false);
            try
            {
                OnBeginShutDownProgressCombiner = new ProgressCombiner();
            }
            catch (Exception e)
            {
                // The failure is logged and swallowed so the type still initialises;
                // OnBeginShutDownProgressCombiner then stays null.
                Console.WriteLine($"{nameof(LifetimeManagement)}: Got exception {e}");
            }
        }

        /// <summary>
        /// Event raised when InformEndInit is called.
        /// </summary>
        public static event EventHandler OnEndInit;

        /// <summary>
        /// Event raised when application is about to begin shutting down.
        /// </summary>
        public static event EventHandler OnAboutToBeginShuttingDown;

        /// <summary>
        /// Event raised when application has begun shutting down.
        /// </summary>
        public static event EventHandler OnBeginShutDown;

        /// <summary>
        /// Event used to convey updates on the progress of the shutdown as ordered by priorities.
        /// </summary>
        public static ProgressCombiner OnBeginShutDownProgressCombiner { get; }

        /// <summary>
        /// Get a value indicating whether the application is initialising.
        /// </summary>
        public static bool ApplicationIsInitialising { get; private set; }

        /// <summary>
        /// Gets a value indicating whether the application has begun shutting down.
        /// </summary>
        public static bool ApplicationHasBegunShuttingDown { get; private set; }

        /// <summary>
        /// Manual reset event that gets set when the application has begun shutting down.
        /// </summary>
        public static ManualResetEvent ApplicationHasBegunShuttingDownEvent { get; }

        /// <summary>
        /// Get a value indicating whether the application is shutting down.
        /// </summary>
        // This may seem redundant with ApplicationHasBegunShuttingDown, but it's deliberately not an alias.
        public static bool ApplicationIsShuttingDown { get; private set; }

        /// <summary>
        /// Set to 1 by the first call of InformBeginShuttingDown, before any of its events.
        /// </summary>
        private static int s_beginShuttingDownInformed;

        /// <summary>
        /// Inform packages that application initialisation is beginning. 
        /// </summary>
        public static void InformBeginInit()
        {
            // Only a flag is set; no event is raised at the start of initialisation.
            ApplicationIsInitialising = true;
        }

        /// <summary>
        /// Inform packages that application initialisation has completed. 
        /// </summary>
        public static void InformEndInit()
        {
            // Cleared before raising OnEndInit so handlers already see initialisation as finished.
            // Static events here are raised with a null sender.
            ApplicationIsInitialising = false;
            OnEndInit?.Invoke(null, EventArgs.Empty);
        }

        /// <summary>
        /// Inform packages that the application is about to initiate a shut down. 
        /// </summary>
        /// <param name="shutdownSource">The source of the shutdown.</param>
        public static void InformBeginShuttingDown(ShutdownSource shutdownSource)
        {
            // Only the first call raises the shutdown events; later calls do nothing, including
            // calls made at the same time or from the handlers below.
            if (Interlocked.Exchange(ref s_beginShuttingDownInformed, 1) == 0)
            {
                // Raised before the flag is set, so these handlers still see
                // ApplicationHasBegunShuttingDown as false.
                OnAboutToBeginShuttingDown?.Invoke(null, new InformShuttingDownEventArgs(shutdownSource));
                ApplicationHasBegunShuttingDown = true;
                // Setting the manual reset event releases every thread waiting on it, and the
                // event stays set for later waiters.
                ApplicationHasBegunShuttingDownEvent.Set();
                OnBeginShutDown?.Invoke(null, new InformShuttingDownEventArgs(shutdownSource));
                // Progress is pushed once, after the OnBeginShutDown handlers have run.
                OnBeginShutDownProgressCombiner.UpdateProgress();
            }
        }

        /// <summary>
        /// Event arguments for the shut down events raised from <see cref="LifetimeManagement"/>.
        /// </summary>
        public class InformShuttingDownEventArgs : EventArgs
        {
            public InformShuttingDownEventArgs(ShutdownSource shutDownSource)
            {
                ShutDownSource = shutDownSource;
            }

            /// <summary>
            /// The source of the shutdown.
            /// </summary>
            public ShutdownSource ShutDownSource { get; }
        }

        /// <summary>
        /// Event raised when application has shut down.
        /// </summary>
        public static event EventHandler OnShutDown;

        /// <summary>
        /// Inform packages that the application is shutting down.
        /// </summary>
        /// <param name="shutdownSource">The source of the shutdown.</param>
        /// <remarks>
        /// The application may shut down without calling this function if the user selects exit.
        /// Protected against multiple calls to it.
        /// </remarks>
        public static void InformShuttingDown(ShutdownSource shutdownSource)
        {
            if (!ApplicationIsShuttingDown)
            {
                // Set before raising OnShutDown so a call made from a handler is ignored. This
                // flag is independent of ApplicationHasBegunShuttingDown, so either step can
                // happen without the other.
                ApplicationIsShuttingDown = true;
                OnShutDown?.Invoke(null, new InformShuttingDownEventArgs(shutdownSource));
            }
        }
    }
}
