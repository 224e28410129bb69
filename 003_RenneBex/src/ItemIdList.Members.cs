namespace RenneBex
{
	using System;
	using System.Runtime.InteropServices;

	/// <summary>
	/// The PIDL walking part of <see cref="ItemIdList"/>: parts, parents, concatenation and comparison over the
	/// id list memory (each item starts with its 16-bit size, two zero bytes end the list).
	/// </summary>
	public partial class ItemIdList
	{
		private IShellFolder _FolderObject;

		private bool? _IsFolder;

		private ShellFolder? _SpecialFolder;

		private const string SearchResultsFolderId = "::{9343812E-1C37-4A49-A12E-4B2D810D956B}";

		/// <summary>
		/// Initializes a new ItemIdList with a copy (ILClone) of the id list of <paramref name="source"/>.
		/// </summary>
		public ItemIdList(ItemIdList source) : base(IsNullOrInvalid(source) ? IntPtr.Zero : CopyItemIdList(source.Handle))
		{
			if (source == null)
				return;
			_Path = source._Path;
			_SpecialFolder = source._SpecialFolder;
		}

		/// <summary>
		/// Initializes a new ItemIdList with a copy of the id list of the special folder.
		/// </summary>
		public ItemIdList(ShellFolder aSpecialFolder) : this(GetForSpecialFolder(aSpecialFolder))
		{
		}

		/// <summary>
		/// The id list of the root of the shell namespace.
		/// </summary>
		public static ItemIdList DESKTOP_ITEMIDLIST => GetForSpecialFolder(ShellFolder.Desktop);

		public static implicit operator IntPtr(ItemIdList itemIdList) => IsNullOrInvalid(itemIdList) ? IntPtr.Zero : itemIdList.Handle;

		public static bool IsNullOrInvalid(ItemIdList itemIdList) => (object)itemIdList == null || itemIdList.IsInvalid;

		/// <summary>
		/// The unmanaged id list; owned by this instance.
		/// </summary>
		public IntPtr Win32Ptr => Handle;

		/// <summary>
		/// Number of items in the id list; 0 for the desktop.
		/// </summary>
		public int Count => GetPidlCount(Handle);

		/// <summary>
		/// The id list without its last item, or null for the desktop and an invalid id list.
		/// </summary>
		public ItemIdList Parent => Count > 0 ? GetPart(0, Count - 1) : null;

		/// <summary>
		/// The shell item (IShellItem) of this id list, created on first use.
		/// </summary>
		public IShellItemNative NativeShellItem
		{
			get
			{
				if (_NativeItem == null && !IsInvalid)
					VistaControl.SHCreateItemFromIDList(Handle, typeof(IShellItemNative).GUID, out _NativeItem);

				return _NativeItem;
			}
		}

		public IShellItemNative ShellItem => NativeShellItem;

		internal IShellItemNative c_ => NativeShellItem;

		/// <summary>
		/// The IShellFolder of this id list (the desktop folder for the root).
		/// </summary>
		public IShellFolder NativeShellFolder => IsInvalid ? null : Count == 0 ? ShellApi.Desktop : _Folder;

		public bool IsSearchFolder
		{
			get
			{
				string path = Path ?? string.Empty;
				return path.StartsWith("search-ms:", StringComparison.OrdinalIgnoreCase)
					|| path.StartsWith(SearchResultsFolderId, StringComparison.OrdinalIgnoreCase);
			}
		}

		/// <summary>
		/// True for items below the Network folder, UNC paths and mapped network drives.
		/// </summary>
		public bool IsInNetwork => PathCollection.IsUNCPath(Path ?? string.Empty) || IsInSpecialFolder(ShellFolder.Network)
			|| GetDriveType() == System.IO.DriveType.Network;

		/// <summary>
		/// True for items whose access may be slow (network items and those the shell marks SFGAO_ISSLOW).
		/// </summary>
		public bool IsSlow => IsInNetwork || HasAttributes(SFGAOF.SFGAO_ISSLOW);

		private System.IO.DriveType GetDriveType()
		{
			string path = Path;
			if (string.IsNullOrEmpty(path) || path.Length < 2 || path[1] != ':' || !char.IsLetter(path[0]))
				return System.IO.DriveType.Unknown;

			return new System.IO.DriveInfo(path.Substring(0, 1)).DriveType;
		}

		/// <summary>
		/// True if this id list is <paramref name="other"/> or one of its ancestors.
		/// </summary>
		public bool IsParentOf(ItemIdList other)
		{
			if (IsInvalid || IsNullOrInvalid(other))
				return false;

			int count = Count;
			if (count > other.Count)
				return false;

			using (ItemIdList part = other.GetPart(0, count))
				return CompareTo(part, ItemIdListComparison.Default) == 0;
		}

		/// <summary>
		/// True if this id list is the special folder or lies below it.
		/// </summary>
		public bool IsInSpecialFolder(ShellFolder aShellFolder)
		{
			ItemIdList folder = GetForSpecialFolder(aShellFolder);
			return folder != null && folder.IsParentOf(this);
		}

		/// <summary>
		/// Returns a new id list made of <paramref name="count"/> items starting at item <paramref name="start"/>.
		/// </summary>
		public ItemIdList GetPart(int start, int count)
		{
			IntPtr first = Handle;
			for (int i = 0; i < start && first != IntPtr.Zero && Marshal.ReadInt16(first) != 0; i++)
				first = ShellApi.NativeMethods.ILGetNext(first);

			int size = 0;
			IntPtr item = first;
			for (int i = 0; i < count && item != IntPtr.Zero && Marshal.ReadInt16(item) != 0; i++)
			{
				size += (ushort)Marshal.ReadInt16(item);
				item = ShellApi.NativeMethods.ILGetNext(item);
			}

			return new ItemIdList(CreateIdList(first, size, IntPtr.Zero, 0));
		}

		/// <summary>
		/// Returns a new id list holding the items of this id list followed by those of <paramref name="relative"/>.
		/// </summary>
		public ItemIdList Concat(ItemIdList relative)
		{
			int size1 = IsInvalid ? 0 : GetPidlSize(Handle) - 2;
			int size2 = IsNullOrInvalid(relative) ? 0 : GetPidlSize(relative.Handle) - 2;

			return new ItemIdList(CreateIdList(Handle, size1, size2 > 0 ? relative.Handle : IntPtr.Zero, size2));
		}

		/// <summary>
		/// Allocates (COM task allocator) an id list of the first size1 bytes at part1 followed by the first size2
		/// bytes at part2 and the two terminating zero bytes.
		/// </summary>
		private static IntPtr CreateIdList(IntPtr part1, int size1, IntPtr part2, int size2)
		{
			byte[] bytes = new byte[size1 + size2 + 2];
			if (size1 > 0)
				Marshal.Copy(part1, bytes, 0, size1);
			if (size2 > 0)
				Marshal.Copy(part2, bytes, size1, size2);

			IntPtr ret = AllocateMemory(bytes.Length);
			Marshal.Copy(bytes, 0, ret, bytes.Length);
			return ret;
		}

		/// <summary>
		/// Compares two absolute id lists. Path based comparisons compare the file system paths when both have one;
		/// ItemIdListSensitive compares the id list bytes; the others let the desktop folder compare the items.
		/// </summary>
		public int CompareTo(ItemIdList other, ItemIdListComparison comparison)
		{
			if (IsNullOrInvalid(other))
				return IsInvalid ? 0 : 1;
			if (IsInvalid)
				return -1;

			switch (comparison)
			{
				case ItemIdListComparison.AbsolutePath:
				case ItemIdListComparison.ToFileSystem:
				case ItemIdListComparison.RefersToTheSameFolder:
					string path1 = comparison == ItemIdListComparison.RefersToTheSameFolder ? LinkTarget.Path : Path;
					string path2 = comparison == ItemIdListComparison.RefersToTheSameFolder ? other.LinkTarget.Path : other.Path;
					if (!string.IsNullOrEmpty(path1) && !string.IsNullOrEmpty(path2))
						return PathCollection.SamePath(path1, path2) ? 0 : string.Compare(path1, path2, StringComparison.OrdinalIgnoreCase);
					break;
				case ItemIdListComparison.ItemIdListSensitive:
					return CompareBytes(other);
			}

			int hr = ShellApi.Desktop.CompareIDs(0, Handle, other.Handle);
			return ShellApi.Succeeded(hr) ? (short)(hr & 0xFFFF) : CompareBytes(other);
		}

		private int CompareBytes(ItemIdList other)
		{
			int size1 = GetPidlSize(Handle), size2 = GetPidlSize(other.Handle);
			for (int i = 0; i < Math.Min(size1, size2); i++)
			{
				int diff = Marshal.ReadByte(Handle, i) - Marshal.ReadByte(other.Handle, i);
				if (diff != 0)
					return diff;
			}

			return size1 - size2;
		}

		/// <summary>
		/// The known special folder this id list is, else FileSystemFolder for file system items, else Unknown.
		/// </summary>
		private ShellFolder DetectSpecialFolder()
		{
			if (IsInvalid)
				return ShellFolder.Invalid;

			int count = Count;
			foreach (var pair in _SpecialFolderIDLs)
				if (!IsNullOrInvalid(pair.Value) && pair.Value.Count == count && CompareTo(pair.Value) == 0)
					return pair.Key;

			return HasAttributes(SFGAOF.SFGAO_FILESYSTEM) ? ShellFolder.FileSystemFolder : ShellFolder.Unknown;
		}

		/// <summary>
		/// The display name of this item (SIGDN_NORMALDISPLAY or SIGDN_DESKTOPABSOLUTEPARSING).
		/// </summary>
		public string GetDisplayName(DisplayNameFormat format)
		{
			return GetItemDisplayName2(format == DisplayNameFormat.ForParsing ? unchecked((SIGDN)0x80028000) : (SIGDN)0);
		}

		/// <summary>
		/// Parses a name relative to <paramref name="aShellFolder"/> into a relative id list (invalid when the name
		/// does not parse).
		/// </summary>
		public static ItemIdList ParseDisplayName(IShellFolder aShellFolder, string aName)
		{
			return new ItemIdList(aShellFolder, aName);
		}

		public static ItemIdList CreateForShellFolderAndPath(IShellFolder aShellFolder, string aPath)
		{
			return ParseDisplayName(aShellFolder, aPath);
		}

		/// <summary>
		/// Converts a STRRET returned for <paramref name="itemIdList"/> (relative id list, needed for STRRET_OFFSET)
		/// into a string and frees it.
		/// </summary>
		public static string GetStringFromStrRet(ItemIdList itemIdList, STRRET strRet)
		{
			string ret;
			return ShellApi.Succeeded(StrRetToBSTR(ref strRet, itemIdList, out ret)) ? ret : string.Empty;
		}

		public static string GetStringFromStrRet(STRRET strRet)
		{
			return GetStringFromStrRet(null, strRet);
		}

		internal static string GetFolderComboItemName(ItemIdList itemIdList, STRRET lpcesi)
		{
			return GetStringFromStrRet(itemIdList, lpcesi);
		}

		/// <summary>
		/// Parses <paramref name="aPath"/> skipping its first <paramref name="skip"/> segments below the given special
		/// folder, item by item through the folders' IShellFolder; returns a new absolute id list or zero.
		/// </summary>
		private static IntPtr SHGetIdListFromObject(ShellFolder aRoot, string aPath, int skip)
		{
			ItemIdList current = GetForSpecialFolder(aRoot);
			if (IsNullOrInvalid(current))
				return IntPtr.Zero;

			current = new ItemIdList(current);
			string[] parts = aPath.Split(new char[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);
			for (int i = skip; i < parts.Length; i++)
			{
				IShellFolder folder = current.NativeShellFolder;
				using (ItemIdList child = folder == null ? new ItemIdList() : ParseDisplayName(folder, parts[i]))
				{
					if (child.IsInvalid)
					{
						current.Dispose();
						return IntPtr.Zero;
					}

					ItemIdList next = current.Concat(child);
					current.Dispose();
					current = next;
				}
			}

			IntPtr ret = CopyItemIdList(current.Handle);
			current.Dispose();
			return ret;
		}
	}
}
