using System;

namespace RenneBex
{
	/// <summary>
	/// Measures how idle the processors were since the previous call, from the deltas of the system-wide
	/// idle, kernel and user times (kernel time includes idle time).
	/// </summary>
	internal sealed partial class CpuUsage
	{
		private readonly object m_Lock = new object();
		private long m_LastIdle;
		private long m_LastTotal;
		private int m_LastIdlePercentage = 100;

		/// <summary>
		/// Returns the idle share in percent (0..100) of the time passed since the last call. When no time has
		/// passed or the times cannot be read, the previous value is returned.
		/// </summary>
		public int GetIdlePercentage()
		{
			lock (m_Lock)
			{
				long idle, kernel, user;
				if (!GetSystemTimes(out idle, out kernel, out user))
					return m_LastIdlePercentage;
				long total = kernel + user;
				long idleDelta = idle - m_LastIdle;
				long totalDelta = total - m_LastTotal;
				m_LastIdle = idle;
				m_LastTotal = total;
				if (totalDelta > 0)
					m_LastIdlePercentage = (int)Math.Max(0, Math.Min(100, idleDelta * 100 / totalDelta));
				return m_LastIdlePercentage;
			}
		}
	}
}
