using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using RenneBex.Com;

namespace RenneBex
{
	/// <summary>
	/// Hosts the shell's IContextMenu of a set of items of one folder: builds the popup menu, shows it,
	/// maps the chosen command to its verb and invokes it, raising Before/AfterCommandExecute around it.
	/// Derived classes add their own entries through CreatePopupMenu and HandleMenuItem.
	/// </summary>
	public abstract partial class Win32ShellContextMenuProvider
	{
		/// <summary>Shell command ids run from here to ShellLastCommandId; derived entries use ids above.</summary>
		private const int ShellFirstCommandId = 1;
		private const int ShellLastCommandId = 499;

		private const uint TPM_RETURNCMD = 0x0100;
		private const uint TPM_RIGHTBUTTON = 0x0002;
		private const uint CMIC_MASK_NOASYNC = 0x00000100;
		private const uint CMIC_MASK_UNICODE = 0x00004000;
		private const uint CMIC_MASK_ASYNCOK = 0x00100000;
		private const uint CMIC_MASK_SHIFT_DOWN = 0x10000000;
		private const uint CMIC_MASK_CONTROL_DOWN = 0x40000000;
		private const uint CMIC_MASK_PTINVOKE = 0x20000000;
		private const int SW_SHOWNORMAL = 1;
		private const uint MF_BYPOSITION = 0x0400;

		private readonly ItemIdList[] m_Items;
		private ShellBrowser m_Browser;
		private IContextMenu m_ContextMenu;
		private IContextMenuMessageHandler m_MessageHandler;
		private IntPtr m_Menu;
		private ShellContextMenuOptions m_Options;
		private Point m_Position;
		private string m_Verb = string.Empty;
		private bool m_AsyncOperation;
		private int m_ShellMenuStartsAt;

		protected Win32ShellContextMenuProvider(CysarenItemIdListCollection pSourceItems)
		{
			if (pSourceItems == null)
				throw new ArgumentNullException("pSourceItems");
			m_Items = new ItemIdList[pSourceItems.Count];
			for (int i = 0; i < m_Items.Length; i++)
				m_Items[i] = pSourceItems[i] as ItemIdList;
		}

		protected Win32ShellContextMenuProvider(ItemIdList pItemIdList)
		{
			if (pItemIdList == null)
				throw new ArgumentNullException("pItemIdList");
			m_Items = new ItemIdList[] { pItemIdList };
		}

		/// <summary>True lets the shell run the command asynchronously (e.g. copy in the background).</summary>
		public bool AsyncOperation
		{
			get { return m_AsyncOperation; }
			set { m_AsyncOperation = value; }
		}

		/// <summary>Position in the popup menu where the shell's entries are inserted.</summary>
		public int ShellMenuStartsAt
		{
			get { return m_ShellMenuStartsAt; }
			protected set { m_ShellMenuStartsAt = value; }
		}

		/// <summary>Raised before a shell command runs; the command is skipped when ExecuteShellCommand is cleared.</summary>
		public event EventHandler<BeforeShellCommandEventArgs> BeforeCommandExecute;

		/// <summary>Raised after a shell command ran, with its outcome.</summary>
		public event EventHandler<ShellCommandEventArgs> AfterCommandExecute;

		/// <summary>Raised instead of the shell's rename, when rename is chosen and events are requested.</summary>
		public event EventHandler RenameItemSelected;

		/// <summary>The window that receives the popup menu's messages and passes them to the shell menu.</summary>
		internal abstract IContextMenuMessageHandler CreateMessageHandler(IContextMenu contextMenu);

		/// <summary>Creates an empty popup menu; derived classes insert their own entries into it.</summary>
		protected virtual IntPtr CreatePopupMenu()
		{
			return NativeMenu.NativeMethods.CreatePopupMenu();
		}

		/// <summary>
		/// Runs the shell command with the given menu id; returns false when the id is not a shell command.
		/// </summary>
		protected virtual bool HandleMenuItem(int pCommandId)
		{
			if (pCommandId < ShellFirstCommandId || pCommandId > ShellLastCommandId || m_ContextMenu == null)
				return false;
			int offset = pCommandId - ShellFirstCommandId;
			m_Verb = GetVerb(offset);
			ExecuteCore(m_Verb, offset);
			return true;
		}

		/// <summary>
		/// Shows the shell context menu of the items at the screen position and runs the chosen command.
		/// Returns the verb of the chosen shell command, string.Empty when the menu was cancelled or a
		/// derived entry was chosen.
		/// </summary>
		public string ShowContextMenu(int x, int y, ShellContextMenuOptions pOptions)
		{
			m_Options = pOptions;
			m_Position = new Point(x, y);
			m_Verb = string.Empty;
			QueryContextMenu(false);
			m_MessageHandler = CreateMessageHandler(m_ContextMenu);
			IntPtr owner = m_MessageHandler == null ? IntPtr.Zero : m_MessageHandler.Handle;
			int commandId = TrackPopupMenuEx(m_Menu, TPM_RETURNCMD | TPM_RIGHTBUTTON, x, y, owner, IntPtr.Zero);
			if (commandId > 0)
				HandleMenuItem(commandId);
			return m_Verb;
		}

		/// <summary>Runs the shell command without showing a menu.</summary>
		public void ExecuteCommand(ShellCommand pCommand)
		{
			string verb = pCommand;
			if (string.IsNullOrEmpty(verb))
				verb = ShellCommand.Default;
			m_Options = RenameItemSelected != null ? ShellContextMenuOptions.Events : 0;
			m_Position = Cursor.Position;
			bool isDefault = ShellCommand.IsDefault(verb);
			QueryContextMenu(isDefault);
			if (!isDefault)
			{
				ExecuteCore(verb, -1);
				return;
			}
			// The default verb is the menu's default item.
			int commandId = GetMenuDefaultItem(m_Menu, 0, 0);
			if (commandId < ShellFirstCommandId || commandId > ShellLastCommandId)
				throw new Win32Exception(unchecked((int)0x80004005), "The items have no default command.");
			ExecuteCore(GetVerb(commandId - ShellFirstCommandId), commandId - ShellFirstCommandId);
		}

		/// <summary>Releases the shell menu, the popup menu and the message window.</summary>
		public void Release()
		{
			if (m_MessageHandler != null)
			{
				m_MessageHandler.Dispose();
				m_MessageHandler = null;
			}
			if (m_Menu != IntPtr.Zero)
			{
				NativeMenu.NativeMethods.DestroyMenu(m_Menu);
				m_Menu = IntPtr.Zero;
			}
			if (m_ContextMenu != null)
			{
				if (Marshal.IsComObject(m_ContextMenu))
					Marshal.ReleaseComObject(m_ContextMenu);
				m_ContextMenu = null;
			}
			if (m_Browser != null)
			{
				m_Browser.Dispose();
				m_Browser = null;
			}
		}

		/// <summary>
		/// Gets the IContextMenu of the items from their parent folder and lets it fill a new popup menu.
		/// </summary>
		private void QueryContextMenu(bool pDefaultOnly)
		{
			Release();
			if (m_Items.Length == 0 || m_Items[0] == null || m_Items[0].IsInvalid)
				throw new Win32Exception(unchecked((int)0x80070057), "No item to show a context menu for.");
			m_Browser = new ShellBrowser();
			m_Browser.AbsoluteItemIdList = m_Items[0];
			ItemIdList[] relativeItems = new ItemIdList[m_Items.Length];
			for (int i = 0; i < m_Items.Length; i++)
				relativeItems[i] = m_Items[i].LastPart();
			if ((m_Options & ShellContextMenuOptions.Background) != 0)
			{
				// A folder's background menu is its view object.
				Guid iid = ShellApi.IID_IContextMenu;
				object view;
				m_Browser.FolderIdList = m_Items[0];
				m_ContextMenu = ShellApi.Succeeded(m_Browser.ShellFolder1.CreateViewObject(IntPtr.Zero, ref iid, out view)) ? view as IContextMenu : null;
			}
			else
				m_ContextMenu = m_Browser.GetUIObject(ShellApi.IID_IContextMenu, relativeItems) as IContextMenu;
			if (m_ContextMenu == null)
				throw new Win32Exception(unchecked((int)0x80004002), "The items have no context menu.");

			CMF flags = pDefaultOnly ? CMF.CMF_DEFAULTONLY : CMF.CMF_NORMAL;
			if ((m_Options & ShellContextMenuOptions.Extended) != 0)
				flags |= CMF.CMF_EXTENDEDVERBS;
			if ((m_Options & ShellContextMenuOptions.ReadOnly) == 0)
				flags |= CMF.CMF_CANRENAME;
			m_Menu = pDefaultOnly ? NativeMenu.NativeMethods.CreatePopupMenu() : CreatePopupMenu();
			int hr = m_ContextMenu.QueryContextMenu(m_Menu, pDefaultOnly ? 0 : m_ShellMenuStartsAt, ShellFirstCommandId, ShellLastCommandId, flags);
			if (hr < 0)
				throw new Win32Exception(hr);
			if ((m_Options & ShellContextMenuOptions.ReadOnly) != 0)
				RemoveModifyingCommands();
		}

		/// <summary>Removes the shell's commands that change the items from the popup menu.</summary>
		private void RemoveModifyingCommands()
		{
			for (int position = GetMenuItemCount(m_Menu) - 1; position >= 0; position--)
			{
				int commandId = unchecked((int)GetMenuItemID(m_Menu, position));
				if (commandId >= ShellFirstCommandId && commandId <= ShellLastCommandId && IsModifyingVerb(GetVerb(commandId - ShellFirstCommandId)))
					DeleteMenu(m_Menu, (uint)position, MF_BYPOSITION);
			}
		}

		/// <summary>The language-independent verb of a shell command, string.Empty when it has none.</summary>
		private string GetVerb(int pOffset)
		{
			StringBuilder verb = new StringBuilder(260);
			try
			{
				m_ContextMenu.GetCommandString(pOffset, GCS.VERBW, 0, verb, verb.Capacity);
			}
			catch (COMException)
			{
				return string.Empty;
			}
			return verb.ToString();
		}

		private static bool IsModifyingVerb(string pVerb)
		{
			return ShellCommand.IsDelete(pVerb) || ShellCommand.IsCut(pVerb) || ShellCommand.IsPaste(pVerb) || ShellCommand.IsRename(pVerb);
		}

		/// <summary>
		/// Runs a command given by its offset or, when pOffset is negative, by its verb.
		/// </summary>
		private void ExecuteCore(string pVerb, int pOffset)
		{
			PathCollection paths = new PathCollection();
			foreach (ItemIdList item in m_Items)
			{
				string path = item == null ? null : item.Path;
				if (!string.IsNullOrEmpty(path))
					paths.Add(path);
			}

			// A read-only owner does not change its items.
			if ((m_Options & ShellContextMenuOptions.ReadOnly) != 0 && IsModifyingVerb(pVerb))
				return;

			BeforeShellCommandEventArgs before = new BeforeShellCommandEventArgs(pVerb, paths);
			before.Items.AddRange(m_Items);
			if (BeforeCommandExecute != null)
				BeforeCommandExecute(this, before);
			if (!before.ExecuteShellCommand)
				return;

			if (ShellCommand.IsRename(pVerb) && (m_Options & ShellContextMenuOptions.Events) != 0 && RenameItemSelected != null)
			{
				RenameItemSelected(this, EventArgs.Empty);
				return;
			}

			Exception error = null;
			int hr = Invoke(pVerb, pOffset);
			if (hr < 0)
				error = new Win32Exception(hr);
			if (AfterCommandExecute != null)
				AfterCommandExecute(this, new ShellCommandEventArgs(pVerb, paths, error, hr >= 0));
		}

		private int Invoke(string pVerb, int pOffset)
		{
			CMINVOKECOMMANDINFOEX info = new CMINVOKECOMMANDINFOEX();
			info.cbSize = Marshal.SizeOf(typeof(CMINVOKECOMMANDINFOEX));
			info.fMask = CMIC_MASK_UNICODE | CMIC_MASK_PTINVOKE | (m_AsyncOperation ? CMIC_MASK_ASYNCOK : CMIC_MASK_NOASYNC);
			if ((Control.ModifierKeys & Keys.Control) != 0)
				info.fMask |= CMIC_MASK_CONTROL_DOWN;
			if ((Control.ModifierKeys & Keys.Shift) != 0)
				info.fMask |= CMIC_MASK_SHIFT_DOWN;
			info.hwnd = m_MessageHandler == null ? IntPtr.Zero : m_MessageHandler.Handle;
			info.nShow = SW_SHOWNORMAL;
			info.ptInvoke = m_Position;
			IntPtr verbA = IntPtr.Zero, verbW = IntPtr.Zero;
			try
			{
				if (pOffset >= 0)
				{
					// MAKEINTRESOURCE of the command offset.
					info.lpVerb = new IntPtr(pOffset);
					info.lpVerbW = new IntPtr(pOffset);
				}
				else
				{
					verbA = Marshal.StringToHGlobalAnsi(pVerb);
					verbW = Marshal.StringToHGlobalUni(pVerb);
					info.lpVerb = verbA;
					info.lpVerbW = verbW;
				}
				return m_ContextMenu.InvokeCommand(ref info);
			}
			finally
			{
				if (verbA != IntPtr.Zero)
					Marshal.FreeHGlobal(verbA);
				if (verbW != IntPtr.Zero)
					Marshal.FreeHGlobal(verbW);
			}
		}
	}
}
