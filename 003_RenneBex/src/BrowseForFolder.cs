/*
 * Lets the user pick a folder, through either a COM shell folder dialog or the WinForms
 * FolderBrowserDialog. RunDialog picks the shell dialog on Vista or later unless ForceOldDialog is
 * set, and uses FolderBrowserDialog otherwise. Both paths read the shared title and start path
 * fields, and on OK write the chosen path and an ItemIdList back to them. RootFolder and
 * ShowNewFolderButton are read only on the FolderBrowserDialog path, and FileSystemOnly only on
 * the shell path.
 */
using System;
using System.Windows.Forms;
using RenneBex.Com;

namespace RenneBex
{
	[System.ComponentModel.ToolboxItem(false), System.ComponentModel.Description("A BrowseForFolder dialog that uses the Vista-style dialog by default instead of a simple directory tree.")]
	public class BrowseForFolder : CommonDialog
	{
		string m_Title;
		string m_Path;
		/// <summary>
		/// Assigned only inside the two Run methods, so it stays null until a dialog has returned a
		/// selection.
		/// </summary>
		ItemIdList m_ItemIdList;
		bool m_FileSystemOnly;
		bool m_NewFolder;
		bool m_UseFolderDialog;
		Environment.SpecialFolder m_RootFolder;

		public String Title
		{
			get { return m_Title; }
			set { m_Title = value; }
		}
		/// <summary>
		/// Reads and writes the same field as Title, so setting either one changes both.
		/// </summary>
		public String Description
		{
			get { return m_Title; }
			set { m_Title = value; }
		}
		public Environment.SpecialFolder RootFolder
		{
			get { return m_RootFolder; }
			set { m_RootFolder = value; }
		}
		public String SelectedPath
		{
			get { return m_Path; }
			set { m_Path = value; }
		}
		public ItemIdList SelectedFolderIdList
		{
			get { return m_ItemIdList; }
		}
		public bool FileSystemOnly
		{
			get { return m_FileSystemOnly; }
			set { m_FileSystemOnly = value; }
		}
		public bool ShowNewFolderButton
		{
			get { return m_NewFolder; }
			set { m_NewFolder = value; }
		}
		public bool ForceOldDialog
		{
			get { return m_UseFolderDialog; }
			set { m_UseFolderDialog = value; }
		}

		private DialogResult RunVistaDialog(IntPtr pOwner)
		{
			FileDialogNative.IShellFileDialog pDlg = (FileDialogNative.IShellFileDialog)new FileDialogNative.VistaFolderDialog();

			// Reads the dialog's current options and ORs fixed flags into them, so its defaults
			// are kept rather than replaced.
			pDlg.GetOptions(out uint dwOpt);
			dwOpt |= 0x02010120u;
			if (m_FileSystemOnly)
			{
				dwOpt |= 0x40u;
			}
			pDlg.SetOptions(dwOpt);

			// A start folder is set only when the path is non-empty and parses to a valid ID list;
			// otherwise the dialog opens at its own default location.
			if (!String.IsNullOrEmpty(m_Path))
			{
				ItemIdList pInitFolder = ItemIdList.Parse(m_Path);
				if (pInitFolder != null)
				{
					if (!pInitFolder.IsInvalid)
					{
						pDlg.SetFolder(pInitFolder.NativeShellItem);
					}
				}
			}

			if (Title != null)
			{
				pDlg.SetTitle(Title);
			}

			// Returns Cancel if Show fails, GetResult fails, or the returned item is invalid;
			// m_Path changes only when all three steps succeed.
			if (ShellApi.Succeeded(pDlg.Show(pOwner)))
			{
				if (ShellApi.Succeeded(pDlg.GetResult(out IShellItemNative pSih)))
				{
					m_ItemIdList = new ItemIdList(pSih);
					if (!m_ItemIdList.IsInvalid)
					{
						m_Path = m_ItemIdList.DisplayPath;
						return DialogResult.OK;
					}
				}
			}

			return DialogResult.Cancel;
		}

		private DialogResult RunFolderDialog(IntPtr pOwner)
		{
			DialogResult hRes = DialogResult.Cancel;

			using (FolderBrowserDialog pDlg = new FolderBrowserDialog())
			{
				pDlg.Description = Description;
				pDlg.ShowNewFolderButton = ShowNewFolderButton;
				pDlg.RootFolder = RootFolder;

				// Pre-selects the current path. On OK, the chosen path and an ItemIdList built
				// from it are copied back.
				pDlg.SelectedPath = SelectedPath;

				hRes = pDlg.ShowDialog();

				if (hRes == DialogResult.OK)
				{
					SelectedPath = pDlg.SelectedPath;
					m_ItemIdList = new ItemIdList(SelectedPath);
				}
			}

			return hRes;
		}
		protected override bool RunDialog(IntPtr pOwner)
		{
			if (ShellBrowserBase.IsVistaOrLater)
			{
				if (!ForceOldDialog)
				{
					return RunVistaDialog(pOwner) == DialogResult.OK;
				}
			}

			return RunFolderDialog(pOwner) == DialogResult.OK;
		}
		public override void Reset()
		{
		}
	}
}
