// Linux stand-in for the Windows shell32 and comctl32 functions of SystemImageList in SystemImageList.Win32.cs
// (SHGetFileInfoW by id list, SHGetImageList, ImageList_GetIconSize, ImageList_GetBkColor, ImageList_SetBkColor), over
// the managed shell namespace and image lists of RenneBex.LinuxShell.
using System;
using System.IO;
using RenneBex.LinuxShell;

namespace RenneBex
{
	public partial class SystemImageList
	{
		private static IntPtr SHGetFileInfoW(IntPtr pidl, FileAttributes dwFileAttributes, ref SHFILEINFO psfi, int cbFileInfo, SHGFI uFlags)
		{
			if (pidl == IntPtr.Zero || (uFlags & SHGFI.SHGFI_PIDL) == 0)
				return IntPtr.Zero;
			return ShellItems.GetFileInfo(Pidl.Read(pidl), null, dwFileAttributes, ref psfi, uFlags);
		}

		/// <summary>The handle of the image list of the size (SHIL_*); it serves as the IImageList asked for.</summary>
		private static int SHGetImageList(int iImageList, ref Guid riid, out IntPtr ppvObj)
		{
			ppvObj = ImageLists.Handle(iImageList);
			return ppvObj == IntPtr.Zero ? ShellItems.E_INVALIDARG : ShellItems.S_OK;
		}

		private static bool ImageList_GetIconSize(IntPtr himl, out int cx, out int cy)
		{
			cx = cy = ImageLists.IconSize(himl);
			return cx > 0;
		}

		private static int ImageList_GetBkColor(IntPtr himl)
		{
			return ImageLists.BackColor(himl, null);
		}

		private static int ImageList_SetBkColor(IntPtr himl, int clrBk)
		{
			return ImageLists.BackColor(himl, clrBk);
		}
	}
}
