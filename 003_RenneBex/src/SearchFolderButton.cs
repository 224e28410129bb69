using System;
using System.Drawing;
using System.Globalization;
namespace RenneBex
{
	/// <summary>
	/// Address Unit.
	/// </summary>
	class SearchFolderButton : ToolBarButtonItem
	{
		/// <summary>
		/// Folder maintained by this button.
		/// </summary>
		private ItemIdList itemIdList;
		/// <summary>
		/// Bounds remembered while the button is hidden.
		/// </summary>
		private Rectangle hiddenBounds;
		/// <summary>
		/// Accumulated change of the button width.
		/// </summary>
		private short widthOffset;
		/// <summary>
		/// Determines whether the button is marked dirty.
		/// </summary>
		private bool dirty;
		/// <summary>
		/// Retrieves whether the button is marked dirty.
		/// </summary>
		internal bool IsDirty()
		{
			return this.dirty;
		}
		/// <summary>
		/// Sets a value indicating whether the button is marked dirty.
		/// </summary>
		internal void SetDirty(bool e)
		{
			this.dirty = e;
		}
		/// <summary>
		/// Initializes an instance of this class.
		/// </summary>
		/// <param name="e">Parent.</param>
		/// <param name="m">Folder</param>
		public SearchFolderButton(Win32ToolBar e, ItemIdList m)
			: base(e)
		{
			this.itemIdList = m;
			if(this.itemIdList.IsSearchFolder)
			{
				ItemIdList p = this.itemIdList.GetPropertyVariantValue(SHCOLUMNID.SearchScope) as ItemIdList;
				// The shell string uses a C-style placeholder, swapped for a format slot. When no
				// scope can be read, the slot is filled with null.
				this.Text = string.Format(CultureInfo.InvariantCulture, NativeResources.GetShell32ResourceString(NativeResources.RES_ID_SHELL32.SearchResultsIn).Replace("%s", "{0}"), p != null ? p.Caption : null);
			}
			else
				this.Text = this.itemIdList.Caption;
			// Only folders with subfolders get a drop-down arrow for browsing children.
			this.Style = m.HasAttributes(SFGAOF.SFGAO_HASSUBFOLDER) ? ToolBarButtonStyle.DropDownButton : ToolBarButtonStyle.PushButton;
		}
		/// <summary>
		/// Retrieves the maintained folder as an <see cref="ItemIdList"/> object.
		/// </summary>
		public ItemIdList GetItemIdList()
		{
			return this.itemIdList;
		}
		/// <summary>
		/// Retrieves the real rectangle of the breadcrumb.
		/// </summary>
		public Rectangle GetBounds()
		{
			// A hidden button's live rectangle is not used; the bounds saved when it was hidden
			// are returned instead.
			return this.IsShown() ? Rectangle : this.hiddenBounds;
		}
		/// <summary>
		/// Determines whether this breadcrumb is being shown in the address bar.
		/// </summary>
		public bool IsShown()
		{
			return Visible;
		}
		/// <summary>
		/// Sets whether the button is visible.
		/// </summary>
		public void SetShown(bool e)
		{
			if(!e)
				this.hiddenBounds = this.GetBounds();
			this.Visible = e;
		}
		/// <summary>
		/// Retrieves the accumulated width change of the <see cref="SearchFolderButton"/> object.
		/// </summary>
		public short GetWidthOffset()
		{
			return this.widthOffset;
		}
		/// <summary>
		/// Gets the width of the <see cref="SearchFolderButton"/>.
		/// </summary>
		public short GetWidth2()
		{
			return (short)this.GetWidth();
		}
		/// <summary>
		/// Sets the button width of this <see cref="SearchFolderButton"/> object.
		/// </summary>
		public void SetWidth2(short e)
		{
			// Widths never go below the bar's minimum; a request of 20 with a minimum of 40 sets
			// 40.
			short w = (short)Math.Max(((AddressBar)this.GetToolBar()).GetButtonWidth(), e);
			if(this.GetWidth2() == w)
				return;
			this.SetWidth(w);
		}
		/// <summary>
		/// Updates the width of this <see cref="SearchFolderButton"/> button.
		/// </summary>
		internal void AdjustWidth(int e)
		{
			short w = this.GetWidth2();
			this.SetWidth2((short)e);
			if(w == this.GetWidth2())
				return;
			// Records how much was taken away: shrinking from 120 to 80 adds 40; growing
			// subtracts.
			this.widthOffset += (short)(w - this.GetWidth2());
		}
	}
}
