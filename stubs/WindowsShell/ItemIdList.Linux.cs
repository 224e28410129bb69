// Linux stand-in for the Windows shell32 and shlwapi functions of ItemIdList in ItemIdList.Win32.cs
// (SHSimpleIDListFromPath, StrRetToBSTR), over the id lists of RenneBex.LinuxShell.Pidl.
using System;
using RenneBex.LinuxShell;

namespace RenneBex
{
	public partial class ItemIdList
	{
		/// <summary>The id list of a rooted path, whether or not it exists.</summary>
		private static IntPtr SHSimpleIDListFromPath(string pszPath)
		{
			return Pidl.FromPath(pszPath);
		}

		private static int StrRetToBSTR(ref STRRET pstr, IntPtr pidl, out string pbstr)
		{
			pbstr = ShellItems.FromStrRet(ref pstr, pidl);
			return pbstr == null ? ShellItems.E_INVALIDARG : ShellItems.S_OK;
		}
	}
}
