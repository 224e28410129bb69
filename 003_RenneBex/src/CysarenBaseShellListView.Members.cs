using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace RenneBex
{
	public partial class CysarenBaseShellListView
	{
		/// <summary>
		/// Runs <paramref name="method"/> on the UI thread (directly when already there); nothing happens once the
		/// control is disposed.
		/// </summary>
		internal void SafeInvoke(MethodInvoker method) {
			if (IsDisposed)
				return;
			if (InvokeRequired)
				Invoke(method);
			else
				method();
		}

		/// <summary>
		/// The handler <see cref="SelectedFiles"/> calls on a change, for detaching it while the collection is
		/// updated from the list itself.
		/// </summary>
		internal EventHandler SelectedFilesChangedHandler {
			get { return Selected_Changed; }
		}

		/// <summary>
		/// Names put into <see cref="SelectedFiles"/> from outside select the items they name (file names, or full
		/// paths while full paths are collected). Clearing the collection deselects nothing.
		/// </summary>
		private void Selected_Changed(object sender, EventArgs e) {
			if (m_SelectedFiles == null || m_SelectedFiles.Count == 0)
				return;
			// Selecting an item clears the collection, so the names are copied first.
			List<string> names = new List<string>(m_SelectedFiles);
			foreach (ShellListBaseItem item in Items) {
				if (item is PlaceholderShellItem || item.Selected)
					continue;
				string name = m_CollectSelectedPaths ? item.FullPath : RenneBex.IO.Path.GetFileName(item.FullPath);
				if (names.Exists(n => PathCollection.SamePath(n, name)))
					item.Selected = true;
			}
		}
	}
}
