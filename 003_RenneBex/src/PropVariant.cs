/*
 * Mirrors a PROPVARIANT that carries a string: the constructor copies the text into COM task
 * memory as a wide string, and Release frees that memory.
 */
using System;
using System.Runtime.InteropServices;

namespace RenneBex
{
	[StructLayout(LayoutKind.Sequential)]
	struct PropVariant
	{
		public UInt16 vt;
		public UInt16 wReserved1;
		public UInt16 wReserved2;
		public UInt16 wReserved3;
		public IntPtr p;
		public Int32 p2;

		internal PropVariant(String value)
		{
			vt = 31; // VT_LPWSTR;
			wReserved1 = 0;
			wReserved2 = 0;
			wReserved3 = 0;
			p = Marshal.StringToCoTaskMemUni(value);
			p2 = 0;
		}

		internal void Release()
		{
			if (p != IntPtr.Zero)
			{
				Marshal.FreeCoTaskMem(p);
			}
		}
	}
}
