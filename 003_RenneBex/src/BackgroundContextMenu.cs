using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace RenneBex
{
	/// <summary>
	/// Background menu of a ShellListView: instead of itself it shows the shell's background menu of
	/// the folder the list displays, with the items of this strip added to it.
	/// </summary>
	[ToolboxItem(false)]
	public class BackgroundContextMenu : ContextMenuStrip
	{
		private ShellListView m_ListView;

		/// <summary>
		/// The list view whose folder the menu is shown for; set by the list view.
		/// </summary>
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public ShellListView ListView
		{
			get { return m_ListView; }
			set { m_ListView = value; }
		}

		protected override void OnOpening(CancelEventArgs e)
		{
			base.OnOpening(e);
			if (e.Cancel || m_ListView == null || m_ListView.ShellBrowser == null)
				return;

			// The strip itself stays closed; the shell menu is shown at its position once the
			// current Show call has returned.
			e.Cancel = true;
			Point position = Location;
			m_ListView.BeginInvoke(new MethodInvoker(delegate
			{
				using (ShellBrowser browser = new ShellBrowser(m_ListView.ShellBrowser))
				{
					browser.AbsoluteItemIdList = m_ListView.ShellBrowser.FolderIdList;
					browser.ShowContextMenuCore(position, this, m_ListView, ShellContextMenuOptions.Background);
				}
			}));
		}
	}
}
