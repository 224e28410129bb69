using System;
using System.Runtime.InteropServices;

namespace RenneBex
{
	/// <summary>SHChangeNotifyEntry: one folder passed to SHChangeNotifyRegister.</summary>
	[StructLayout(LayoutKind.Sequential)]
	internal struct SHChangeNotifyEntry
	{
		public IntPtr pidl;
		[MarshalAs(UnmanagedType.Bool)]
		public bool fRecursive;
	}
}
