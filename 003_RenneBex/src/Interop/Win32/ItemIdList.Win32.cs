/*
 * Imports a path-to-ID-list builder, whose returned PIDL the caller must free, and a
 * STRRET-to-string converter that also frees STRRET's own string buffer.
 */
using System;
using System.Runtime.InteropServices;

namespace RenneBex
{
	public partial class ItemIdList
	{
		[DllImport("shell32.dll", CharSet = CharSet.Unicode)]
		private static extern IntPtr SHSimpleIDListFromPath(string pszPath);

		[DllImport("shlwapi.dll", CharSet = CharSet.Unicode)]
		private static extern int StrRetToBSTR(ref STRRET pstr, IntPtr pidl, [MarshalAs(UnmanagedType.BStr)] out string pbstr);
	}
}
