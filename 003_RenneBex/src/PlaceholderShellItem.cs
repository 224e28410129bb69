/*
 * A shell list item built from an empty ID list and Resources.GetParentFolder(), which always
 * reports column info as available and itself as still existing.
 */
using System.Windows.Forms;

namespace RenneBex {
	internal class PlaceholderShellItem : ShellListItem {
		public PlaceholderShellItem() : base( ItemIdList.EmptyIdList, Resources.GetParentFolder(), true ) {}

		public override bool ColumnInfoAvailable {
			get { return true; }
		}

		internal override bool StillExists {
			get { return true; }
		}

		#region Overrides of ShellListItem

		/// <summary>
		/// Returns null for every column and option.
		/// </summary>
		public override object GetVariantValue( SHCOLUMNID column, bool option ) {
			object obj = null;

			return obj;
		}
		#endregion
	}
}
