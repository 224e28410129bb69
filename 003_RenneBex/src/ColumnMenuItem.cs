/*
 * A ToolStrip menu item that holds one SHCOLUMNID, stored by SetColumn and returned unchanged by
 * GetColumn.
 */
using System.Windows.Forms;

namespace RenneBex {
	internal class ColumnMenuItem : ToolStripMenuItem {
		private SHCOLUMNID column;

		public ColumnMenuItem( string text ) : base(text) {}

		public SHCOLUMNID GetColumn() {
			return column;
		}

		public void SetColumn( SHCOLUMNID value ) {
			column=value;
		}
	}
}
