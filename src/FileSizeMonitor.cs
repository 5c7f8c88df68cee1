using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;

namespace PRIRORA.UtilsLib
{
	/// <summary>
	/// One background thread polls every registered file or directory every 10 s and calls the
	/// handler on every poll while over the limit.
	/// </summary>
	public class FileSizeMonitor : Singleton<FileSizeMonitor>
	{
		public void SetTraceSource(TraceSource traceSource)
		{
			m_traceSource = traceSource;
		}

		public void StartMonitoringFile(string filePath, long maxSize, EventHandler maxSizeExceededEventHandler)
		{
			lock (m_monitorLock)
			{
				// The check runs under m_monitorLock, so only one polling thread is ever created.
				CreatePollingThreadIfNecessary();
				// The same path may be registered repeatedly; each registration fires its own
				// handler.
				m_monitors.Add(new FileMonitor(filePath, maxSize, maxSizeExceededEventHandler));
			}
		}

		public void StopMonitoringFile(string filePath)
		{
			lock (m_monitorLock)
			{
				// Every file monitor with exactly this path is removed, compared ordinal and
				// case-sensitive.
				m_monitors.RemoveAll(monitor =>
				{
					var fileMonitor = monitor as FileMonitor;
					return (fileMonitor != null) && (String.Equals(fileMonitor.FilePath, filePath, StringComparison.Ordinal));
				});
			}
		}

		public void StartMonitoringDirectory(string directoryPath, Func<FileInfo, bool> fileShouldBeIncluded, long maxSize, EventHandler maxSizeExceededEventHandler)
		{
			lock (m_monitorLock)
			{
				CreatePollingThreadIfNecessary();
				m_monitors.Add(new DirectoryMonitor(directoryPath, fileShouldBeIncluded, maxSize, maxSizeExceededEventHandler));
			}
		}

		public void StopMonitoringDirectory(string directoryPath)
		{
			lock (m_monitorLock)
			{
				m_monitors.RemoveAll(monitor =>
				{
					var directoryMonitor = monitor as DirectoryMonitor;
					return (directoryMonitor != null) && (String.Equals(directoryMonitor.DirectoryPath, directoryPath, StringComparison.Ordinal));
				});
			}
		}

		private void PollingThread()
		{
			try
			{
				ThreadManager.Add();
				// Shutdown is checked once per cycle, so exit can lag by a full period plus
				// monitoring time.
				while ((LifetimeManagement.ApplicationHasBegunShuttingDown == false) && (LifetimeManagement.ApplicationIsShuttingDown == false))
				{
					// We need to make a copy of the monitors in case one of IMonitors.PerformMonitoring() stops the thread that's the source of the monitor or otherwise causes the monitor to be Stop()ed
					List<IMonitors> monitorsCopy = new List<IMonitors>(m_monitors.Count);
					lock (m_monitorLock)
					{
						monitorsCopy.AddRange(m_monitors);
					}
					foreach (var monitor in monitorsCopy)
					{
						// Handlers run on the polling thread, outside m_monitorLock.
						monitor.PerformMonitoring();
					}

					Thread.Sleep(ThreadPollingPeriodMs);
				}
			}
			catch (Exception e)
			{
				// Before SetTraceSource is called, an exception here ends polling without any
				// trace.
				if (m_traceSource != null)
				{
					m_traceSource.TraceEvent(TraceEventType.Error, 0, "FileSizeMonitor polling thread exception: {0}", e);
				}
			}
		}

		private void CreatePollingThreadIfNecessary()
		{
			if (m_pollingThread == null)
			{
				// Start PollingThread
				m_pollingThread = new Thread(PollingThread)
				{
					IsBackground = true,		// Make sure this thread doesn't keep the application running
					Name = "File Size Monitor Polling Thread",
				};
				ThreadManager.Add(m_pollingThread);
				m_pollingThread.Start();
			}
		}

		private interface IMonitors
		{
			void PerformMonitoring();
		}
		private class FileMonitor : IMonitors
		{
			public FileMonitor(string filePath, long maxSize, EventHandler maxSizeExceededEventHandler)
			{
				FilePath = filePath;
				MaxSize = maxSize;
				MaxSizeExceededEventHandler = maxSizeExceededEventHandler;
			}

			public string FilePath { get; }
			private long MaxSize { get; }
			private EventHandler MaxSizeExceededEventHandler { get; }

			public void PerformMonitoring()
			{
				try
				{
					// A missing file counts as size 0; the length is scaled by 1.05 first, e.g.
					// 1000 becomes 1050.
					var fileSize = File.Exists(FilePath) ? FileSizeUtils.FileLengthToDiskSize(new FileInfo(FilePath).Length) : 0L;
					// The comparison is strict: a size equal to MaxSize does not fire.
					if (fileSize > MaxSize)
					{
						// Sender is always null; a null handler throws and is swallowed below.
						MaxSizeExceededEventHandler.Invoke(null, EventArgs.Empty);
					}
				}
				catch (Exception)
				{
					// We want this to fail silently because the directory may not be there or may have had just had files removed making the directory empty, all of which aren't errors per se.
				}
			}
		}
		private class DirectoryMonitor : IMonitors
		{
			public DirectoryMonitor(string directoryPath, Func<FileInfo, bool> fileShouldBeIncluded, long maxSize, EventHandler maxSizeExceededEventHandler)
			{
				DirectoryPath = directoryPath;
				FileShouldBeIncluded = fileShouldBeIncluded;
				MaxSize = maxSize;
				MaxSizeExceededEventHandler = maxSizeExceededEventHandler;
			}

			public string DirectoryPath { get; }
			private Func<FileInfo, bool> FileShouldBeIncluded { get; }
			private long MaxSize { get; }
			private EventHandler MaxSizeExceededEventHandler { get; }

			public void PerformMonitoring()
			{
				try
				{
					DirectoryInfo di = new DirectoryInfo(DirectoryPath);
					// A missing directory raises no event.
					if (di.Exists)
					{
						// Only top-level files count; the filtered total is scaled once, not per
						// file.
						var directorySize = FileSizeUtils.FileLengthToDiskSize(di.EnumerateFiles()
							.Where(fileInfo => FileShouldBeIncluded(fileInfo))
							.Sum(fileInfo => fileInfo.Length));
						if (directorySize > MaxSize)
						{
							MaxSizeExceededEventHandler.Invoke(null, EventArgs.Empty);
						}
					}
				}
				catch (Exception)
				{
					// We want this to fail silently because the directory may not be there or may have had just had files removed making the directory empty, all of which aren't errors per se.
				}
			}
		}

		private TraceSource m_traceSource;
		private Thread m_pollingThread;
		private const int ThreadPollingPeriodMs = 10000;
		private readonly object m_monitorLock = new object();
		private readonly List<IMonitors> m_monitors = new List<IMonitors>();
	}
}
