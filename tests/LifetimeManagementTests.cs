/*
 * Checks the announcements of LifetimeManagement and the combined shut-down progress. The two
 * scenarios change static flags and events, so each runs by name through
 * TestSupport.RunInPrivateCopy rather than in the test itself. They check the order of events, the
 * value of each flag as a handler sees it, and that only the first shut-down call of each kind
 * takes effect.
 */
using System.Collections.Generic;
using Xunit;

namespace PRIRORA.UtilsLib.Tests
{
    public class LifetimeManagementTests
    {
        [Fact]
        public void BeginShuttingDownRaisesEventsOnceSetsFlagsAndReportsCombinedProgress()
        {
            // The scenario is found by its type and method name, which is why the scenarios are
            // internal static methods.
            TestSupport.RunInPrivateCopy(typeof(LifetimeManagementTests), nameof(BeginShuttingDown));
        }

        [Fact]
        public void InitialisationAndShutDownAreAnnounced()
        {
            TestSupport.RunInPrivateCopy(typeof(LifetimeManagementTests), nameof(InitialiseAndShutDown));
        }

        [Fact]
        public void ProgressCombinerReportsCompleteWhenNoPartHasReported()
        {
            var combiner = new ProgressCombiner();
            var reported = new List<double>();
            combiner.ProgressUpdated += (sender, progress) => reported.Add(progress);

            // No part has reported, so the combiner reports 1.
            combiner.UpdateProgress();

            Assert.Equal(new[] { 1.0 }, reported);
        }

        internal static void BeginShuttingDown()
        {
            var events = new List<string>();
            bool? flagSeenBeforeShutdown = null;
            double? combinedProgress = null;
            LifetimeManagement.OnAboutToBeginShuttingDown += (sender, args) =>
            {
                // The handler sees the flag still false, so the flag is set only after
                // OnAboutToBeginShuttingDown has run.
                flagSeenBeforeShutdown = LifetimeManagement.ApplicationHasBegunShuttingDown;
                events.Add("about to begin: " + ((LifetimeManagement.InformShuttingDownEventArgs)args).ShutDownSource);
            };
            LifetimeManagement.OnBeginShutDown += (sender, args) =>
            {
                events.Add("begin");
                // The parts report 1.0 and 0.5, so their mean is 0.75, the combined progress
                // asserted below.
                LifetimeManagement.OnBeginShutDownProgressCombiner.SetProgress(2, 1.0);
                LifetimeManagement.OnBeginShutDownProgressCombiner.SetProgress(1, 0.5);
            };
            LifetimeManagement.OnBeginShutDownProgressCombiner.ProgressUpdated += (sender, progress) => combinedProgress = progress;

            LifetimeManagement.InformBeginShuttingDown(ShutdownSource.UserShutDown);
            // The second call, with SessionEnding, raises nothing: the events list holds only the
            // first pair.
            LifetimeManagement.InformBeginShuttingDown(ShutdownSource.SessionEnding);

            Assert.Equal(new[] { "about to begin: UserShutDown", "begin" }, events);
            Assert.False(flagSeenBeforeShutdown);
            Assert.True(LifetimeManagement.ApplicationHasBegunShuttingDown);
            // WaitOne(0) checks without blocking that the wait handle is already signalled.
            Assert.True(LifetimeManagement.ApplicationHasBegunShuttingDownEvent.WaitOne(0));
            Assert.Equal(0.75, combinedProgress);
        }

        internal static void InitialiseAndShutDown()
        {
            bool? initialisingSeenAtEnd = null;
            var shutDowns = new List<ShutdownSource>();
            // The handler sees ApplicationIsInitialising false, so the flag is cleared before
            // OnEndInit is raised.
            LifetimeManagement.OnEndInit += (sender, args) => initialisingSeenAtEnd = LifetimeManagement.ApplicationIsInitialising;
            LifetimeManagement.OnShutDown += (sender, args) => shutDowns.Add(((LifetimeManagement.InformShuttingDownEventArgs)args).ShutDownSource);

            LifetimeManagement.InformBeginInit();
            Assert.True(LifetimeManagement.ApplicationIsInitialising);
            LifetimeManagement.InformEndInit();
            LifetimeManagement.InformShuttingDown(ShutdownSource.SessionEnding);
            // Only the first InformShuttingDown is announced, and it does not set
            // ApplicationHasBegunShuttingDown.
            LifetimeManagement.InformShuttingDown(ShutdownSource.UserShutDown);

            Assert.False(initialisingSeenAtEnd);
            Assert.True(LifetimeManagement.ApplicationIsShuttingDown);
            Assert.False(LifetimeManagement.ApplicationHasBegunShuttingDown);
            Assert.Equal(new[] { ShutdownSource.SessionEnding }, shutDowns);
        }
    }
}
