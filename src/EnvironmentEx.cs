/*
 * Extends the 32-bit Environment.TickCount into a 64-bit counter, adding one full 2^32 carry to
 * the offset each time the unsigned tick value is seen going backwards, all under one lock.
 */
using System;
using System.Threading;

namespace PRIRORA.UtilsLib
{
	public static class EnvironmentEx
	{
		static EnvironmentEx()
		{
			// A read every seven days keeps wraps of the roughly 49.7-day counter from going
			// unseen between calls.
			s_timer = new Timer(a => { var noop = TickCount64; }, null, TimeSpan.FromDays(7), TimeSpan.FromDays(7));
			s_tickOffset = ((ulong)new Random().Next(0, 100)) << 32;
		}

		/// <unittest>Utils/EnvironmentExUnitTest.cs::TestTickCount64()</unittest>
		public static ulong TickCount64
		{
			get
			{
				lock (s_lock)
				{
					uint ticks = (uint)Environment.TickCount;
					if (ticks < s_lastTickCount)
						s_tickOffset += (ulong)uint.MaxValue + 1;
					s_lastTickCount = ticks;
					return s_tickOffset + ticks;
				}
			}
		}

		private static uint s_lastTickCount;
		private static ulong s_tickOffset;
		private static readonly Timer s_timer;
		private static readonly object s_lock = new object();
	}
}
