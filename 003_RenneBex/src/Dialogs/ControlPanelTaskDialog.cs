using System;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace RenneBex.Dialogs
{
	/// <summary>
	/// Displays a control panel item.
	/// </summary>
	/// <example>
	///   ControlPanelTaskDialog dlg = new ControlPanelTaskDialog();
	///   dlg.ControlPanelItem = ControlPanelItem.DisplayProperties;
	///   dlg.ShowDialog();
	/// </example>
	[Description("Dialog for executing control panel items.")]
	[ToolboxBitmap(typeof(ModuleRoot), "RenneBex.Resources.ControlPanelTaskDialog.png")]
	[ToolboxItem(true)]
	public class ControlPanelTaskDialog : CommonDialog
	{
		#region Constructors...

		/// <summary>
		/// Initializes a new instance of the ControlPanelTaskDialog.
		/// </summary>
		public ControlPanelTaskDialog()
		{
			// Until ControlPanelItem is set, the dialog opens the all-tasks folder, not the item
			// named by the DefaultValue attribute.
			m_GuidItem = new Guid(ShellApi.FolderClassId_AllTasks);
		}

		#endregion

		#region Methods...
		
		/// <summary>
		/// Not supported by this dialog; does nothing.
		/// </summary>
		public override void Reset()
		{
		}

		/// <summary>
		/// Runs a task dialog with the specified owner.
		/// </summary>
		protected override bool RunDialog(IntPtr pOwner)
		{
			ItemIdList pidl;
			
			// set the item
			pidl = ItemIdList.Parse(string.Format(CultureInfo.InvariantCulture, "shell:::{0:B}", m_GuidItem));
			// A string that does not parse as a shell path makes RunDialog report false without
			// showing anything.
			if (ItemIdList.IsNullOrInvalid(pidl))
				return false;
			
			// run the dialog
			using (ShellBrowser ctl = new ShellBrowser())
			{
				// The browser is disposed as soon as the command returns, so the default verb must
				// run inside this block.
				ctl.AbsoluteItemIdList = pidl;
				return ctl.InvokeContextMenuCommand(ShellCommand.Default);
			}
		}

		#endregion

		#region Properties...

		/// <summary>
		/// Gets or sets the control panel item to execute.
		/// </summary>
		[Browsable(false)]
		public Guid ControlPanelItemGuid
		{
			get { return m_GuidItem; }
			// Does not update m_Item, so ControlPanelItem can report a different item from the one
			// that runs.
			set { m_GuidItem = value; }
		}
		
		/// <summary>
		/// Gets or sets the control panel item to execute.
		/// </summary>
		[Description("Gets or sets the control panel item that should be shown.")]
		[Category("ShellBrowser")]
		[DefaultValue(ControlPanelItem.AccessibilityOptions)]
		public ControlPanelItem ControlPanelItem
		{
			get { return m_Item; }
			set
			{
				m_Item = value;
				// Keeps the Guid in step with the enum; setting ControlPanelItemGuid directly
				// afterwards leaves the enum value stale.
				m_GuidItem = RenneBex.Dialogs.ControlPanelItemGuid.GetGuid(value);
			}
		}

		#endregion

		#region Fields (User Defined)...

		private Guid m_GuidItem;
		private ControlPanelItem m_Item;

		#endregion
	}
}
