/*
 * Exercises the threading helpers: starting and stopping RunableThread subclasses, ThreadManager
 * registration and debug names, Batcher grouping of added items, the TaskRunner result and
 * Completing event, and EnvironmentEx.TickCount64. The nested Worker, QuickWorker and Answer
 * classes supply the OnRun and TaskCallback bodies that the base classes call. Waits use timeouts,
 * so a hang fails the test instead of stalling the run.
 */
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace PRIRORA.UtilsLib.Tests
{
    public class ThreadingTests
    {
        /// <summary>
        /// OnRun blocks until StopRunning sets StopEvent, so each start-stop cycle adds exactly one
        /// to the run count.
        /// </summary>
        private sealed class Worker : RunableThread
        {
            private int m_runs;

            public int Runs => m_runs;

            public void Start()
            {
                StartRunning("worker");
            }

            protected override void OnRun()
            {
                StopEvent.WaitOne();
                // The count is written on the worker thread and read on the test thread, hence the
                // interlocked increment.
                Interlocked.Increment(ref m_runs);
            }
        }

        /// <summary>
        /// The empty OnRun returns at once, so its thread may already have ended when Start is
        /// called again.
        /// </summary>
        private sealed class QuickWorker : RunableThread
        {
            public void Start()
            {
                StartRunning("quick worker");
            }

            protected override void OnRun()
            {
            }
        }

        private sealed class Answer : TaskRunner<int>
        {
            public Answer() : base("answer")
            {
            }

            protected override int TaskCallback()
            {
                return 42;
            }
        }

        [Fact]
        public void RunableThreadRunsUntilItsStopEventIsSet()
        {
            using var worker = new Worker();

            worker.Start();
            Assert.True(worker.IsRunning);
            worker.StopRunning();
            Assert.False(worker.IsRunning);
            // The count is checked right after StopRunning, so StopRunning must wait for OnRun to
            // finish.
            Assert.Equal(1, worker.Runs);

            // The same instance must be restartable after a stop.
            worker.Start();
            Assert.True(worker.IsRunning);
            worker.StopRunning();
            Assert.Equal(2, worker.Runs);

            using var quickWorker = new QuickWorker();
            // Two hundred Starts on an immediately finishing thread must all return within 20
            // seconds. A false result from Wait means a Start hung.
            Assert.True(Task.Run(() =>
            {
                for (var i = 0; i < 200; i++)
                {
                    quickWorker.Start();
                }
            }).Wait(20000));
        }

        [Fact]
        public void ThreadManagerRegistersThreadsWithTheirDebugNames()
        {
            ThreadManager.ThreadInfo registered = null;
            string nameWhileRunning = null;
            var thread = new Thread(() =>
            {
                ThreadManager.AddAndSetDebugName("named worker");
                nameWhileRunning = ThreadManager.GetThreads().Single(info => info.ManagedThread == Thread.CurrentThread).DebugName;
                ThreadManager.ClearDebugName();
            });
            // Other threads may register while this test runs, so only the thread started here is
            // recorded.
            void OnRegistered(object sender, ThreadManager.ThreadInfo info)
            {
                if (info.ManagedThread == thread)
                {
                    registered = info;
                }
            }

            ThreadManager.ThreadRegistered += OnRegistered;
            try
            {
                thread.Start();
                thread.Join();
            }
            finally
            {
                ThreadManager.ThreadRegistered -= OnRegistered;
            }

            Assert.Equal("named worker", nameWhileRunning);
            Assert.NotNull(registered);
            Assert.True(registered.RaisedRegistered);
            // After ClearDebugName the current name is null, but LastDebugName still keeps the
            // name that was set.
            Assert.Null(registered.DebugName);
            Assert.Equal("named worker", registered.LastDebugName);
        }

        [Fact]
        public void BatcherHandsOnItemsAddedTogetherAsOneBatchAfterInactivity()
        {
            var batches = new BlockingCollection<int[]>();
            using var batcher = new Batcher<int>("numbers", null, batches.Add, 100);

            // AddData returns the number of items now waiting, so three adds give 1, 2 and 3.
            Assert.Equal(1, batcher.AddData(1));
            Assert.Equal(2, batcher.AddData(2));
            Assert.Equal(3, batcher.AddData(3));

            Assert.True(batches.TryTake(out var batch, 5000));
            Assert.Equal(new[] { 1, 2, 3 }, batch);
        }

        [Fact]
        public void BatcherSkipsEmptyBatchesDropsNullsAndStopsWhenDisposed()
        {
            var batches = new BlockingCollection<string[]>();
            var batcher = new Batcher<string>("strings", null, batches.Add, 20);

            // Deferring with nothing queued must not hand on an empty batch within 300 ms.
            batcher.DeferProcessing();
            Assert.False(batches.TryTake(out _, 300));

            Assert.Equal(1, batcher.AddData("a"));
            // A null item is dropped, so the waiting count stays at 1.
            Assert.Equal(1, batcher.AddData(null));
            Assert.True(batches.TryTake(out var batch, 5000));
            Assert.Equal(new[] { "a" }, batch);

            batcher.Dispose();
            // After Dispose, AddData accepts nothing and returns 0.
            Assert.Equal(0, batcher.AddData("b"));
        }

        [Fact]
        public async Task TaskRunnerReturnsTheResultAndRaisesCompleting()
        {
            using var runner = new Answer();
            var completingSawResult = 0;
            // The handler reads PendingResult, so the result must already be set when Completing
            // is raised.
            runner.Completing += (sender, args) => completingSawResult = ((Answer)sender).PendingResult;

            runner.RunTask();

            Assert.Equal(42, await runner.GetTask());
            Assert.Equal(42, completingSawResult);
            Assert.Equal(42, runner.PendingResult);
        }

        [Fact]
        public void TickCount64CountsMilliseconds()
        {
            var first = EnvironmentEx.TickCount64;
            Thread.Sleep(50);
            var second = EnvironmentEx.TickCount64;

            // The lower bound of 40 ms allows for coarse timer ticks around the 50 ms sleep.
            Assert.InRange(second - first, 40UL, 10000UL);
        }
    }
}
