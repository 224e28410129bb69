namespace RenneBex
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.Runtime.InteropServices;
	using System.Runtime.InteropServices.ComTypes;
	using BIND_OPTS = System.Runtime.InteropServices.ComTypes.BIND_OPTS;

	/// <summary>
	/// Represents an ItemIdList object (Shell Pidl)
	/// </summary>
	public partial class ItemIdList : ItemIdListBase2, IComparable<ItemIdList>
	{

		#region Members

		private string _ParentPath;

		private string _Path;

		[ThreadStatic]
		private static IKnownFolderManager _KnownFolderManager;

		private static ItemIdList _ControlPanel;

		private IShellItemNative _NativeItem;

		private static object _HandleLock = new object();

		/// <summary>
		/// Represents an empty pidl
		/// </summary>
		public readonly static ItemIdList EmptyIdList = new ItemIdList();

		private static ItemIdList _Desktop = new ItemIdList(Environment.SpecialFolder.Desktop);

		#endregion

		#region Constructors

		/// <summary>
		/// Initializes a new ItemIdList to an empty ItemIdList
		/// </summary>
		public ItemIdList() : base(IntPtr.Zero)
		{
		}

		internal ItemIdList(IntPtr handle) : base(handle)
		{
		}

		internal ItemIdList(IntPtr handle, IShellItemNative native) : this(handle)
		{
			_NativeItem = native;
		}

		/// <summary>
		/// Initializes a new instance of the ItemIdList class from the desired <see cref="Environment.SpecialFolder"/>
		/// </summary>
		/// <param name="aSpecialFolder">The <see cref="Environment.SpecialFolder"/> value.</param>
		public ItemIdList(Environment.SpecialFolder aSpecialFolder)
			: base(IntPtr.Zero)
		{
			Path = Environment.GetFolderPath(aSpecialFolder);
		}

		/// <summary>
		/// Initializes a new instance of the ItemIdList class from a supplied path name.
		/// </summary>
		/// <param name="aPath">The path as a <see cref="T:System.String"/></param>
		public ItemIdList(string aPath) : base(IntPtr.Zero)
		{
			Path = aPath;
		}

		internal ItemIdList(IShellItemNative aItem) : base(IntPtr.Zero)
		{
			var idl = SHGetIdListFromItem(aItem);

			if (idl != IntPtr.Zero)
				Handle = idl;
		}

		internal ItemIdList(IShellFolder aShellFolder, string aPath) : base(IntPtr.Zero)
		{
			int eaten, attributes = 0;

			if (aShellFolder == null)
				aShellFolder = ShellApi.Desktop;

			if (ShellApi.Succeeded(aShellFolder.ParseDisplayName(IntPtr.Zero, IntPtr.Zero, aPath, out eaten, out var idl, ref attributes)))
				Handle = idl;

			_Path = aPath;
		}

		/// <summary>
		/// A null or empty path yields the Drives folder, and a bare "\\" yields the Network folder
		/// while keeping "\\" as its path.
		/// </summary>
		internal static ItemIdList FromPathSmart(IShellFolder aShellFolder, string aPath)
		{
			ItemIdListBase2 ret = null;

			if (string.IsNullOrEmpty(aPath))
				ret = new ItemIdList(GetForSpecialFolder(ShellFolder.Drives));
			else if (aPath.Equals(@"\\"))
				ret = new ItemIdList(GetForSpecialFolder(ShellFolder.Network)) { _Path = aPath };
			else
				ret = new ItemIdList(aShellFolder, aPath);

			return ret as ItemIdList;
		}

		#endregion

		#region Parse

		/// <summary>
		/// Parse a filesystem path string to return a ItemIdList object that respresents it.
		/// </summary>
		/// <param name="p_DisplayPath">The path to parse.</param>
		/// <returns>A ItemIdList object that respresents specified path.</returns>
		public static ItemIdList Parse(string p_DisplayPath)
		{
			ItemIdList ret = new ItemIdList(p_DisplayPath);

			if (ret.IsInvalid)
			{
				ret.Dispose();
				IntPtr idl = ParseDisplayPath(p_DisplayPath);

				if (idl != IntPtr.Zero)
					ret = new ItemIdList(idl);
				else ret = null;
			}

			return ret;
		}

		internal static ItemIdList Parse(IShellItemNative item)
		{
			IntPtr idl = SHGetIdListFromItem(item);

			if (idl != IntPtr.Zero)
				return new ItemIdList(idl, item);

			return null;
		}

		#endregion

		#region Private Members

		internal IShellItemNative _Native => NativeShellItem;

		/// <summary>
		/// Lazily resolved on first use. It tries the Control Panel class id path first and falls
		/// back to the special folder lookup when that does not parse.
		/// </summary>
		internal static ItemIdList ControlPanel
		{
			get
			{
				if (_ControlPanel is null)
				{
					_ControlPanel = Parse("::{26EE0668-A00A-44D7-9371-BEB064C98683}");

					if (_ControlPanel is null)
						_ControlPanel = GetForSpecialFolder(ShellFolder.Controls);
				}

				return _ControlPanel;
			}
		}

		private static Dictionary<ShellFolder, ItemIdList> _SpecialFolderDictionary;

		private static Dictionary<ShellFolder, ItemIdList> _SpecialFolderIDLs
		{
			get
			{
				if (_SpecialFolderDictionary is null)
					CreateSpecialFolderDictionary();

				return _SpecialFolderDictionary;
			}
		}

		#endregion

		#region Implementation

		/// <summary>
		/// Takes a temporary IUnknown reference only for the native call and always releases it.
		/// The returned id list belongs to the caller, and a zero pointer means failure.
		/// </summary>
		internal static IntPtr SHGetIdListFromItem(IShellItemNative aNative)
		{
			IntPtr ptr = Marshal.GetIUnknownForObject(aNative);

			try
			{
				IntPtr pidl;

				int hr = ShellApi.NativeMethods.SHGetIDListFromObject(ptr, out pidl);

				if (ShellApi.Succeeded(hr))
					return pidl;
				else return IntPtr.Zero;
			}
			finally
			{
				Marshal.Release(ptr);
			}
		}

		/// <summary>Releases the unmanaged resources used by the ShellObject and optionally releases the managed resources.</summary>
		/// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
		protected override void Dispose(bool disposing)
		{
			if (_NativeItem != null && Marshal.IsComObject(_NativeItem))
				Marshal.ReleaseComObject(_NativeItem);

			if (_FolderObject != null && Marshal.IsComObject(_FolderObject))
				Marshal.ReleaseComObject(_FolderObject);

			base.Dispose(disposing);
		}

		#endregion

		#region Properties

		/// <summary>
		/// Tells us if this <see cref="ItemIdList"/> is invalid.
		/// </summary>
		public override bool IsInvalid => Handle == IntPtr.Zero;

		internal new IntPtr Handle
		{
			get
			{
				return base.Handle;
			}
			// Assigning a new handle frees the previous id list first and clears every cached
			// value derived from it. Without this reset, the path, parent path, folder flag and
			// special folder would describe the old item.
			private set
			{
				ReleaseHandle();
				base.Handle = value;
				_SpecialFolder = null;
				_Path = null;
				_ParentPath = null;
				_IsFolder = null;
			}
		}

		/// <summary>
		/// Binds the shell item to its folder handler once and caches the result. It stays null
		/// when there is no native item or the bind fails.
		/// </summary>
		internal IShellFolder _Folder
		{
			get
			{
				if (_FolderObject == null && _Native != null)
				{
					IntPtr ptr = default(IntPtr);
					Guid riid = new Guid(ShellApi.SID_IShellFolder), bhid = new Guid(ShellApi.SID_BHID_SFObject);

					if (ShellApi.Succeeded(this._Native.BindToHandler(IntPtr.Zero, ref bhid, ref riid, out ptr)))
					{
						_FolderObject = (IShellFolder)Marshal.GetObjectForIUnknown(ptr);
						Marshal.Release(ptr);
					}
				}

				return _FolderObject;
			}
		}

		/// <summary>
		/// Tells us if this ItemIdList is the root of a namespace.
		/// </summary>
		public bool IsRootOfNamespace => Count == 0;

		/// <summary>
		/// Gets the path of this ItemIdList.
		/// </summary>
		public string Path
		{
			get
			{
				if (!string.IsNullOrEmpty(_Path))
					return _Path;

				return ProcessData.GetNameFromPidl(Handle);
			}
			// Resolves the path to an id list, then caches the shell's own name for it. If parsing
			// fails or the shell returns no name, the raw input string is kept so that Path is
			// never empty after a non-empty assignment.
			private set
			{
				var idl = SHGetIdListFromObject((IShellFolder)null, value);

				Handle = idl;

				if (!IsInvalid)
					_Path = Path;

				if (string.IsNullOrEmpty(_Path))
					_Path = value;
			}
		}

		/// <summary>
		/// Gets the display path (localized) for the current item. This may not be a parseable path.
		/// </summary>
		public string DisplayPath => GetItemDisplayName2(SIGDN.SIGDN_DESKTOPABSOLUTEEDITING);

		/// <summary>
		/// Gets the value that determines if this <see cref="ItemIdList"/> is a folder.
		/// </summary>
		/// <value><b>true</b> if this item is a folder; <b>false</b> otherwise.</value>
		public bool IsFolder
		{
			get
			{
				// Before Vista, the desktop is treated as a folder without querying its
				// attributes.
				if (!_IsFolder.HasValue)
					_IsFolder = (!ShellBrowserBase.IsVistaOrLater && SpecialFolder == ShellFolder.Desktop) || HasAttributes(SFGAOF.SFGAO_FOLDER);

				return _IsFolder.Value;
			}
			internal set => _IsFolder = value;
		}

		/// <summary>
		/// Gets the parent path of this ItemIdList
		/// </summary>
		public string ParentPath
		{
			get
			{
				// The parent path is computed once. When the path is empty, the empty value is
				// cached as it is.
				if (_ParentPath is null)
					if (!string.IsNullOrEmpty(Path))
						_ParentPath = PathCollection.GetParentPathFromPath(Path);
					else _ParentPath = Path;

				return _ParentPath;
			}
		}

		private string GetItemDisplayName2(SIGDN sigdnName)
		{
			IntPtr ptr = IntPtr.Zero;
			string ret;

			if (_Native is null)
			{
				return string.Empty;
			}
			else if (ShellApi.Succeeded(_Native.GetDisplayName(sigdnName, out ptr)) && ptr != IntPtr.Zero)
			{
				ret = Marshal.PtrToStringUni(ptr);
				Marshal.FreeCoTaskMem(ptr);
				ptr = IntPtr.Zero;

				return ret;
			}
			else
			{
				return string.Empty;
			}
		}

		/// <summary>
		/// Gets the item's friendly caption name.
		/// </summary>
		public string Caption => GetItemDisplayName2(SIGDN.SIGDN_PARENTRELATIVE);

		/// <summary>
		/// Gets the item's name.
		/// </summary>
		public string Name
		{
			get
			{
				string name;

				name = GetItemDisplayName2(SIGDN.SIGDN_FILESYSPATH);

				// File system paths are cut to their last segment, but drive roots are kept whole.
				// Items with no file system path yield an empty name.
				if (name != string.Empty && !PathCollection.IsDrive(name))
					name = RenneBex.IO.Path.GetFileName(name);

				return name;
			}
		}

		/// <summary>
		/// Gets the <see cref="ShellFolder"/> value that corresponds to a recognized folder. <see cref="ShellFolder.Unknown"/> if not a recognized known folder.
		/// </summary>
		public ShellFolder SpecialFolder
		{
			get
			{
				if (!_SpecialFolder.HasValue)
					_SpecialFolder = DetectSpecialFolder();

				return _SpecialFolder.Value;
			}
		}

		internal System.Runtime.InteropServices.ComTypes.IStream _Stream
		{
			get
			{
				System.Runtime.InteropServices.ComTypes.IStream ret = null;
				if (_Native != null)
				{
					Guid bid = typeof(System.Runtime.InteropServices.ComTypes.IStream).GUID, bh = ShellApi.BHID_Stream;
					IntPtr ptr = IntPtr.Zero;
					IBindCtx ctx = null;

					// Bind options are set to share-deny-none so the stream can be opened while
					// other handles to the file are open.
					if (ShellApi.Succeeded(ShellApi.NativeMethods.CreateBindCtx(0, out ctx)))
					{
						BIND_OPTS sa = default(BIND_OPTS);
						sa.cbStruct = Marshal.SizeOf(sa);
						sa.grfMode = (int)STGM.STGM_SHARE_DENY_NONE;
						ctx.SetBindOptions(ref sa);
					}

					if (ShellApi.Succeeded(_Native.BindToHandler(Marshal.GetIUnknownForObject(ctx), ref bh, ref bid, out ptr)))
					{
						ret = (System.Runtime.InteropServices.ComTypes.IStream)Marshal.GetObjectForIUnknown(ptr);
						Marshal.Release(ptr);
					}
				}
				return ret;
			}
		}

		#endregion

		#region Helper Methods

		/// <summary>
		/// Frees the id list with the COM task allocator, which is the allocator the shell uses for
		/// the id lists returned here. The handle is zeroed under a shared lock so that two
		/// releases of the same instance cannot free it twice.
		/// </summary>
		protected sealed override bool ReleaseHandle()
		{
			if (!IsInvalid)
				lock (_HandleLock)
				{
					Marshal.FreeCoTaskMem(base.Handle);
					base.Handle = IntPtr.Zero;
				}

			return true;
		}

		/// <summary>
		/// Returns an <see cref="ItemIdList"/> instance for the specified special folder.
		/// </summary>
		/// <param name="aSpecialFolder">The <see cref="ShellFolder"/> enum value.</param>
		/// <returns>A valid <see cref="ItemIdList"/> object.</returns>
		public static ItemIdList GetForSpecialFolder(ShellFolder aSpecialFolder)
		{
			// Before Windows 10, Quick Access falls back to the Links folder.
			if (aSpecialFolder == ShellFolder.QuickAccess && !ShellBrowserBase.IsWindows10OrLater)
				aSpecialFolder = ShellFolder.Links;

			_SpecialFolderIDLs.TryGetValue(aSpecialFolder, out var ret);

			return ret;
		}

		/// <summary>
		/// Checks if ItemIdList corresponds to a specified special folder.
		/// </summary>
		/// <param name="aShellFolder">A <see cref="ShellFolder"/>enum.</param>
		/// <returns>true if the id list belongs to the specified folder.</returns>
		public bool IsSpecialFolder(ShellFolder aShellFolder)
		{
			bool ret;

			// A cached special folder answers immediately. Otherwise a match found by comparison
			// is cached, but a mismatch is not.
			if (_SpecialFolder.HasValue)
				return _SpecialFolder.GetValueOrDefault() == aShellFolder;

			ret = CompareTo(GetForSpecialFolder(aShellFolder)) == 0;

			if (ret)
				_SpecialFolder = aShellFolder;

			return ret;
		}

		/// <summary>
		/// Checks if ItemIdList corresponds to any <see cref="ShellFolder"/> in aShellFolders.
		/// </summary>
		/// <param name="pShellFolders">A <see cref="ShellFolder"/>or array of <see cref="ShellFolder"/>.</param>
		/// <returns>true if this id list belongs to any of the specified folders.</returns>
		public bool IsSpecialFolder(params ShellFolder[] pShellFolders)
		{
			foreach (ShellFolder folder in pShellFolders)
				if (IsSpecialFolder(folder))
					return true;
			return false;
		}

		internal bool IsParentIdOf(ShellFolder aFolder) => GetForSpecialFolder(aFolder).IsParentOf(this);

		#endregion

		#region Operators

		/// <summary>
		/// HashCode override.
		/// </summary>
		/// <returns>Hashval</returns>
		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		public override bool Equals(object obj)
		{
			if (obj is ItemIdList idl)
				return Equals(idl);

			return false;
		}

		/// <summary>
		/// Determines whether the specified ItemIdList is equal to the current ItemIdList
		/// </summary>
		/// <param name="other">The ItemIdList to compare to the current one.</param>
		/// <returns>True if both ItemIdList are equal, False otherwise.</returns>
		public bool Equals(ItemIdList other)
		{
			return Equals(other, ItemIdListComparison.Display);
		}

		/// <summary>
		/// Determines whether the specified ItemIdList is equal to the current ItemIdList using the given comparison.
		/// </summary>
		/// <param name="other">The ItemIdList to compare to the current one.</param>
		/// <param name="comparison">The comparison to use.</param>
		/// <returns>True if both ItemIdList are equal, False otherwise.</returns>
		public bool Equals(ItemIdList other, ItemIdListComparison comparison)
		{
			if (other == null)
				return false;

			// An item with no id list is never equal to anything, including itself, because this
			// check runs before the reference test.
			if (this.Handle == IntPtr.Zero)
				return false;
			if (other.Handle == IntPtr.Zero)
				return false;

			// When both lists are non-empty and a path is known, equality is decided by path
			// comparison alone and the comparison argument is ignored. Only root items, or items
			// with no path, fall through to the structural compare.
			if (Math.Min(Count, other.Count) > 0 && this.Path != string.Empty)
				return PathCollection.SamePath(this.Path, other.Path);

			if ((object)this == (object)other)
				return true;

			if (Count != other.Count)
				return false;

			return CompareTo(other, comparison) == 0;
		}

		#endregion

		#region Comparison

		/// <summary>
		/// Compares this pidl to the supplied one
		/// </summary>
		/// <param name="other">The ItemIdList to compare to.</param>
		/// <returns><b>Zero</b> if they are equal; <b>Less than zero</b> If this ItemIdList is less than the specified ItemIdList, or <b>Greater than zero</b> if greater.</returns>
		public int CompareTo(ItemIdList other)
		{
			return CompareTo(other, ItemIdListComparison.Display);
		}

		#endregion

		#region ILUtil

		/// <summary>
		/// Retrieves the last element part of this ItemIdList (only works for file paths)
		/// </summary>
		/// <returns>An ItemIdList</returns>
		public ItemIdList LastPart()
		{
			return Count > 0 ? GetPart(Count - 1, 1) : this;
		}

		/// <summary>
		/// Verify if this item has the given flag attribute set.
		/// </summary>
		/// <param name="pAttributes">Attribute flag (<see cref="SFGAOF"/>) to check</param>
		/// <returns><b>true</b> if this has the attribute flag; <b>false</b> otherwise.</returns>
		public bool HasAttributes(SFGAOF pAttributes)
		{
			SFGAOF ret;

			if (_Native == null)
				return false;

			// True only when every requested flag is set, not when just some of them are.
			if (ShellApi.Succeeded(_Native.GetAttributes(pAttributes, out ret)))
				return pAttributes == ret;

			return false;
		}

		/// <summary>
		/// Gets the ItemIdList of the target if this is a link, otherwise gets this ItemIdList.
		/// </summary>
		public ItemIdList LinkTarget
		{
			get
			{
				try
				{
					object o;

					// Falls back to this item when there is no link target or the lookup throws.
					o = ShellApi.GetLinkTargetIdList(Path);

					if (o == null)
						o = this;
					return o as ItemIdList;
				}
				catch (Exception)
				{
				}

				return this;
			}
		}

		#endregion

		/// <summary>
		/// Reloads this instance updating and refreshing the pidl data.
		/// </summary>
		/// <returns><br><b>true</b> if the refresh operation succeededs </br><br>and </br><b>false</b> otherwise</br></returns>
		public bool Reload()
		{
			object item = null;
			bool ret = false;
			var ptr = IntPtr.Zero;

			// Asks the shell item to refresh itself first. If that yields no id list, the path is
			// re-parsed, except for links.
			if (_Native is IShellItem2Native)
			{
				try
				{
					IShellItem2Native thisName;

					item = _Native as IShellItem2Native;
					thisName = item as IShellItem2Native;

					if (ShellApi.Succeeded(thisName.Update(null)))
						ptr = SHGetIdListFromItem((IShellItemNative)thisName);
				}
				catch (Exception)
				{
					ptr = IntPtr.Zero;
				}
			}

			if (ptr == IntPtr.Zero && !HasAttributes(SFGAOF.SFGAO_LINK) && !string.IsNullOrEmpty(Path))
				ptr = SHGetIdListFromObject((IShellFolder)null, Path);

			if (ptr != IntPtr.Zero)
			{
				ret = true;
				Handle = ptr;
			}

			return ret;
		}

		internal PropVariant GetPropertyValue(SHCOLUMNID pStorage)
		{
			PropVariant ret = default(PropVariant);
			IShellItem2Native item;

			// Returns an empty PropVariant when the system predates Vista or the item does not
			// support property access. Off Windows the shell stand-in has the property system.
			if ((ShellBrowserBase.IsVistaOrLater || !OSVersion.IsWindows) && _Native is IShellItem2Native)
			{
				item = _Native as IShellItem2Native;
				item.GetProperty(ref pStorage, out ret);
			}

			return ret;
		}

		/// <summary>
		/// Gets an object representing the value of the specified <see cref="SHCOLUMNID"/>. 
		/// </summary>
		/// <param name="pShellColumnID">The <see cref="SHCOLUMNID"/> for the desired property.</param>
		/// <returns>An object containing the value of the specified <see cref="SHCOLUMNID"/></returns>
		public object GetPropertyVariantValue(SHCOLUMNID pShellColumnID)
		{
			object ret = null;

			// Returns null before Vista.
			if (ShellBrowserBase.IsVistaOrLater || !OSVersion.IsWindows)
			{
				var variant = GetPropertyValue(pShellColumnID);

				ShellApi.NativeMethods.PropVariantToVariant(ref variant, out ret);
			}

			return ret;
		}

		/// <summary>
		/// Gets the displayable string value for the specified <see cref="SHCOLUMNID"/> in this <see cref="ShellFolder"/>.
		/// </summary>
		/// <param name="pShellColumnId">The <see cref="SHCOLUMNID"/> to retrieve..</param>
		/// <returns>A string value, as required by the <see cref="SHCOLUMNID"/>.</returns>
		public string GetPropertyDisplayValue(SHCOLUMNID pShellColumnId)
		{
			var value = GetPropertyVariantValue(pShellColumnId);
			return PropertySystemHelper.VariantToString(value, pShellColumnId);
		}

		/// <summary>
		/// Returns the id list of the desktop folder
		/// </summary>
		internal static ItemIdList Desktop => _Desktop;

		#region Helper methods for the ItemIdList functions

		private static IntPtr AllocateMemory(int cb)
		{
			return Marshal.AllocCoTaskMem(cb);
		}

		/// <summary>
		/// Gets the size of a pidl.
		/// </summary>
		/// <param name="idList">The pidl whose size is required</param>
		/// <returns>size of the pidl in bytes</returns>
		protected static int GetPidlSize(IntPtr idList)
		{
			int backup = 0, cb = 0;

			if (idList == IntPtr.Zero)
				return 0;

			cb = Marshal.ReadInt16(idList);

			// Read the whole idlist (which ends by two null bytes)
			while (cb != 0)
			{
				backup += cb;
				idList = ShellApi.NativeMethods.ILGetNext(idList);
				cb = Marshal.ReadInt16(idList);
			}

			// Add lastItem bytes (which do not get counted in the above loop)
			backup += 2;

			return backup;
		}

		/// <summary>
		/// Gets the <see cref="ItemIdList"/> count.
		/// </summary>
		/// <param name="idList">Pidl pointer.</param>
		/// <returns>Returns the pidl count.</returns>
		protected static int GetPidlCount(IntPtr idList)
		{
			int cnt = 0, cb = 0;

			if (idList == IntPtr.Zero)
				return 0;

			cb = Marshal.ReadInt16(idList);

			// Walk the ItemIDList.
			while (cb != 0)
			{
				cnt++;
				// Get the next [sub] item.
				idList = ShellApi.NativeMethods.ILGetNext(idList);
				cb = Marshal.ReadInt16(idList);
			}

			return cnt;
		}

		#endregion

		#region 'Tmp'


		/// <summary>
		/// Returns the name of the <see cref="IShellFolder"/>/<see cref="IShellItemNative"/> name
		/// </summary>
		/// <param name="lpcesi">The <see cref="STRRET"/> value pointer</param>
		/// <returns>A string value representing the item name</returns>
		internal static string GetFolderComboItemName(STRRET lpcesi)
		{
			return GetFolderComboItemName((ItemIdList)null, lpcesi);
		}

		#endregion

		#region Shell API Stuff

		/// <summary>
		/// Returns a copy of the unmanaged item id list <paramref name="source"/>
		/// </summary>
		/// <param name="source">The source unmanaged item id list whose copy is required,</param>
		/// <returns>An unmanaged item id list.</returns>
		public static IntPtr CopyItemIdList(IntPtr source)
		{
			return ShellApi.NativeMethods.ILClone(source);
		}

		/// <summary>
		/// Builds the id list for one folder value. Quick Access and Links are parsed from shell
		/// class ids. On Vista or later, other values use the known-folder id when one is mapped
		/// and fall back to the CSIDL lookup otherwise. Older systems use CSIDL only, and only for
		/// non-negative values.
		/// </summary>
		private static ItemIdList GetForSpecialFolderNonStatic(ShellFolder aShellFolder)
		{
			IntPtr pidl = IntPtr.Zero;
			ItemIdList ret = null;

			switch (aShellFolder)
			{
				case ShellFolder.QuickAccess:
					ret = new ItemIdList($"shell:::{ShellApi.FolderClassId_QuickAccess}");
					break;
				case ShellFolder.Links:
					{
						ret = new ItemIdList($"shell:::{ShellApi.FolderClassId_Favorites}");
						break;
					}
				default:
					{
						if (ShellBrowserBase.IsVistaOrLater)
						{
							if (!ShellApi.KnownFolders.ContainsKey(aShellFolder)
								|| !ShellApi.Succeeded(ShellApi.NativeMethods.SHGetKnownFolderIDList(ShellApi.KnownFolders[aShellFolder],
									(uint)KnownFolderFlags.KF_FLAG_DEFAULT, IntPtr.Zero, out pidl)))
								ShellApi.Succeeded(ShellApi.NativeMethods.SHGetSpecialFolderLocation(IntPtr.Zero, (CSIDL)aShellFolder, out pidl));
						}
						else
						{
							if (aShellFolder >= 0)
								ShellApi.Succeeded(ShellApi.NativeMethods.SHGetSpecialFolderLocation(IntPtr.Zero, (CSIDL)aShellFolder, out pidl));
						}
						ret = new ItemIdList(pidl);
						break;
					}
			}

			// Generic values are tagged Invalid rather than with their own value, so that an
			// unresolved handle is never reported as a recognised special folder.
			if (aShellFolder == ShellFolder.FileSystemFolder || aShellFolder == ShellFolder.Unknown)
				ret._SpecialFolder = ShellFolder.Invalid;
			else
				ret._SpecialFolder = aShellFolder;

			return ret;
		}

		private static IntPtr SHGetIdListFromObject(IShellFolder aFolder, string aPath)
		{
			IntPtr idl = IntPtr.Zero;

			// An empty path maps to the My Computer (drives) folder.
			if (aPath.Length == 0)
			{
				ShellApi.NativeMethods.SHGetSpecialFolderLocation(IntPtr.Zero, CSIDL.CSIDL_DRIVES, out idl);
				return idl;
			}

			if (PathCollection.IsDrive(aPath))
				PathCollection.IncludeTrailingPathDelimiter(aPath);

			IntPtr pidlOwner = IntPtr.Zero;

			// A UNC path is parsed against the desktop folder with an owner handle instead of
			// through the quick path APIs below.
			if (PathCollection.IsUNCPath(aPath))
				pidlOwner = Process.GetCurrentProcess().Handle;
			else
				pidlOwner = System.IntPtr.Zero;

			// Tries the cheap path conversion first, then SHParseDisplayName. Both are skipped
			// when a folder or an owner was given.
			if (aFolder == null && pidlOwner == IntPtr.Zero)
			{
				idl = ShellApi.NativeMethods.ILCreateFromPathW(aPath);

				if (idl != IntPtr.Zero)
					return idl;

				if (ShellApi.Succeeded(ShellApi.NativeMethods.SHParseDisplayName(aPath, IntPtr.Zero, out idl, 0, out uint attr)) && idl != IntPtr.Zero)
					return idl;
			}

			// The desktop folder is always used as the final parser, whatever folder was passed
			// in.
			aFolder = ShellApi.Desktop;
			int rslt = 0, eaten, attributes = 0;
			IntPtr pidl = IntPtr.Zero;

			if (aFolder != null)
				rslt = aFolder.ParseDisplayName(pidlOwner, IntPtr.Zero, aPath, out eaten, out pidl, ref attributes);

			if (ShellApi.Succeeded(rslt))
				idl = pidl;

			return idl;
		}

		/// <summary>
		/// Fallback for display paths that do not parse directly. The first segment picks the
		/// special folder to start from, and then the Desktop root and the Drives root are each
		/// tried. Returns a zero pointer when nothing resolves or when the path has no segments.
		/// </summary>
		private static IntPtr ParseDisplayPath(string p_DisplayPath)
		{
			IntPtr ret = IntPtr.Zero, pidl;
			ShellFolder shellfolder;
			string[] paths;

			paths = p_DisplayPath.Split(new char[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);

			if (paths.Length == 0)
				return ret;

			pidl = SHSimpleIDListFromPath(paths[0]);

			if (pidl != IntPtr.Zero && paths.Length == 1)
				return pidl;

			shellfolder = ShellFolder.Desktop;

			if (pidl != IntPtr.Zero)
			{
				using (var item = new ItemIdList(pidl))
				{
					if (!item.IsInvalid && item is ItemIdList && item.SpecialFolder != ShellFolder.FileSystemFolder)
					{
						if (item.SpecialFolder != ShellFolder.Unknown && item.SpecialFolder != ShellFolder.Invalid)
							shellfolder = item.SpecialFolder;

						ret = SHGetIdListFromObject(shellfolder, p_DisplayPath, 1);
					}
				}
			}

			if (ret == IntPtr.Zero)
				ret = SHGetIdListFromObject(ShellFolder.Desktop, p_DisplayPath, 0);

			if (ret == IntPtr.Zero)
				ret = SHGetIdListFromObject(ShellFolder.Drives, p_DisplayPath, 0);

			return ret;
		}

		/// <summary>
		/// Builds the dictionary for every enum value in one pass. A value whose lookup throws is
		/// skipped, so GetForSpecialFolder returns null for it.
		/// </summary>
		private static void CreateSpecialFolderDictionary()
		{
			var enms = Enum.GetValues(typeof(ShellFolder));

			_SpecialFolderDictionary = new Dictionary<ShellFolder, ItemIdList>();

			foreach (ShellFolder sf in enms)
			{
				try
				{
					_SpecialFolderDictionary.Add(sf, GetForSpecialFolderNonStatic(sf));
				}
				catch (Exception)
				{
				}
			}
		}

		#endregion
	}
}
