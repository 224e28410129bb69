// Linux stand-in for the Windows kernel32 function of CpuUsage.Win32.cs (GetSystemTimes): the times are read
// from the first line of /proc/stat.
using System;
using System.IO;

namespace RenneBex
{
	internal sealed partial class CpuUsage
	{
		/// <summary>/proc/stat counts in USER_HZ ticks (1/100 s); one tick is 100000 units of 100 ns.</summary>
		private const long TicksTo100ns = 100000;

		/// <summary>
		/// Idle, kernel and user time of all processors; as in Windows the kernel time includes the idle time.
		/// Line: "cpu user nice system idle iowait irq softirq steal ...".
		/// </summary>
		private static bool GetSystemTimes(out long lpIdleTime, out long lpKernelTime, out long lpUserTime)
		{
			lpIdleTime = lpKernelTime = lpUserTime = 0;
			string line;
			try
			{
				using (StreamReader reader = new StreamReader("/proc/stat"))
					line = reader.ReadLine();
			}
			catch (IOException)
			{
				return false;
			}
			catch (UnauthorizedAccessException)
			{
				return false;
			}
			string[] fields = line == null ? new string[0] : line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			if (fields.Length < 8 || fields[0] != "cpu")
				return false;
			long[] ticks = new long[7];
			for (int i = 0; i < ticks.Length; i++)
			{
				if (!long.TryParse(fields[i + 1], out ticks[i]))
					return false;
			}
			lpIdleTime = (ticks[3] + ticks[4]) * TicksTo100ns;
			lpKernelTime = lpIdleTime + (ticks[2] + ticks[5] + ticks[6]) * TicksTo100ns;
			lpUserTime = (ticks[0] + ticks[1]) * TicksTo100ns;
			return true;
		}
	}
}
