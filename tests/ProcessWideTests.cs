using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using Xunit;

namespace PRIRORA.UtilsLib.Tests
{
    [Collection(ProcessWideState.Name)]
    public class ProcessWideTests
    {
        private sealed class ServiceProvider : IProvidesServiceManagement
        {
            public ServiceStatus GetServiceStatus(string serviceName)
            {
                return serviceName == "mixer" ? ServiceStatus.Running : ServiceStatus.UnknownService;
            }

            public ServiceStatus WaitForServiceStatus(string serviceName, ServiceStatus serviceStatus, int timeoutMilliseconds)
            {
                return GetServiceStatus(serviceName);
            }

            public void RestartServiceAsync(string serviceName)
            {
            }
        }

        private sealed class Failing : TaskRunner<int>
        {
            public Failing() : base("failing")
            {
            }

            protected override int TaskCallback()
            {
                throw new InvalidOperationException("callback failed");
            }
        }

        private static string CaptureConsole(Action action)
        {
            var original = Console.Out;
            var output = new StringWriter();
            Console.SetOut(output);
            try
            {
                action();
            }
            finally
            {
                Console.SetOut(original);
            }
            return output.ToString();
        }

        [Fact]
        public void ServiceManagerHandsOnTheRegisteredProvider()
        {
            var provider = new ServiceProvider();

            ServiceManager.SetServiceManagementProvider(provider);

            Assert.Same(provider, ServiceManager.ServiceManagement);
            Assert.Equal(ServiceStatus.Running, ServiceManager.ServiceManagement.GetServiceStatus("mixer"));
        }

        [Fact]
        public void AssertsLogToTheRegisteredTraceSourceAndNeverThrow()
        {
            PriroraAssert.RegisterTraceSource(TestSupport.CreateTrace(out var log));

            PriroraAssert.Assert(true, "holds");
            PriroraAssert.Assert(false, "first failure");
            PriroraAssert.Fail("second failure");

            Assert.DoesNotContain("holds", log.ToString());
            Assert.Contains("Assert failure: first failure", log.ToString());
            Assert.Contains("Assert failure: second failure", log.ToString());
            Assert.True(PriroraAssert.ForAll(new int[0], value => value > 0));
            Assert.False(PriroraAssert.ForAny(new[] { 1 }, value => value > 1));
            Assert.False(PriroraAssert.Any(new int[0]));
            Assert.Throws<ArgumentNullException>(() => PriroraAssert.ForAll<int>(null, value => true));
        }

        [Fact]
        public void ProfilingStopwatchesCollectReadingsAndListThemselves()
        {
            var standard = new StandardProfilingStopwatch("standard stopwatch");
            standard.AddReading(10);
            standard.AddReading(20);
            standard.AddReading(31);
            Assert.Equal(3, standard.IntervalCount);
            Assert.Equal(StopwatchHelperFunctions.TimestampTicksToMilliseconds(20), standard.MeanInterval);
            Assert.Equal("standard stopwatch1", new StandardProfilingStopwatch("standard stopwatch").Name);

            var reservoir = new ReservoirProfilingStopwatch("reservoir stopwatch", 4);
            foreach (var ticks in new long[] { 10, 20, 30, 40 })
            {
                reservoir.AddReading(ticks);
            }
            Assert.Equal(StopwatchHelperFunctions.TimestampTicksToMilliseconds(25), reservoir.MeanInterval);
            Assert.Equal(StopwatchHelperFunctions.TimestampTicksToMilliseconds(10), reservoir.MeanAbsoluteDeviation);
            reservoir.StartProfiling();
            Assert.True(reservoir.StopProfiling() >= 0);
            Assert.Equal(5, reservoir.IntervalCount);

            var maxMin = new MaxMinReservoirProfilingStopwatch("max-min stopwatch");
            maxMin.AddReading(7);
            maxMin.AddReading(50);
            maxMin.AddReading(5);
            Assert.Equal(StopwatchHelperFunctions.TimestampTicksToMilliseconds(5), maxMin.MinIntervalTime);
            Assert.Equal(StopwatchHelperFunctions.TimestampTicksToMilliseconds(50), maxMin.MaxIntervalTime);

            Assert.Equal(1000f, StopwatchHelperFunctions.TimestampTicksToMilliseconds(Stopwatch.Frequency));
            Assert.Equal(Stopwatch.Frequency / 4, StopwatchHelperFunctions.MillisecondsToTimestampTicks(250));

            var listed = CaptureConsole(ProfilingStopwatch.ListAll);
            Assert.Contains("standard stopwatch1", listed);
            Assert.Contains("max-min stopwatch", listed);
            Assert.Contains("IntervalCount: 3 Mean:", CaptureConsole(() => ProfilingStopwatch.ShowByName("standard stopwatch")));
            Assert.Contains("Min: ", CaptureConsole(() => ProfilingStopwatch.ShowByName("max-min stopwatch")));
            Assert.Contains("Could not find stopwatch.", CaptureConsole(() => ProfilingStopwatch.ShowByName("no such stopwatch")));
        }

        [Fact]
        public void PressHoldDurationIsSettable()
        {
            Assert.Equal(500, MouseTouchSettings.PressHoldDuration);
            try
            {
                MouseTouchSettings.SetPressHoldDuration(750);
                Assert.Equal(750, MouseTouchSettings.PressHoldDuration);
            }
            finally
            {
                MouseTouchSettings.SetPressHoldDuration(500);
            }
        }

        [Fact]
        public async Task TaskRunnerFailureCompletesWithDefaultOrFaultsWhenExceptionsTerminate()
        {
            using var swallowing = new Failing();
            var completed = false;
            swallowing.Completing += (sender, args) => completed = true;
            swallowing.RunTask();
            Assert.Equal(0, await swallowing.GetTask());
            Assert.False(completed);

            ProcessUtil.UnhandledExceptionsTerminateProcess = true;
            try
            {
                using var rethrowing = new Failing();
                rethrowing.RunTask();
                await Assert.ThrowsAsync<InvalidOperationException>(() => rethrowing.GetTask());
            }
            finally
            {
                ProcessUtil.UnhandledExceptionsTerminateProcess = false;
            }
        }

        [Fact]
        public void BatcherLogsAFailingBatchAndGoesOn()
        {
            var trace = TestSupport.CreateTrace(out var log);
            var batches = new BlockingCollection<int[]>();
            using var batcher = new Batcher<int>("failing", trace, batch =>
            {
                batches.Add(batch);
                if (batch[0] == 1)
                {
                    throw new InvalidOperationException("batch failed");
                }
            }, 20);

            batcher.AddData(1);
            Assert.True(batches.TryTake(out _, 5000));
            batcher.AddData(2);
            Assert.True(batches.TryTake(out var second, 5000));

            Assert.Equal(new[] { 2 }, second);
            Assert.Contains("batch failed", log.ToString());
        }
    }
}
