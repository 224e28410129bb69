using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace RenneBex
{
	/// <summary>
	/// The shell's system image list of one icon size, and the lookup of the icon indices in it.
	/// The native list belongs to the shell and is never destroyed here.
	/// </summary>
	public partial class SystemImageList : IDisposable
	{
		private const int ILD_TRANSPARENT = 0x1;
		private static readonly Guid IID_IImageList = new Guid("46EB5926-582E-4017-9FDF-E8998DAA0950");
		private static readonly Dictionary<SystemImageListSize, SystemImageList> s_Instances = new Dictionary<SystemImageListSize, SystemImageList>();

		private readonly bool m_Shared;
		private SystemImageListSize m_Size;
		private IntPtr m_Handle;

		/// <summary>
		/// Creates a list of small icons.
		/// </summary>
		public SystemImageList() : this(SystemImageListSize.SmallIcons, false)
		{
		}

		private SystemImageList(SystemImageListSize size, bool shared)
		{
			m_Shared = shared;
			Size = size;
		}

		/// <summary>
		/// The list shared by all users of the given size. Disposing it has no effect.
		/// </summary>
		public static SystemImageList GetInstance(SystemImageListSize size)
		{
			lock (s_Instances)
			{
				SystemImageList list;
				if (!s_Instances.TryGetValue(size, out list))
				{
					list = new SystemImageList(size, true);
					s_Instances.Add(size, list);
				}
				return list;
			}
		}

		/// <summary>
		/// The handle of the native image list (HIMAGELIST).
		/// </summary>
		public IntPtr Handle
		{
			get { return m_Handle; }
		}

		public SystemImageListSize Size
		{
			get { return m_Size; }
			set
			{
				Guid riid = IID_IImageList;
				IntPtr handle;
				if (!ShellApi.Succeeded(SHGetImageList((int)value, ref riid, out handle)))
					throw new ArgumentException("The system image list of this size is not available.", "value");
				m_Size = value;
				m_Handle = handle;
			}
		}

		public int ImageWidth
		{
			get
			{
				int width, height;
				ImageList_GetIconSize(m_Handle, out width, out height);
				return width;
			}
		}

		public int ImageHeight
		{
			get
			{
				int width, height;
				ImageList_GetIconSize(m_Handle, out width, out height);
				return height;
			}
		}

		/// <summary>
		/// The background colour as COLORREF; CLR_NONE (-1) draws transparently.
		/// </summary>
		public int BackColor
		{
			get { return ImageList_GetBkColor(m_Handle); }
			set { ImageList_SetBkColor(m_Handle, value); }
		}

		/// <summary>
		/// Returns a new icon of the image; the caller destroys it.
		/// </summary>
		public IntPtr GetIconHandle(int index)
		{
			return GetIconHandle(index, 0);
		}

		private IntPtr GetIconHandle(int index, int overlayIndex)
		{
			return NativeImageList.NativeMethods.ImageList_GetIcon(m_Handle, index, ILD_TRANSPARENT | NativeImageList.INDEXTOOVERLAYMASK(overlayIndex));
		}

		/// <summary>
		/// Drops the handle of an own list; the shared lists stay usable.
		/// </summary>
		public void Dispose()
		{
			if (!m_Shared)
				m_Handle = IntPtr.Zero;
		}

		/// <summary>
		/// The icon index of the item, or -1.
		/// </summary>
		public static int GetIndexFromItemIdList(ItemIdList itemIdList, bool opened)
		{
			SHFILEINFO info;
			return GetItemInfo(itemIdList, SHGFI.SHGFI_SMALLICON | (opened ? SHGFI.SHGFI_OPENICON : 0), out info) ? info.iIcon : -1;
		}

		/// <summary>
		/// The overlay of the item (1 to 15), 0 for none or -1.
		/// </summary>
		public static int GetOverlayIndex(ItemIdList itemIdList)
		{
			SHFILEINFO info;
			// The overlay is returned in the upper eight bits of the icon index.
			return GetItemInfo(itemIdList, SHGFI.SHGFI_SMALLICON | SHGFI.SHGFI_ICON | SHGFI.SHGFI_OVERLAYINDEX, out info) ? (info.iIcon >> 24) & 0xFF : -1;
		}

		/// <summary>
		/// The index of the item's overlay image in the system image list, or -1.
		/// </summary>
		public static int GetIconIndexOfOverlay(ItemIdList itemIdList)
		{
			if (GetOverlayIndex(itemIdList) <= 0 || itemIdList.Count == 0)
				return -1;
			IShellIconOverlay overlay = itemIdList.Parent._Folder as IShellIconOverlay;
			int index = 0;
			if (overlay == null || !ShellApi.Succeeded(overlay.GetOverlayIconIndex(itemIdList.LastPart().Handle, ref index)))
				return -1;
			return index;
		}

		/// <summary>
		/// The index of the generic folder icon.
		/// </summary>
		public static int GetFolderIconNumber(bool opened)
		{
			return GetFolderIconNumber(opened, SystemImageListSize.SmallIcons);
		}

		public static int GetFolderIconNumber(bool opened, SystemImageListSize size)
		{
			return GetPathInfo("folder", FileAttributes.Directory, SHGFI.SHGFI_USEFILEATTRIBUTES | SizeFlag(size) | (opened ? SHGFI.SHGFI_OPENICON : 0));
		}

		/// <summary>
		/// The index of the icon of files with the extension, e.g. ".txt".
		/// </summary>
		public static int GetIndexFromExtension(string extension)
		{
			if (!string.IsNullOrEmpty(extension) && !extension.StartsWith(".", StringComparison.Ordinal))
				extension = "." + extension;
			return GetPathInfo("file" + extension, FileAttributes.Normal, SHGFI.SHGFI_USEFILEATTRIBUTES | SHGFI.SHGFI_SMALLICON);
		}

		/// <summary>
		/// The icon index of the path, or -1. With attributes the path need not exist: the icon is
		/// chosen from its name and the attributes.
		/// </summary>
		public static int GetIconIndexForPath(string path, bool opened, FileAttributes attributes)
		{
			return GetPathInfo(path, attributes, SHGFI.SHGFI_SMALLICON | (opened ? SHGFI.SHGFI_OPENICON : 0) | (attributes != 0 ? SHGFI.SHGFI_USEFILEATTRIBUTES : 0));
		}

		/// <summary>
		/// Returns a new icon of the file in the given size, with its overlay if asked for; the
		/// caller destroys it.
		/// </summary>
		public static IntPtr GetFileIconHandle(string name, SystemImageListSize size, bool linkOverlay, bool opened)
		{
			SHFILEINFO info = new SHFILEINFO();
			SHGFI flags = SHGFI.SHGFI_SYSICONINDEX | SizeFlag(size) | (opened ? SHGFI.SHGFI_OPENICON : 0) | (linkOverlay ? SHGFI.SHGFI_ICON | SHGFI.SHGFI_OVERLAYINDEX : 0);
			if (ShellApi.NativeMethods.SHGetFileInfo(name, 0, ref info, Marshal.SizeOf(info), flags) == IntPtr.Zero)
				return IntPtr.Zero;
			if (info.hIcon != IntPtr.Zero)
				NativeImageList.NativeMethods.DestroyIcon(info.hIcon);
			return GetInstance(size).GetIconHandle(info.iIcon & 0xFFFFFF, linkOverlay ? (info.iIcon >> 24) & 0xFF : 0);
		}

		private static SHGFI SizeFlag(SystemImageListSize size)
		{
			return size == SystemImageListSize.SmallIcons ? SHGFI.SHGFI_SMALLICON : SHGFI.SHGFI_LARGEICON;
		}

		private static bool GetItemInfo(ItemIdList itemIdList, SHGFI flags, out SHFILEINFO info)
		{
			info = new SHFILEINFO();
			if (ItemIdList.IsNullOrInvalid(itemIdList))
				return false;
			IntPtr result = SHGetFileInfoW(itemIdList.Handle, 0, ref info, Marshal.SizeOf(info), flags | SHGFI.SHGFI_PIDL | SHGFI.SHGFI_SYSICONINDEX);
			if (info.hIcon != IntPtr.Zero)
				NativeImageList.NativeMethods.DestroyIcon(info.hIcon);
			return result != IntPtr.Zero;
		}

		private static int GetPathInfo(string path, FileAttributes attributes, SHGFI flags)
		{
			SHFILEINFO info = new SHFILEINFO();
			if (ShellApi.NativeMethods.SHGetFileInfo(path, attributes, ref info, Marshal.SizeOf(info), flags | SHGFI.SHGFI_SYSICONINDEX) == IntPtr.Zero)
				return -1;
			return info.iIcon;
		}
	}
}
