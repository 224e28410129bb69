// Linux stand-in for the Windows kernel32 function of ChangeErrorMode.Win32.cs (SetErrorMode): the process
// error mode is kept here; no critical-error boxes exist to be suppressed.
using System.Threading;

namespace RenneBex
{
	internal sealed partial class ChangeErrorMode
	{
		private static int s_ErrorMode;

		/// <summary>Sets the process error mode and returns the previous one.</summary>
		private static uint SetErrorMode(uint uMode)
		{
			return (uint)Interlocked.Exchange(ref s_ErrorMode, (int)uMode);
		}
	}
}
