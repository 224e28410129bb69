/*
 * Imports kernel32 SetErrorMode, which swaps the process error mode and returns the old one.
 */
using System.Runtime.InteropServices;

namespace RenneBex
{
	internal sealed partial class ChangeErrorMode
	{
		[DllImport("kernel32.dll", CharSet = CharSet.Unicode, ExactSpelling = true)]
		private static extern uint SetErrorMode(uint uMode);
	}
}
