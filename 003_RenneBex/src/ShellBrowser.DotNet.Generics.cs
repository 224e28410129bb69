using System;
using System.Drawing;
using System.Windows.Forms;
using Cysaren.Design;

namespace RenneBex {
	/// <summary>
	/// Represents an item that can be added to Windows ComboBox.
	/// </summary>
	public   class   ShellComboItem : ShellItem, IComparable<ShellComboItem> {
		/// <summary>
		/// Initializes a new instance of the RenneBex.ShellComboItem class.
		/// </summary>
		/// <param name="p_PIDL">The item id list of the item.</param>
		/// <param name="p_Caption">ShellItem name displayed in the ComboBox.</param>
		/// <param name="p_Indent">ShellItem indent to create a treeview style in the ComboBox.</param>
		public   ShellComboItem (ItemIdList   p_PIDL, string   p_Caption, int   p_Indent) : this (p_PIDL, p_Caption, p_Indent, false)
		{
		}
		/// <summary>
		/// Initializes a new instance of the RenneBex.ShellComboItem class.
		/// </summary>
		/// <param name="p_PIDL">The item id list of the item.</param>
		/// <param name="p_Caption">ShellItem name displayed in the ComboBox.</param>
		/// <param name="p_Indent">ShellItem indent to create a treeview style in the ComboBox.</param>
		/// <param name="p_Persistent">The value indicating whether or not the item is from system.</param>
		public   ShellComboItem (ItemIdList   p_PIDL, string   p_Caption, int   p_Indent, bool   p_Persistent) : base (p_PIDL, p_Caption)
		{
			indent=p_Indent;
			persistent=p_Persistent;
		}
		/// <summary>
		/// Returns the image indent.
		/// </summary>
		private   int   indent;
		/// <summary>
		/// Returns TRUE if the item is from the configuration file and FALSE
		/// if it's from the system namespace.
		/// </summary>
		private   bool   persistent;
		/// <summary>
		/// Returns the image indent.
		/// </summary>
		 public   int   Indent {
			get {
				return indent;
			}
		}
		/// <summary>
		/// Returns TRUE if the item is from the configuration file and FALSE
		/// if it's from the system namespace.
		/// </summary>
		 public   bool   IsPersistent {
			get {
				return persistent;
			}
		}
		/// <summary>
		/// Draws an item on the given ComboBox.
		/// </summary>
		/// <param name="pDisplayControl">Handle of ComboBox to draw item on.</param>
		/// <param name="pEvtArgs">Parameters for the draw item event.</param>
		/// <param name="pShowFullPath">If TRUE, the item name will be in full path format.</param>
		public   void   DrawItem (Control   pDisplayControl, DrawItemEventArgs   pEvtArgs, bool   pShowFullPath)    {
			if (pEvtArgs==null)
			throw new ArgumentNullException("pEvtArgs");
			if (pDisplayControl==null)
			throw new ArgumentNullException("pDisplayControl");
			Rectangle   bounds=pEvtArgs.Bounds;
			// The icon is rendered for the control's current DPI, and the bitmap is disposed when
			// drawing ends. A null bitmap is allowed and gives an icon width of 0.
			using (Bitmap   bmpItemImage=SystemImageListHelper.CreateIconBitmap(DPIHelper.GetCurrentDPI(pDisplayControl.Handle), base.IconImageIndex, SystemImageListSize.Small)) {
				int   iconWidth=(null!=bmpItemImage)?bmpItemImage.Width:0;
				string   sText;
				int   iIndent;
				// In the edit part of the combo box the item is drawn without indent; the full
				// path is shown only when requested and not empty, otherwise the caption.
				if (pEvtArgs.State.HasFlag(DrawItemState.ComboBoxEdit))
				{
					iIndent=0;
					if (pShowFullPath)
					if (PIDL.Path.Length>0)
					sText=PIDL.Path;
					else
					sText=Caption;
					else
					sText=Caption;
				}
				else
				{
					sText=Caption;
					// The indent is measured in icon widths: at level 2 with a 16-pixel icon, the
					// item is shifted 32 pixels.
					iIndent=(indent*iconWidth);
				}
				// The text starts 2 pixels after the icon. The rectangle keeps the full item
				// width, so its right edge extends past bounds by the offset; with X 0, icon 16
				// and indent 32, text starts at 50.
				Rectangle   textBounds=new Rectangle((2+bounds.X+iconWidth+iIndent), bounds.Y, bounds.Width, bounds.Height);
				bool   selected=pEvtArgs.State.HasFlag(DrawItemState.Selected);
				Color   backColor=pDisplayControl.BackColor;
				// The edit part keeps the control's back color even when selected, while the fore
				// color still switches to HighlightText.
				if (selected)
				if (!(pEvtArgs.State.HasFlag(DrawItemState.ComboBoxEdit)))
				backColor=SystemColors.Highlight;
				Color   foreColor=(selected)?SystemColors.HighlightText:pDisplayControl.ForeColor;
				using (Brush   backBrush=new SolidBrush(backColor)) {
					using (Brush   foreBrush=new SolidBrush(foreColor)) {
						// The whole item is filled first, then the text is drawn. The icon is
						// drawn last, at the indent offset, on top of the filled area.
						pEvtArgs.Graphics.FillRectangle(backBrush, bounds);
						pEvtArgs.Graphics.DrawString(sText, pDisplayControl.Font, foreBrush, textBounds);
					}
				}
				if (null!=bmpItemImage)
				{
					pEvtArgs.Graphics.DrawImage(bmpItemImage, (bounds.X+iIndent), bounds.Y);
				}
			}
		}
		public   int   CompareTo (ShellComboItem   other)
		{
			return base.CompareTo(other);
		}
	}
}
