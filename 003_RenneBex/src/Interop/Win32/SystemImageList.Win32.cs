/*
 * Imports what wrapping the shell's system image list needs. SHGetFileInfoW with a PIDL yields an
 * item's icon index or a list handle, and SHGetImageList fetches a list for a requested size
 * class. The comctl32 calls then read that list's icon size and background colour.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace RenneBex
{
	public partial class SystemImageList
	{
		[DllImport("shell32.dll", CharSet = CharSet.Unicode, ExactSpelling = true)]
		private static extern IntPtr SHGetFileInfoW(IntPtr pidl, FileAttributes dwFileAttributes, ref SHFILEINFO psfi, int cbFileInfo, SHGFI uFlags);

		/// <summary>
		/// EntryPoint binds this import by export ordinal rather than by name.
		/// </summary>
		[DllImport("shell32.dll", CharSet = CharSet.Unicode, EntryPoint = "#727")]
		private static extern int SHGetImageList(int iImageList, ref Guid riid, out IntPtr ppvObj);

		[DllImport("comctl32.dll", CharSet = CharSet.Unicode, ExactSpelling = true)]
		[return: MarshalAs(UnmanagedType.Bool)]
		private static extern bool ImageList_GetIconSize(IntPtr himl, out int cx, out int cy);

		[DllImport("comctl32.dll", CharSet = CharSet.Unicode, ExactSpelling = true)]
		private static extern int ImageList_GetBkColor(IntPtr himl);

		[DllImport("comctl32.dll", CharSet = CharSet.Unicode, ExactSpelling = true)]
		private static extern int ImageList_SetBkColor(IntPtr himl, int clrBk);
	}
}
