/*
 * Checks that TopLevelExceptionHandling.Invoke logs a failing delegate under its name and returns
 * the default result, and that it rethrows instead once
 * ProcessUtil.UnhandledExceptionsTerminateProcess is set.
 */
using System;
using Xunit;

namespace PRIRORA.UtilsLib.Tests
{
    /// <summary>
    /// The collection keeps this test from running alongside others that change the same
    /// process-wide flag.
    /// </summary>
    [Collection(ProcessWideState.Name)]
    public class TopLevelExceptionHandlingTests
    {
        [Fact]
        public void InvokeLogsAndSwallowsUnlessExceptionsTerminateTheProcess()
        {
            var trace = TestSupport.CreateTrace(out var log);

            var result = TopLevelExceptionHandling.Invoke<int>(() => throw new InvalidOperationException("boom"), trace, "worker");

            Assert.Equal(0, result);
            Assert.Contains("worker failed with System.InvalidOperationException: boom", log.ToString());

            ProcessUtil.UnhandledExceptionsTerminateProcess = true;
            try
            {
                Assert.Throws<InvalidOperationException>(() => TopLevelExceptionHandling.Invoke(() => throw new InvalidOperationException("again"), trace));
            }
            finally
            {
                // The flag is reset even if the assertion fails, so later tests see the default.
                ProcessUtil.UnhandledExceptionsTerminateProcess = false;
            }
            // Without a name, the log uses "Action".
            Assert.Contains("Action failed with System.InvalidOperationException: again", log.ToString());
        }
    }
}
