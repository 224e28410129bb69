// Linux stand-in for the Windows shell's item objects: IShellItem/IShellItem2 (names, attributes, properties,
// binding to the folder), IShellItemImageFactory and IExtractImage (pictures scaled to thumbnails, icons) and
// the one-item IShellItemArray, over the managed shell namespace (ShellItems).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Text;
using RenneBex.Com.Search;
using static RenneBex.LinuxShell.ShellItems;
using FILETIME = System.Runtime.InteropServices.ComTypes.FILETIME;

namespace RenneBex.LinuxShell
{
	internal sealed class ShellItemObject : IShellItemNative, IShellItem2Native, IShellItemImageFactory
	{
		private static readonly Guid BHID_SFObject = new Guid(ShellApi.SID_BHID_SFObject);

		/// <summary>The absolute id list of the item.</summary>
		internal readonly List<PidlItem> Items;

		internal ShellItemObject(IList<PidlItem> items)
		{
			Items = new List<PidlItem>(items);
		}

		/// <summary>Binds a folder item to its IShellFolder (BHID_SFObject); no other handler is known.</summary>
		public int BindToHandler(IntPtr pbc, ref Guid bhid, ref Guid riid, out IntPtr ppv)
		{
			ppv = IntPtr.Zero;
			if (bhid != BHID_SFObject || (riid != ShellApi.IID_IShellFolder && riid != typeof(IShellFolder2).GUID))
				return E_NOINTERFACE;
			if (!IsFolder(Items))
				return E_FILENOTFOUND;
			ppv = Marshal.GetIUnknownForObject(new ShellFolderObject(Items));
			return S_OK;
		}

		public int GetParent(out IShellItemNative ppsi)
		{
			ppsi = Items.Count == 0 ? null : new ShellItemObject(Items.Take(Items.Count - 1).ToList());
			return ppsi == null ? E_FAIL : S_OK;
		}

		public int GetDisplayName(SIGDN sigdnName, out IntPtr ppszName)
		{
			string name = Name(Items, sigdnName);
			ppszName = name == null ? IntPtr.Zero : Marshal.StringToCoTaskMemUni(name);
			return name == null ? E_INVALIDARG : S_OK;
		}

		/// <summary>The attributes of the mask the item has; S_FALSE when it lacks some of them.</summary>
		public int GetAttributes(SFGAOF sfgaoMask, out SFGAOF psfgaoAttribs)
		{
			SFGAOF attributes;
			if (!TryGetAttributes(Items, sfgaoMask, out attributes))
			{
				psfgaoAttribs = 0;
				return E_FILENOTFOUND;
			}
			psfgaoAttribs = attributes & sfgaoMask;
			return psfgaoAttribs == sfgaoMask ? S_OK : S_FALSE;
		}

		public int Compare(IShellItemNative psi, uint hint, out int piOrder)
		{
			ShellItemObject other = psi as ShellItemObject;
			piOrder = other == null ? 1 : string.CompareOrdinal(Name(Items, SIGDN.SIGDN_DESKTOPABSOLUTEPARSING), Name(other.Items, SIGDN.SIGDN_DESKTOPABSOLUTEPARSING));
			return piOrder == 0 ? S_OK : S_FALSE;
		}

		public int GetPropertyStore(int flags, ref Guid riid, out IntPtr ppv)
		{
			ppv = IntPtr.Zero;
			return E_NOTIMPL;
		}

		public int GetPropertyStoreWithCreateObject(int flags, object punkCreateObject, ref Guid riid, out IntPtr ppv)
		{
			ppv = IntPtr.Zero;
			return E_NOTIMPL;
		}

		public int GetPropertyStoreForKeys(IntPtr rgKeys, uint cKeys, int flags, ref Guid riid, out IntPtr ppv)
		{
			ppv = IntPtr.Zero;
			return E_NOTIMPL;
		}

		public int GetPropertyDescriptionList(ref SHCOLUMNID keyType, ref Guid riid, out IntPtr ppv)
		{
			ppv = IntPtr.Zero;
			return E_NOTIMPL;
		}

		/// <summary>Nothing is cached; fails when the item no longer exists.</summary>
		public int Update(IBindCtx pbc)
		{
			SFGAOF attributes;
			return TryGetAttributes(Items, 0, out attributes) ? S_OK : E_FILENOTFOUND;
		}

		/// <summary>The value of a detail column of the item (name, size, type, dates, attributes, volume sizes).</summary>
		public int GetProperty(ref SHCOLUMNID key, out PropVariant ppropvar)
		{
			ppropvar = ToPropVariant(Value(Items, key));
			return S_OK;
		}

		public int GetCLSID(ref SHCOLUMNID key, out Guid pclsid)
		{
			pclsid = Guid.Empty;
			return E_NOTIMPL;
		}

		public int GetFileTime(ref SHCOLUMNID key, out FILETIME pft)
		{
			pft = default(FILETIME);
			return E_NOTIMPL;
		}

		public int GetInt32(ref SHCOLUMNID key, out int pi)
		{
			pi = 0;
			return E_NOTIMPL;
		}

		public int GetString(ref SHCOLUMNID key, out string ppsz)
		{
			ppsz = null;
			return E_NOTIMPL;
		}

		public int GetUInt32(ref SHCOLUMNID key, out uint pui)
		{
			pui = 0;
			return E_NOTIMPL;
		}

		public int GetUInt64(ref SHCOLUMNID key, out ulong pull)
		{
			pull = 0;
			return E_NOTIMPL;
		}

		public int GetBool(ref SHCOLUMNID key, out int pf)
		{
			pf = 0;
			return E_NOTIMPL;
		}

		/// <summary>A picture's thumbnail (unless SIIGBF_ICONONLY) or else the item's icon (unless SIIGBF_THUMBNAILONLY).</summary>
		public int GetImage(SIZE size, SIIGBF flags, out IntPtr phbm)
		{
			Bitmap bitmap = (flags & SIIGBF.SIIGBF_ICONONLY) == 0 ? Thumbnail(Pidl.ToPath(Items), size) : null;
			if (bitmap == null && (flags & SIIGBF.SIIGBF_THUMBNAILONLY) == 0)
				bitmap = ImageLists.Draw(IconIndex(Items, false), Math.Min(size.cx, size.cy));
			phbm = bitmap == null ? IntPtr.Zero : bitmap.GetHbitmap();
			bitmap?.Dispose();
			return bitmap == null ? E_FAIL : S_OK;
		}

		/// <summary>The picture at the path scaled to fit the size (keeping its aspect), or null when it is none.</summary>
		internal static Bitmap Thumbnail(string path, SIZE size)
		{
			if (!IsImage(path) || size.cx <= 0 || size.cy <= 0)
				return null;
			try
			{
				using (Image image = Image.FromFile(path))
				{
					float scale = Math.Min((float)size.cx / image.Width, (float)size.cy / image.Height);
					return new Bitmap(image, Math.Max(1, (int)(image.Width * scale)), Math.Max(1, (int)(image.Height * scale)));
				}
			}
			catch (Exception ex) when (ex is OutOfMemoryException || ex is ArgumentException || ex is System.IO.IOException)
			{
				return null;
			}
		}
	}

	/// <summary>The thumbnail of a picture file (IExtractImage, as GetUIObjectOf gives it).</summary>
	internal sealed class ImageExtractor : IExtractImage
	{
		private readonly string m_Path;
		private SIZE m_Size;

		internal ImageExtractor(string path)
		{
			m_Path = path;
		}

		public int GetLocation(StringBuilder pszPathBuffer, int cch, ref int pdwPriority, ref SIZE prgSize, int dwRecClrDepth, ref int pdwFlags)
		{
			m_Size = prgSize;
			pszPathBuffer?.Append(m_Path, 0, Math.Min(m_Path.Length, Math.Max(cch - 1, 0)));
			return S_OK;
		}

		public int Extract(out IntPtr phBmpThumbnail)
		{
			Bitmap bitmap = ShellItemObject.Thumbnail(m_Path, m_Size);
			phBmpThumbnail = bitmap == null ? IntPtr.Zero : bitmap.GetHbitmap();
			bitmap?.Dispose();
			return bitmap == null ? E_FAIL : S_OK;
		}
	}

	/// <summary>An IShellItemArray of one item.</summary>
	internal sealed class ShellItemArray : IShellItemArray
	{
		private readonly IShellItemNative m_Item;

		internal ShellItemArray(IShellItemNative item)
		{
			m_Item = item;
		}

		public int BindToHandler(IntPtr pbc, ref Guid bhid, ref Guid riid, out IntPtr ppvOut)
		{
			return m_Item.BindToHandler(pbc, ref bhid, ref riid, out ppvOut);
		}

		public int GetPropertyStore(int flags, ref Guid riid, out IntPtr ppv)
		{
			ppv = IntPtr.Zero;
			return E_NOTIMPL;
		}

		public int GetPropertyDescriptionList(ref SHCOLUMNID keyType, ref Guid riid, out IntPtr ppv)
		{
			ppv = IntPtr.Zero;
			return E_NOTIMPL;
		}

		public int GetAttributes(int AttribFlags, SFGAOF sfgaoMask, out SFGAOF psfgaoAttribs)
		{
			return m_Item.GetAttributes(sfgaoMask, out psfgaoAttribs);
		}

		public int GetCount(out uint pdwNumItems)
		{
			pdwNumItems = 1;
			return S_OK;
		}

		public int GetItemAt(uint dwIndex, out IShellItemNative ppsi)
		{
			ppsi = dwIndex == 0 ? m_Item : null;
			return dwIndex == 0 ? S_OK : E_INVALIDARG;
		}

		public int EnumItems(out IntPtr ppenumShellItems)
		{
			ppenumShellItems = IntPtr.Zero;
			return E_NOTIMPL;
		}
	}
}
