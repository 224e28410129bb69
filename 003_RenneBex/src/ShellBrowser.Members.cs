using System;
using System.ComponentModel;

namespace RenneBex
{
	public partial class ShellBrowser
	{
		private FileNameFormat m_FileNameFormat;

		/// <summary>
		/// The IShellFolder of the active folder.
		/// </summary>
		internal IShellFolder ShellFolder1 {
			get { return this.FolderInterface; }
		}

		/// <summary>
		/// The IShellFolder2 of the active folder, or null if the folder has none.
		/// </summary>
		internal IShellFolder2 ShellFolder2 {
			get { return this.FolderInterface2; }
		}

		/// <summary>
		/// The relative id list of the active object, as it is stored.
		/// </summary>
		internal ItemIdList ItemIdListInternal {
			get { return this.m_ItemIdList; }
		}

		/// <summary>
		/// The format of the file names shown by the controls that use this browser.
		/// </summary>
		[Category("ShellBrowser"), DefaultValue(FileNameFormat.Default)]
		public FileNameFormat FileNameFormat {
			get { return m_FileNameFormat; }
			set { m_FileNameFormat = value; }
		}

		/// <summary>
		/// Compares two objects of the active folder by the given shell column, the way the folder sorts them.
		/// </summary>
		/// <returns>Less than zero, zero or greater than zero.</returns>
		public int CompareIDs(ItemIdList pItemIdList1, ItemIdList pItemIdList2, int pShellColumnIndex) {
			if (this.FolderInterface == null) return 0;
			int hr = this.FolderInterface.CompareIDs(pShellColumnIndex, pItemIdList1, pItemIdList2);
			return ShellApi.Succeeded(hr) ? (short)(hr & 0xFFFF) : 0;
		}

		public bool CanRename() {
			return this.HasAttributes(SFGAOF.SFGAO_CANRENAME);
		}

		public bool IsHidden() {
			return this.HasAttributes(SFGAOF.SFGAO_HIDDEN);
		}

		public bool IsLink() {
			return this.HasAttributes(SFGAOF.SFGAO_LINK);
		}

		public bool IsCompressed() {
			return this.HasAttributes(SFGAOF.SFGAO_COMPRESSED);
		}

		public bool IsEncrypted() {
			return this.HasAttributes(SFGAOF.SFGAO_ENCRYPTED);
		}

		/// <summary>
		/// The absolute id lists of the active objects: the paths in MultiObjects (names relative to the active
		/// folder) or, if it is empty, the active object.
		/// </summary>
		public CysarenItemIdListCollection GetSelectedItemIdLists() {
			CysarenItemIdListCollection ret = new CysarenItemIdListCollection();
			if (this.MultiObjects.Count == 0) {
				if (this.AbsoluteItemIdList != null) ret.Add(new ItemIdList(this.AbsoluteItemIdList));
				return ret;
			}
			foreach (string name in this.MultiObjects) {
				ItemIdList item = new ItemIdList(RenneBex.IO.Path.IsPathRooted(name) ? name : RenneBex.IO.Path.Combine(this.Folder, name));
				if (!item.IsInvalid) ret.Add(item);
			}
			return ret;
		}
	}
}
