// Linux stand-in for the Windows shell's folder objects (IShellFolder, IShellFolder2 of the desktop, of Computer
// and of file system folders) and their enumerator (IEnumIDList), over System.IO. Renaming (SetNameOf) renames on
// disk; the context menu comes from ShellVerbMenu, a folder's drop target from FolderDropTarget.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using static RenneBex.LinuxShell.ShellItems;

namespace RenneBex.LinuxShell
{
	internal sealed class ShellFolderObject : IShellFolder, IShellFolder2
	{
		private static readonly Guid IID_IShellFolder2 = typeof(IShellFolder2).GUID;
		private static readonly Guid IID_IContextMenu2 = typeof(IContextMenu2).GUID;
		private const string CFSTR_SHELLIDLIST = "Shell IDList Array";

		/// <summary>The absolute id list of the folder (empty for the desktop).</summary>
		internal readonly List<PidlItem> Items;

		internal ShellFolderObject(IList<PidlItem> items)
		{
			Items = new List<PidlItem>(items);
		}

		private List<PidlItem> Child(IntPtr relative) => Append(Items, relative);

		private static int Result(int order) => (ushort)(short)Math.Sign(order);

		public int ParseDisplayName(IntPtr hwnd, IntPtr pbc, string pszDisplayName, out int pchEaten, out IntPtr ppidl, ref int pdwAttributes)
		{
			pchEaten = 0;
			ppidl = IntPtr.Zero;
			List<PidlItem> item = Parse(Items, pszDisplayName);
			if (item == null)
				return E_FILENOTFOUND;
			if (pdwAttributes != 0)
			{
				SFGAOF attributes;
				TryGetAttributes(item, (SFGAOF)pdwAttributes, out attributes);
				pdwAttributes = (int)(attributes & (SFGAOF)pdwAttributes);
			}
			pchEaten = pszDisplayName.Length;
			ppidl = Pidl.Write(item.Skip(Items.Count));
			return S_OK;
		}

		public int EnumObjects(IntPtr hwnd, SHCONTF grfFlags, out IEnumIDList ppenumIDList)
		{
			List<PidlItem> children;
			int hr = Children(Items, grfFlags, out children);
			ppenumIDList = hr == S_OK ? new IdListEnumerator(children, 0) : null;
			if (hr == S_OK && Pidl.ToPath(Items) != null)
				ChangeNotify.Enumerated(Pidl.ToPath(Items));
			return hr;
		}

		public int BindToObject(IntPtr pidl, IntPtr pbc, Guid riid, out IShellFolder ppv)
		{
			ppv = null;
			List<PidlItem> item = Child(pidl);
			if (riid != ShellApi.IID_IShellFolder && riid != IID_IShellFolder2)
				return E_NOINTERFACE;
			// As the shell binds an id list without the disk, a folder that is gone still binds (its enumeration fails).
			if (!IsFolder(item) && File.Exists(Pidl.ToPath(item)))
				return E_NOINTERFACE;
			ppv = new ShellFolderObject(item);
			return S_OK;
		}

		public int BindToStorage(IntPtr pidl, IntPtr pbc, Guid riid, out IntPtr ppv)
		{
			ppv = IntPtr.Zero;
			return E_NOTIMPL;
		}

		/// <summary>
		/// Compares two id lists relative to this folder item by item; the first items that differ decide, folders
		/// before files, then in the order of the column (low 16 bits of lParam) for items of this folder and by name
		/// below it.
		/// </summary>
		public int CompareIDs(int lParam, IntPtr pidl1, IntPtr pidl2)
		{
			List<PidlItem> items1 = Pidl.Read(pidl1), items2 = Pidl.Read(pidl2);
			for (int i = 0; i < Math.Min(items1.Count, items2.Count); i++)
			{
				if (items1[i].Kind == items2[i].Kind && items1[i].Name == items2[i].Name)
					continue;
				List<PidlItem> folder = Items.Concat(items1.Take(i)).ToList();
				return Result(Compare(folder, items1[i], items2[i], i == 0 ? lParam & 0xFFFF : 0));
			}
			return Result(items1.Count - items2.Count);
		}

		private static int Compare(List<PidlItem> folder, PidlItem item1, PidlItem item2, int column)
		{
			if (item1.Kind != item2.Kind)
				return item1.Kind - item2.Kind;
			List<PidlItem> abs1 = folder.Concat(new[] { item1 }).ToList(), abs2 = folder.Concat(new[] { item2 }).ToList();
			bool folder1 = IsFolder(abs1), folder2 = IsFolder(abs2);
			if (folder1 != folder2)
				return folder1 ? -1 : 1;
			Column[] columns = ColumnsOf(folder);
			if (column > 0 && column < columns.Length)
			{
				IComparable value1 = Value(abs1, columns[column].Id) as IComparable, value2 = Value(abs2, columns[column].Id) as IComparable;
				int order = value1 == null ? (value2 == null ? 0 : -1) : value2 == null ? 1 : value1.CompareTo(value2);
				if (order != 0)
					return order;
			}
			int byName = ShellApi.NativeMethods.StrCmpLogicalW(DisplayName(abs1), DisplayName(abs2));
			return byName != 0 ? byName : string.CompareOrdinal(item1.Name, item2.Name);
		}

		public int CreateViewObject(IntPtr hwndOwner, ref Guid riid, out object ppv)
		{
			// There is no shell view to host here; the folder's background menu is the verb menu without items.
			ppv = riid == ShellApi.IID_IContextMenu || riid == IID_IContextMenu2 ? new ShellVerbMenu(Pidl.ToPath(Items), null) : null;
			return ppv == null ? E_FAIL : S_OK;
		}

		public int GetAttributesOf(uint cidl, IntPtr[] apidl, ref SFGAOF rgfInOut)
		{
			SFGAOF all = rgfInOut;
			foreach (List<PidlItem> item in cidl == 0 ? new[] { Items } : apidl.Take((int)cidl).Select(Child))
			{
				SFGAOF attributes;
				if (!TryGetAttributes(item, rgfInOut, out attributes))
					return E_FILENOTFOUND;
				all &= attributes;
			}
			rgfInOut = all;
			return S_OK;
		}

		/// <summary>
		/// The context menu (ShellVerbMenu) of file system items, their data object (FileDrop and the shell's id list
		/// array) and, for one picture, its thumbnail extractor.
		/// </summary>
		public int GetUIObjectOf(IntPtr hwndOwner, uint cidl, IntPtr[] apidl, ref Guid riid, IntPtr rgfReserved, out object ppv)
		{
			ppv = null;
			List<PidlItem>[] items = (apidl ?? new IntPtr[0]).Take((int)cidl).Select(Child).ToArray();
			string[] paths = items.Select(item => Pidl.ToPath(item)).ToArray();
			if (items.Length == 0)
				return E_INVALIDARG;
			if ((riid == ShellApi.IID_IContextMenu || riid == IID_IContextMenu2) && paths.All(path => path != null))
				ppv = new ShellVerbMenu(Pidl.ToPath(Items), paths);
			else if (riid == ShellApi.IID_IDataObject)
			{
				DataObject data = new DataObject();
				if (paths.All(path => path != null))
					data.SetData(DataFormats.FileDrop, paths);
				data.SetData(CFSTR_SHELLIDLIST, IdListArray(apidl.Take((int)cidl)));
				ppv = data;
			}
			else if (riid == ShellApi.IID_IExtractImage && paths.Length == 1 && IsImage(paths[0]))
				ppv = new ImageExtractor(paths[0]);
			else if (riid == ShellApi.IID_IDropTarget && paths.Length == 1 && Directory.Exists(paths[0]))
				ppv = new FolderDropTarget(paths[0]);
			return ppv == null ? E_NOINTERFACE : S_OK;
		}

		/// <summary>The CIDA of the items: their count, the offsets, this folder's id list, then the items' id lists.</summary>
		private MemoryStream IdListArray(IEnumerable<IntPtr> relatives)
		{
			List<byte[]> lists = new[] { Pidl.Write(Items) }.Concat(relatives.Select(relative => Pidl.Write(Pidl.Read(relative))))
				.Select(pidl => Bytes(pidl)).ToList();
			MemoryStream stream = new MemoryStream();
			BinaryWriter writer = new BinaryWriter(stream);
			writer.Write(lists.Count - 1);
			int offset = 4 * (lists.Count + 1);
			foreach (byte[] list in lists)
			{
				writer.Write(offset);
				offset += list.Length;
			}
			lists.ForEach(writer.Write);
			stream.Position = 0;
			return stream;
		}

		/// <summary>The bytes of an id list including its terminator; frees the id list.</summary>
		private static byte[] Bytes(IntPtr pidl)
		{
			byte[] bytes = new byte[Pidl.Size(pidl) + 2];
			Marshal.Copy(pidl, bytes, 0, bytes.Length);
			Marshal.FreeCoTaskMem(pidl);
			return bytes;
		}

		public int GetDisplayNameOf(IntPtr pidl, SHGNO uFlags, out STRRET pName)
		{
			string name = Name(Child(pidl), uFlags);
			pName = ToStrRet(name);
			return name == null ? E_INVALIDARG : S_OK;
		}

		/// <summary>Renames the file or folder on disk; the new relative id list replaces the last item's name.</summary>
		public int SetNameOf(IntPtr hwnd, IntPtr pidl, string pszName, SHGNO uFlags, out IntPtr ppidlOut)
		{
			ppidlOut = IntPtr.Zero;
			List<PidlItem> relative = Pidl.Read(pidl);
			string path = Pidl.ToPath(Child(pidl));
			if (path == null || relative.Count == 0 || relative[relative.Count - 1].Kind != Pidl.Entry || string.IsNullOrEmpty(pszName)
				|| pszName.IndexOf('/') >= 0 || pszName == "." || pszName == "..")
				return E_INVALIDARG;
			string target = Path.Combine(Path.GetDirectoryName(path), pszName);
			try
			{
				if (target != path && (File.Exists(target) || Directory.Exists(target)))
					return E_ALREADYEXISTS;
				if (target != path && Directory.Exists(path))
					Directory.Move(path, target);
				else if (target != path)
					File.Move(path, target);
			}
			catch (UnauthorizedAccessException)
			{
				return E_ACCESSDENIED;
			}
			catch (IOException ex)
			{
				return ex.HResult < 0 ? ex.HResult : E_FAIL;
			}
			relative[relative.Count - 1] = new PidlItem(Pidl.Entry, pszName);
			ppidlOut = Pidl.Write(relative);
			return S_OK;
		}

		public int GetDefaultSearchGUID(out Guid pguid)
		{
			pguid = Guid.Empty;
			return E_NOTIMPL;
		}

		public int EnumSearches(out IntPtr ppenum)
		{
			ppenum = IntPtr.Zero;
			return E_NOTIMPL;
		}

		public int GetDefaultColumn(uint dwRes, out uint pSort, out uint pDisplay)
		{
			pSort = 0;
			pDisplay = 0;
			return S_OK;
		}

		public int GetDefaultColumnState(int iColumn, out SHCOLSTATE pcsFlags)
		{
			Column[] columns = ColumnsOf(Items);
			pcsFlags = iColumn >= 0 && iColumn < columns.Length ? columns[iColumn].State : 0;
			return iColumn >= 0 && iColumn < columns.Length ? S_OK : E_INVALIDARG;
		}

		public int GetDetailsEx(IntPtr pidl, ref SHCOLUMNID pscid, out object pv)
		{
			SHCOLUMNID id = pscid;
			pv = null;
			if (!ColumnsOf(Items).Any(column => column.Id == id))
				return E_INVALIDARG;
			pv = Value(Child(pidl), id);
			return S_OK;
		}

		/// <summary>The column's title, alignment and width for a zero id list, else the item's text in it.</summary>
		public int GetDetailsOf(IntPtr pidl, int iColumn, out ShellDetails psd)
		{
			psd = new ShellDetails();
			Column[] columns = ColumnsOf(Items);
			if (iColumn < 0 || iColumn >= columns.Length)
				return E_INVALIDARG;
			psd.fmt = columns[iColumn].Format;
			psd.cxChar = columns[iColumn].Chars;
			psd.str = ToStrRet(pidl == IntPtr.Zero ? columns[iColumn].Title : Text(Child(pidl), columns[iColumn]));
			return S_OK;
		}

		public int MapColumnToSCID(int iColumn, out SHCOLUMNID pscid)
		{
			Column[] columns = ColumnsOf(Items);
			pscid = iColumn >= 0 && iColumn < columns.Length ? columns[iColumn].Id : SHCOLUMNID.ShellColumnInvalid;
			return iColumn >= 0 && iColumn < columns.Length ? S_OK : E_INVALIDARG;
		}
	}

	/// <summary>The enumerator of a folder's children (relative id lists, one per call, owned by the caller).</summary>
	internal sealed class IdListEnumerator : IEnumIDList
	{
		private readonly List<PidlItem> m_Children;
		private int m_Next;

		internal IdListEnumerator(List<PidlItem> children, int next)
		{
			m_Children = children;
			m_Next = next;
		}

		public int Next(int celt, out IntPtr rgelt, out ulong pceltFetched)
		{
			rgelt = IntPtr.Zero;
			pceltFetched = 0;
			if (celt < 1 || m_Next >= m_Children.Count)
				return S_FALSE;
			rgelt = Pidl.Write(new[] { m_Children[m_Next++] });
			pceltFetched = 1;
			return celt == 1 ? S_OK : S_FALSE;
		}

		public int Skip(int celt)
		{
			m_Next = Math.Min(m_Next + celt, m_Children.Count);
			return m_Next < m_Children.Count ? S_OK : S_FALSE;
		}

		public int Reset()
		{
			m_Next = 0;
			return S_OK;
		}

		public int Clone(out IEnumIDList ppenum)
		{
			ppenum = new IdListEnumerator(m_Children, m_Next);
			return S_OK;
		}
	}
}
