/*
 * A list entry for the parent folder, built on the empty ID list with the ParentFolder resource
 * text; it reports column info as available and returns true from Ⴅ.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using SIZE = System.Drawing.Size;

namespace RenneBex
{
	internal class ShellListParentFolderItem : ShellListItem
	{
		public ShellListParentFolderItem()	: base(ItemIdList.EmptyIdList, Resources.ParentFolder, true) { }

		public override Boolean ColumnInfoAvailable { get { return true; } }

		override internal Boolean Ⴅ
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// Returns null for every column, whether or not loading is forced.
		/// </summary>
		public override Object GetVariantValue(SHCOLUMNID pColumnId, Boolean pForceLoading)
		{
			return null;
		}

		internal sealed class Marker
		{
			internal Marker() { }
		}
	}
}
