using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.Loader;
using Xunit;

namespace PRIRORA.UtilsLib.Tests
{
    /// <summary>
    /// Tests that change process-wide settings (ProcessUtil's flag, Console output, the assert trace
    /// source) run in this collection, alone and one at a time.
    /// </summary>
    [CollectionDefinition(Name, DisableParallelization = true)]
    public class ProcessWideState
    {
        public const string Name = "Process-wide state";
    }

    /// <summary>
    /// A new empty folder under the temporary path, deleted with its contents on Dispose.
    /// </summary>
    internal sealed class TempFolder : IDisposable
    {
        public TempFolder()
        {
            FullName = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "UtilsLib.Tests", Guid.NewGuid().ToString("N"))).FullName;
        }

        public string FullName { get; }

        public void Dispose()
        {
            Directory.Delete(FullName, true);
        }
    }

    internal static class TestSupport
    {
        /// <summary>
        /// A trace source that writes its error events into the returned log. Lower levels are left
        /// out, so that background threads do not write while a test reads the log.
        /// </summary>
        public static TraceSource CreateTrace(out StringWriter log)
        {
            log = new StringWriter();
            var trace = new TraceSource("UtilsLib.Tests", SourceLevels.Error);
            trace.Listeners.Clear();
            trace.Listeners.Add(new TextWriterTraceListener(log));
            return trace;
        }

        /// <summary>
        /// Runs a non-public static method of this test assembly against a private copy of the library,
        /// so that one-way, process-wide state such as the application shutdown starts fresh and
        /// stays away from the other tests.
        /// </summary>
        public static void RunInPrivateCopy(Type type, string methodName)
        {
            var context = new PrivateCopyContext();
            var copy = context.LoadFromAssemblyPath(type.Assembly.Location);
            copy.GetType(type.FullName, true).GetMethod(methodName, BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, BindingFlags.DoNotWrapExceptions, null, null, null);
        }

        private sealed class PrivateCopyContext : AssemblyLoadContext
        {
            protected override Assembly Load(AssemblyName assemblyName)
            {
                // The library is loaded afresh; everything else comes from the default context.
                return assemblyName.Name == "UtilsLib"
                    ? LoadFromAssemblyPath(Path.Combine(AppContext.BaseDirectory, "UtilsLib.dll"))
                    : null;
            }
        }
    }
}
