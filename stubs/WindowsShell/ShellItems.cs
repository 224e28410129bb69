// Linux stand-in for the Windows shell's knowledge of its items: the special folders, parsing, display and type
// names, attributes (SFGAO_*), icons and the detail columns of the managed shell namespace, read from System.IO.
// Every item is given by its absolute id list (see Pidl).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace RenneBex.LinuxShell
{
	internal static class ShellItems
	{
		internal const int S_OK = 0, S_FALSE = 1;
		internal const int E_NOTIMPL = unchecked((int)0x80004001), E_NOINTERFACE = unchecked((int)0x80004002);
		internal const int E_FAIL = unchecked((int)0x80004005), E_INVALIDARG = unchecked((int)0x80070057);
		internal const int E_ACCESSDENIED = unchecked((int)0x80070005), E_FILENOTFOUND = unchecked((int)0x80070002);
		internal const int E_PATHNOTFOUND = unchecked((int)0x80070003), E_ALREADYEXISTS = unchecked((int)0x800700B7);

		/// <summary>The parsing name of Computer (CLSID_MyComputer).</summary>
		internal const string ComputerParsingName = "::{20D04FE0-3AEA-1069-A2D8-08002B30309D}";

		/// <summary>A detail column: title, column id, alignment (LVCFMT_*), width in characters and default state.</summary>
		internal sealed class Column
		{
			public readonly string Title;
			public readonly SHCOLUMNID Id;
			public readonly int Format, Chars;
			public readonly SHCOLSTATE State;

			public Column(string title, SHCOLUMNID id, int format, int chars, SHCOLSTATE state)
			{
				Title = title;
				Id = id;
				Format = format;
				Chars = chars;
				State = state;
			}
		}

		private const SHCOLSTATE Str = SHCOLSTATE.SHCOLSTATE_TYPE_STR, Int = SHCOLSTATE.SHCOLSTATE_TYPE_INT, Date = SHCOLSTATE.SHCOLSTATE_TYPE_DATE;
		private const SHCOLSTATE On = SHCOLSTATE.SHCOLSTATE_ONBYDEFAULT;

		/// <summary>The columns of the desktop and of file system folders.</summary>
		internal static readonly Column[] FileColumns =
		{
			new Column("Name", SHCOLUMNID.ShellColumnName, 0, 30, Str | On),
			new Column("Size", SHCOLUMNID.ShellColumnSize, 1, 10, Int | On),
			new Column("Type", SHCOLUMNID.ShellColumnType, 0, 20, Str | On),
			new Column("Date modified", SHCOLUMNID.ShellColumnWriteTime, 0, 20, Date | On),
			new Column("Date created", SHCOLUMNID.ShellColumnCreateTime, 0, 20, Date),
			new Column("Date accessed", SHCOLUMNID.ShellColumnAccessTime, 0, 20, Date),
			new Column("Attributes", SHCOLUMNID.ShellColumnAttributes, 0, 10, Str),
		};

		/// <summary>The columns of Computer.</summary>
		internal static readonly Column[] DriveColumns =
		{
			new Column("Name", SHCOLUMNID.ShellColumnName, 0, 30, Str | On),
			new Column("Type", SHCOLUMNID.ShellColumnType, 0, 20, Str | On),
			new Column("Total Size", SHCOLUMNID.ShellColumnVolumeFullCapacity, 1, 15, Int | On),
			new Column("Free Space", SHCOLUMNID.ShellColumnVolumeFreeSize, 1, 15, Int | On),
			new Column("File System", SHCOLUMNID.ShellColumnVolumeFilesystem, 0, 15, Str),
			new Column("Percent Full", SHCOLUMNID.ShellColumnVolumePercentageOccupied, 1, 10, Int),
		};

		private static readonly string[] s_ImageExtensions = { ".bmp", ".gif", ".ico", ".jpeg", ".jpg", ".png", ".tif", ".tiff" };

		internal static string HomePath => Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);

		/// <summary>The desktop directory: ~/Desktop (or the XDG one) if it exists, else the home folder.</summary>
		internal static string DesktopPath
		{
			get
			{
				string desktop = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
				return !string.IsNullOrEmpty(desktop) && Directory.Exists(desktop) ? desktop : HomePath;
			}
		}

		private static PidlItem? Last(IList<PidlItem> abs) => abs.Count == 0 ? (PidlItem?)null : abs[abs.Count - 1];

		private static bool Exists(string path) => File.Exists(path) || Directory.Exists(path);

		internal static List<PidlItem> Append(IList<PidlItem> abs, IntPtr relative)
		{
			List<PidlItem> items = new List<PidlItem>(abs);
			items.AddRange(Pidl.Read(relative));
			return items;
		}

		/// <summary>The id list of a special folder (CSIDL), or null when there is none here.</summary>
		internal static List<PidlItem> SpecialFolder(int csidl)
		{
			switch ((CSIDL)csidl)
			{
				case CSIDL.CSIDL_DESKTOP:
					return new List<PidlItem>();
				case CSIDL.CSIDL_DRIVES:
					return new List<PidlItem> { new PidlItem(Pidl.Computer, string.Empty) };
				case CSIDL.CSIDL_PERSONAL:
					return new List<PidlItem> { new PidlItem(Pidl.Home, HomePath) };
				case CSIDL.CSIDL_DESKTOPDIRECTORY:
					return Pidl.ItemsOf(DesktopPath);
			}
			if (!Enum.IsDefined(typeof(Environment.SpecialFolder), csidl))
				return null;
			string path = Environment.GetFolderPath((Environment.SpecialFolder)csidl);
			return string.IsNullOrEmpty(path) || !Directory.Exists(path) ? null : Pidl.ItemsOf(path);
		}

		/// <summary>
		/// Parses a name in the folder <paramref name="folder"/> into an absolute id list of an existing item: in the
		/// desktop and Computer a rooted path (the desktop also takes Computer's parsing name), in a file system
		/// folder a relative path. Null when the name names no item.
		/// </summary>
		internal static List<PidlItem> Parse(IList<PidlItem> folder, string name)
		{
			if (string.IsNullOrEmpty(name))
				return null;
			string path = Pidl.ToPath(folder);
			if (folder.Count == 0 && string.Equals(name.TrimEnd('\\', '/'), ComputerParsingName, StringComparison.OrdinalIgnoreCase))
				return SpecialFolder((int)CSIDL.CSIDL_DRIVES);
			if (path == null && name[0] == '/' && (folder.Count == 0 || folder[0].Kind == Pidl.Computer))
				return Exists(name) ? Pidl.ItemsOf(name) : null;
			if (path == null || name[0] == '/')
				return null;
			string[] segments = name.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
			if (segments.Length == 0 || segments.Any(segment => segment == "." || segment == "..") || !Exists(Path.Combine(path, name)))
				return null;
			List<PidlItem> items = new List<PidlItem>(folder);
			items.AddRange(segments.Select(segment => new PidlItem(Pidl.Entry, segment)));
			return items;
		}

		/// <summary>True for the desktop, Computer and existing folders (followed through links).</summary>
		internal static bool IsFolder(IList<PidlItem> abs)
		{
			string path = Pidl.ToPath(abs);
			return path == null || Directory.Exists(path);
		}

		/// <summary>
		/// The children of a folder as EnumObjects gives them (SHCONTF_FOLDERS, _NONFOLDERS, _INCLUDEHIDDEN), sorted
		/// by name; an HRESULT when the folder cannot be read.
		/// </summary>
		internal static int Children(IList<PidlItem> folder, SHCONTF flags, out List<PidlItem> children)
		{
			children = new List<PidlItem>();
			bool folders = (flags & SHCONTF.SHCONTF_FOLDERS) != 0, files = (flags & SHCONTF.SHCONTF_NONFOLDERS) != 0;
			string path = Pidl.ToPath(folder);
			if (path == null)
			{
				if (folders && folder.Count == 0)
					children.AddRange(new[] { new PidlItem(Pidl.Home, HomePath), new PidlItem(Pidl.Computer, string.Empty) });
				else if (folders)
					children.AddRange(Pidl.Drives().Select(root => new PidlItem(Pidl.Drive, root)));
				return S_OK;
			}
			string[] entries;
			try
			{
				entries = Directory.GetFileSystemEntries(path);
			}
			catch (UnauthorizedAccessException)
			{
				return E_ACCESSDENIED;
			}
			catch (IOException)
			{
				return E_PATHNOTFOUND;
			}
			Array.Sort(entries, StringComparer.OrdinalIgnoreCase);
			foreach (string entry in entries)
			{
				string name = Path.GetFileName(entry);
				if ((flags & SHCONTF.SHCONTF_INCLUDEHIDDEN) == 0 && IsHidden(entry))
					continue;
				if (Directory.Exists(entry) ? folders : files)
					children.Add(new PidlItem(Pidl.Entry, name));
			}
			return S_OK;
		}

		private static bool IsHidden(string path)
		{
			return Path.GetFileName(path).StartsWith(".", StringComparison.Ordinal) || Exists(path) && (File.GetAttributes(path) & FileAttributes.Hidden) != 0;
		}

		/// <summary>The name shown for the item (SHGDN_NORMAL, SIGDN_NORMALDISPLAY).</summary>
		internal static string DisplayName(IList<PidlItem> abs)
		{
			PidlItem? last = Last(abs);
			if (last == null)
				return "Desktop";
			switch (last.Value.Kind)
			{
				case Pidl.Home:
					return "Home";
				case Pidl.Computer:
					return "Computer";
				case Pidl.Drive:
					string root = last.Value.Name;
					return (root == "/" ? "File System" : Path.GetFileName(root)) + " (" + root + ")";
				default:
					return last.Value.Name;
			}
		}

		/// <summary>The item's name in the form asked for (SIGDN_*); null when it has none in that form.</summary>
		internal static string Name(IList<PidlItem> abs, SIGDN form)
		{
			string path = Pidl.ToPath(abs);
			switch (form)
			{
				case SIGDN.SIGDN_DESKTOPABSOLUTEPARSING:
					return abs.Count == 0 ? DesktopPath : path ?? ComputerParsingName;
				case SIGDN.SIGDN_PARENTRELATIVEPARSING:
					return abs.Count == 0 ? DesktopPath : path == null ? ComputerParsingName : Last(abs).Value.Kind == Pidl.Entry ? Last(abs).Value.Name : path;
				case SIGDN.SIGDN_DESKTOPABSOLUTEEDITING:
					return path ?? DisplayName(abs);
				case SIGDN.SIGDN_FILESYSPATH:
					return abs.Count == 0 ? DesktopPath : path;
				case SIGDN.SIGDN_URL:
					return path == null ? null : new Uri(path).AbsoluteUri;
				default:
					return DisplayName(abs);
			}
		}

		/// <summary>The item's name in the form asked for by IShellFolder.GetDisplayNameOf flags (SHGDN_*).</summary>
		internal static string Name(IList<PidlItem> abs, SHGNO flags)
		{
			if ((flags & SHGNO.SHGDN_FORPARSING) == 0)
				return DisplayName(abs);
			return Name(abs, (flags & SHGNO.SHGDN_INFOLDER) != 0 ? SIGDN.SIGDN_PARENTRELATIVEPARSING : SIGDN.SIGDN_DESKTOPABSOLUTEPARSING);
		}

		/// <summary>The type name of a file or folder of that name, as SHGetFileInfo gives it without touching the disk.</summary>
		internal static string TypeName(string name, bool folder)
		{
			if (folder)
				return "File folder";
			string extension = Path.GetExtension(name ?? string.Empty);
			switch (extension.ToLowerInvariant())
			{
				case "":
				case ".":
					return "File";
				case ".txt":
					return "Text Document";
				case ".lnk":
					return "Shortcut";
				default:
					return extension.Substring(1).ToUpperInvariant() + " File";
			}
		}

		internal static string TypeName(IList<PidlItem> abs)
		{
			PidlItem? last = Last(abs);
			if (last == null || last.Value.Kind == Pidl.Computer)
				return "System Folder";
			if (last.Value.Kind != Pidl.Drive)
				return TypeName(last.Value.Name, IsFolder(abs));
			switch (new DriveInfo(last.Value.Name).DriveType)
			{
				case DriveType.Removable:
					return "Removable Disk";
				case DriveType.Network:
					return "Network Drive";
				case DriveType.CDRom:
					return "CD Drive";
				case DriveType.Ram:
					return "RAM Disk";
				default:
					return "Local Disk";
			}
		}

		/// <summary>The item's icon in the image lists (ImageLists), the open one for an open folder.</summary>
		internal static int IconIndex(IList<PidlItem> abs, bool open)
		{
			PidlItem? last = Last(abs);
			if (last == null)
				return ImageLists.Desktop;
			switch (last.Value.Kind)
			{
				case Pidl.Home:
					return ImageLists.Home;
				case Pidl.Computer:
					return ImageLists.Computer;
				case Pidl.Drive:
					return ImageLists.Drive;
				default:
					return !IsFolder(abs) ? ImageLists.File : open ? ImageLists.FolderOpen : ImageLists.Folder;
			}
		}

		/// <summary>
		/// The attributes (SFGAO_*) of the item; SFGAO_HASSUBFOLDER is looked up only when asked for in
		/// <paramref name="mask"/>. False when the item does not exist.
		/// </summary>
		internal static bool TryGetAttributes(IList<PidlItem> abs, SFGAOF mask, out SFGAOF attributes)
		{
			const SFGAOF folder = SFGAOF.SFGAO_FOLDER | SFGAOF.SFGAO_FILESYSANCESTOR | SFGAOF.SFGAO_STORAGEANCESTOR;
			attributes = 0;
			string path = Pidl.ToPath(abs);
			if (path == null)
			{
				attributes = folder | SFGAOF.SFGAO_HASSUBFOLDER;
				return true;
			}
			FileAttributes fileAttributes;
			try
			{
				fileAttributes = File.GetAttributes(path);
			}
			catch (IOException)
			{
				return false;
			}
			catch (UnauthorizedAccessException)
			{
				return false;
			}
			bool isFolder = Directory.Exists(path);
			byte kind = Last(abs).Value.Kind;
			attributes = SFGAOF.SFGAO_FILESYSTEM | SFGAOF.SFGAO_CANCOPY | SFGAOF.SFGAO_CANLINK | SFGAOF.SFGAO_HASPROPSHEET
				| (isFolder ? folder | SFGAOF.SFGAO_STORAGE | SFGAOF.SFGAO_DROPTARGET : SFGAOF.SFGAO_STREAM);
			string parent = Path.GetDirectoryName(path);
			if (kind == Pidl.Entry && parent != null && (new DirectoryInfo(parent).Attributes & FileAttributes.ReadOnly) == 0)
				attributes |= SFGAOF.SFGAO_CANRENAME | SFGAOF.SFGAO_CANDELETE | SFGAOF.SFGAO_CANMOVE;
			if (kind == Pidl.Entry && IsHidden(path))
				attributes |= SFGAOF.SFGAO_HIDDEN | SFGAOF.SFGAO_GHOSTED;
			if (!isFolder && (fileAttributes & FileAttributes.ReadOnly) != 0)
				attributes |= SFGAOF.SFGAO_READONLY;
			if ((fileAttributes & FileAttributes.ReparsePoint) != 0 || (!isFolder && string.Equals(Path.GetExtension(path), ".lnk", StringComparison.OrdinalIgnoreCase)))
				attributes |= SFGAOF.SFGAO_LINK;
			if (kind == Pidl.Drive && new DriveInfo(path).DriveType == DriveType.Removable)
				attributes |= SFGAOF.SFGAO_REMOVABLE;
			if (isFolder && (mask & SFGAOF.SFGAO_HASSUBFOLDER) != 0 && HasSubFolder(path))
				attributes |= SFGAOF.SFGAO_HASSUBFOLDER;
			return true;
		}

		private static bool HasSubFolder(string path)
		{
			try
			{
				return Directory.EnumerateDirectories(path).Any();
			}
			catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
			{
				return false;
			}
		}

		/// <summary>True for files whose thumbnail is their picture.</summary>
		internal static bool IsImage(string path)
		{
			return path != null && s_ImageExtensions.Contains(Path.GetExtension(path).ToLowerInvariant()) && File.Exists(path);
		}

		internal static Column[] ColumnsOf(IList<PidlItem> folder)
		{
			return folder.Count == 1 && folder[0].Kind == Pidl.Computer ? DriveColumns : FileColumns;
		}

		/// <summary>The value of a column of the item (GetDetailsEx): strings, ulong sizes, UTC DateTimes, uint attributes.</summary>
		internal static object Value(IList<PidlItem> abs, SHCOLUMNID id)
		{
			if (id == SHCOLUMNID.ShellColumnName)
				return DisplayName(abs);
			if (id == SHCOLUMNID.ShellColumnType)
				return TypeName(abs);
			string path = Pidl.ToPath(abs);
			if (path == null || !Exists(path))
				return null;
			if (Last(abs).Value.Kind == Pidl.Drive)
			{
				DriveInfo drive = new DriveInfo(path);
				if (id == SHCOLUMNID.ShellColumnVolumeFullCapacity)
					return (ulong)drive.TotalSize;
				if (id == SHCOLUMNID.ShellColumnVolumeFreeSize)
					return (ulong)drive.AvailableFreeSpace;
				if (id == SHCOLUMNID.ShellColumnVolumeFilesystem)
					return drive.DriveFormat;
				if (id == SHCOLUMNID.ShellColumnVolumePercentageOccupied)
					return drive.TotalSize == 0 ? 0u : (uint)((drive.TotalSize - drive.TotalFreeSpace) * 100 / drive.TotalSize);
			}
			FileSystemInfo info = Directory.Exists(path) ? (FileSystemInfo)new DirectoryInfo(path) : new FileInfo(path);
			if (id == SHCOLUMNID.ShellColumnSize)
				return info is FileInfo ? (object)(ulong)((FileInfo)info).Length : null;
			if (id == SHCOLUMNID.ShellColumnWriteTime)
				return info.LastWriteTimeUtc;
			if (id == SHCOLUMNID.ShellColumnCreateTime)
				return info.CreationTimeUtc;
			if (id == SHCOLUMNID.ShellColumnAccessTime)
				return info.LastAccessTimeUtc;
			if (id == SHCOLUMNID.ShellColumnAttributes)
				return (uint)info.Attributes;
			return null;
		}

		/// <summary>The text of a column of the item (GetDetailsOf), formatted as the shell shows it.</summary>
		internal static string Text(IList<PidlItem> abs, Column column)
		{
			object value = Value(abs, column.Id);
			if (value == null)
				return string.Empty;
			if (value is DateTime)
				return ((DateTime)value).ToLocalTime().ToString("g", CultureInfo.CurrentCulture);
			if (column.Id == SHCOLUMNID.ShellColumnSize)
				return string.Format(CultureInfo.CurrentCulture, "{0:N0} KB", ((ulong)value + 1023) / 1024);
			if (column.Id == SHCOLUMNID.ShellColumnVolumeFullCapacity || column.Id == SHCOLUMNID.ShellColumnVolumeFreeSize)
				return ShellApi.NativeMethods.FormatByteSize((long)(ulong)value, false);
			if (column.Id == SHCOLUMNID.ShellColumnVolumePercentageOccupied)
				return value + " %";
			if (column.Id == SHCOLUMNID.ShellColumnAttributes)
			{
				FileAttributes attributes = (FileAttributes)(uint)value;
				return new string(new[] { FileAttributes.ReadOnly, FileAttributes.Hidden, FileAttributes.System, FileAttributes.Directory, FileAttributes.Archive }
					.Where(flag => (attributes & flag) != 0).Select(flag => flag.ToString()[0]).ToArray());
			}
			return value.ToString();
		}

		/// <summary>
		/// Fills SHFILEINFO for an item (or, when <paramref name="abs"/> is null, for a name with the given attributes,
		/// as SHGFI_USEFILEATTRIBUTES asks) and returns what SHGetFileInfo returns: the image list with
		/// SHGFI_SYSICONINDEX, otherwise 1.
		/// </summary>
		internal static IntPtr GetFileInfo(IList<PidlItem> abs, string name, FileAttributes fileAttributes, ref SHFILEINFO info, SHGFI flags)
		{
			bool folder = abs != null ? IsFolder(abs) : (fileAttributes & FileAttributes.Directory) != 0;
			bool open = (flags & SHGFI.SHGFI_OPENICON) != 0;
			if ((flags & SHGFI.SHGFI_DISPLAYNAME) != 0)
				info.szDisplayName = abs != null ? DisplayName(abs) : Path.GetFileName(name);
			if ((flags & SHGFI.SHGFI_TYPENAME) != 0)
				info.szTypeName = abs != null ? TypeName(abs) : TypeName(name, folder);
			if ((flags & SHGFI.SHGFI_ATTRIBUTES) != 0)
			{
				SFGAOF mask = (flags & SHGFI.SHGFI_ATTR_SPECIFIED) != 0 ? (SFGAOF)info.dwAttributes : ~SFGAOF.SFGAO_HASSUBFOLDER;
				SFGAOF attributes = 0;
				if (abs != null)
					TryGetAttributes(abs, mask, out attributes);
				info.dwAttributes = (uint)(attributes & mask);
			}
			int icon = abs != null ? IconIndex(abs, open) : !folder ? ImageLists.File : open ? ImageLists.FolderOpen : ImageLists.Folder;
			IntPtr list = ImageLists.Handle((flags & SHGFI.SHGFI_SMALLICON) != 0 ? ImageLists.SHIL_SMALL : ImageLists.SHIL_LARGE);
			if ((flags & SHGFI.SHGFI_ICON) != 0)
				info.hIcon = ImageLists.GetIcon(list, icon);
			if ((flags & (SHGFI.SHGFI_ICON | SHGFI.SHGFI_SYSICONINDEX)) != 0)
				info.iIcon = icon;
			return (flags & SHGFI.SHGFI_SYSICONINDEX) != 0 ? list : new IntPtr(1);
		}

		/// <summary>The string of a STRRET (wide string, offset into the id list or ANSI buffer); frees a wide string.</summary>
		internal static unsafe string FromStrRet(ref STRRET strRet, IntPtr pidl)
		{
			switch (strRet.uType)
			{
				case 0:
					string text = Marshal.PtrToStringUni(strRet.data.pOleStr);
					Marshal.FreeCoTaskMem(strRet.data.pOleStr);
					strRet.data.pOleStr = IntPtr.Zero;
					return text;
				case 1:
					return Marshal.PtrToStringAnsi(pidl + (int)strRet.data.uOffset);
				case 2:
					fixed (STRRET_UNION* data = &strRet.data)
						return Marshal.PtrToStringAnsi((IntPtr)data);
				default:
					return null;
			}
		}

		internal static STRRET ToStrRet(string text)
		{
			STRRET strRet = new STRRET();
			strRet.data.pOleStr = Marshal.StringToCoTaskMemUni(text);
			return strRet;
		}

		/// <summary>The value as a PROPVARIANT: VT_LPWSTR, VT_UI8, VT_UI4 or VT_FILETIME; VT_EMPTY for null.</summary>
		internal static unsafe PropVariant ToPropVariant(object value)
		{
			PropVariant variant = value is string ? new PropVariant((string)value) : default(PropVariant);
			long* data = (long*)((byte*)&variant + 8);
			if (value is ulong)
			{
				variant.vt = (ushort)VarEnum.VT_UI8;
				*data = (long)(ulong)value;
			}
			else if (value is uint)
			{
				variant.vt = (ushort)VarEnum.VT_UI4;
				*data = (uint)value;
			}
			else if (value is DateTime)
			{
				variant.vt = (ushort)VarEnum.VT_FILETIME;
				*data = ((DateTime)value).ToFileTimeUtc();
			}
			return variant;
		}
	}
}
