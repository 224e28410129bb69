using System.Runtime.InteropServices;

namespace RenneBex
{
	internal sealed partial class CpuUsage
	{
		/// <summary>The three FILETIMEs are read as 64-bit counts of 100 ns.</summary>
		[DllImport("kernel32.dll", CharSet = CharSet.Unicode, ExactSpelling = true, SetLastError = true)]
		[return: MarshalAs(UnmanagedType.Bool)]
		private static extern bool GetSystemTimes(out long lpIdleTime, out long lpKernelTime, out long lpUserTime);
	}
}
