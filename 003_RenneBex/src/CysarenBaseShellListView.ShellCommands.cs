/*
 * Runs shell commands and context menus against the list view's items, and finds items by item ID
 * list or by path. Context menus and command invocation each build a temporary ShellBrowser from
 * the control's browser and fill its MultiObjects with the absolute ID lists of the selected
 * items. While LabelEdit is on, that browser's rename request is hooked so the first selected item
 * is edited in place. Before a paste, the clipboard's file drop list is kept in m_PastedFiles, and
 * after the command it is reported as the pasted source paths. After a paste or cut, the items'
 * Cut flags are reset to match.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Windows.Forms;
namespace RenneBex
{
	public partial class CysarenBaseShellListView : SystemListView, IShellControl,
		IComparer, IShellControlConnectorTarget, ISupportInitialize,
		ISupportInitializeNotification,IShellCommandInvokable
    {
		#region Methods

		#region Shell Utilities

        /// <summary>
        /// Linear scan that skips placeholder items and returns null when nothing matches. A
        /// relative lookup accepts only a single-element list and compares it with each item's
        /// relative list, while an absolute lookup compares with each item's absolute list using
        /// Equals.
        /// </summary>
        protected ShellListBaseItem FindItemIdList(ItemIdList pItemIdList, bool pRelative)
        {
            if (pItemIdList == null)
                throw new ArgumentNullException("pItemIdList");

            if (pRelative && pItemIdList.Count > 1)
                throw new ArgumentException("The given ItemIdList must be a relative ItemIdList.");

            foreach (ShellListBaseItem m_LvItem in Items)
            {
                if (m_LvItem is PlaceholderShellItem)
                    continue;

                if (!pRelative)
                {
                    if (pItemIdList.Equals(m_LvItem.AbsoluteItemIdList))
                        return m_LvItem;
                    else
                        continue;
                }
                else
                {
                    // Because && binds tighter than ||, the caption comparison applies only when
                    // the list has no Name but has a Caption. Otherwise the result rests on
                    // CompareIDs returning 0.
                    if(string.IsNullOrEmpty(pItemIdList.Name) && !string.IsNullOrEmpty(pItemIdList.Caption)
                        && ShellBrowserBase.CompareFilenames(pItemIdList.Caption,m_LvItem.RelativeItemIdList.Caption)==0
                        || ShellBrowser.CompareIDs(pItemIdList, m_LvItem.RelativeItemIdList, 0)==0)
                        return m_LvItem;
                }
            }
            return null;
        }

		/// <summary>
		/// With pCaptionOnly set, the item's display text is compared as a file name. Otherwise
		/// PathCollection.SamePath compares the item's FullPath. Placeholders are skipped, and the
		/// first hit wins.
		/// </summary>
		protected internal ShellListBaseItem FindPath(string pPath, bool pCaptionOnly)
        {
            foreach (ShellListBaseItem m_LvItem in Items)
                if (m_LvItem is PlaceholderShellItem)
                    continue;
			else if(pCaptionOnly)
			{
				if(ShellBrowserBase.CompareFilenames(m_LvItem.Text,pPath)==0)
					return m_LvItem;
			}
			else 
			{
                if (PathCollection.SamePath(m_LvItem.FullPath, pPath))
                    return m_LvItem;
            }
            return null;
        }
		
        [Obsolete("Handled via IShellCommandInvokable now")]
        protected virtual bool PrepareMultiObjects()
        {
            return false;
        }

        /// <summary>
        /// Only the first selected item enters label editing, even when several are selected.
        /// m_InternalEditing is set first so the edit is known to come from this path.
        /// </summary>
        internal void HandleRenameItemSelected(object sender, EventArgs e)
        {
            if (SelectedItems.Count > 0)
            {
                m_InternalEditing = true;
                SelectedItems[0].BeginEdit();
            }
        }
        #endregion

        /// <summary>
        /// The point sits at the bottom-left of the last selected item's label, in client
        /// coordinates. For example, label bounds with Left 40 and Bottom 58 give (40, 58). With no
        /// selection it falls back to (20, 20).
        /// </summary>
        protected Point FindContextMenuPosition()
        {
            Rectangle dr = new Rectangle();

            Point p = new Point(20, 20);
            if (SelectedItems.Count > 0)
            {
                dr = SelectedItems[SelectedItems.Count - 1].GetBounds(ItemBoundsPortion.Label);
                p.X = dr.Left;
                p.Y = dr.Bottom;
            }
            return p;
        }

        /// <summary>
        /// A BackgroundContextMenu instance is shown only while ShellContextMenu is true. Any other
        /// menu type is shown whenever one is set.
        /// </summary>
        public void DisplayBackgroundContextMenu(Point pLocation)
        {
            if (this.BackgroundContextMenu != null && (!(this.BackgroundContextMenu is BackgroundContextMenu) || ShellContextMenu))
                this.BackgroundContextMenu.Show(this, pLocation);
        }

        /// <summary>
        /// Returns null with no selection, whereas the overload returns an empty string when it
        /// declines to show a menu.
        /// </summary>
        public string DisplayContextMenu()
        {
            if (SelectedItems.Count == 0)
                return null;

            return DisplayContextMenu(FindContextMenuPosition());
        }

        public string DisplayContextMenu(Point p)
        {
            string retVal = string.Empty;
            // An empty string is also what comes back when the menu is turned off.
            if (!ShowContextMenu || SelectedItems.Count == 0)
                return retVal;

            using (ShellBrowser m_ShellBrowser = new ShellBrowser(this.m_ShellBrowser))
            {
                m_ShellBrowser.MultiObjects.AddRange(GetSelectedItemIdLists());
                if (LabelEdit)
                    m_ShellBrowser.RenameItemSelected += new EventHandler(HandleRenameItemSelected);
                // The point is converted to screen coordinates, and the control's ContextMenuStrip
                // is handed to the menu code. Whatever string that call returns is passed back to
                // the caller.
                retVal = m_ShellBrowser.ShowContextMenuCore(PointToScreen(p), ContextMenuStrip, this);
                // The rename handler is detached before the temporary browser is disposed.
                m_ShellBrowser.RenameItemSelected -= new EventHandler(HandleRenameItemSelected);
            }

            return retVal;
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public virtual void OnBeforeInvokeCommand(BeforeShellCommandEventArgs e)
        {
            if (e.Verb == ShellCommand.Paste)
            {
                // A new collection is made on each paste, so the after-command handler reports
                // only the files dropped for this paste.
                m_PastedFiles = new PathCollection();
                m_PastedFiles.Add(Clipboard.GetFileDropList());
            }

            if (beforeInvokeCommandHandler != null)
                beforeInvokeCommandHandler(this, e);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public virtual void OnAfterInvokeCommand(ShellCommandEventArgs e)
        {
            // Results are reported only when something is subscribed to operationCompletedHandler.
            // A paste uses the first path in e.Paths as the target, and an ExternalException
            // raised while reporting it is ignored.
            if (operationCompletedHandler != null)
            {
                if (ShellCommand.IsPaste(e.Verb))
                {
                    try
                    {
                        OnOperation(ShellOperation.Paste | ShellOperation.Add, m_PastedFiles, e.Paths[0], e.Error);
                    }
                    catch (System.Runtime.InteropServices.ExternalException)
                    {
                    }
                }
                else if (ShellCommand.IsCut(e.Verb))
                {
                    OnOperation(ShellOperation.Cut, e.Paths, null, e.Error);
                }
                else if (ShellCommand.IsCopy(e.Verb))
                {
                    // The copy report is deferred through BeginInvoke. ReceivingPaths is read when
                    // the queued delegate runs, not now, and serves as both source and target.
                    BeginInvoke(new MethodInvoker(delegate()
                    {
                        OnOperation(ShellOperation.Copy, ShellClipboardInfo.ReceivingPaths, ShellClipboardInfo.ReceivingPaths, e.Error);
                    }));
                }
                else if (ShellCommand.IsDelete(e.Verb))
                {
                    OnOperation(ShellOperation.Delete | ShellOperation.Remove, e.Paths, null, e.Error);
                }
            }

            // This runs whether or not anyone subscribed. Every item's Cut flag is cleared, and on
            // a cut the selected items are marked again.
            if (ShellCommand.IsPaste(e.Verb) || ShellCommand.IsCut(e.Verb))
            {
                foreach (ShellListBaseItem m_LvItem in Items)
                    m_LvItem.Cut = false;
                if (ShellCommand.IsCut(e.Verb))
                    foreach (ShellListBaseItem m_LvItem in SelectedItems)
                        m_LvItem.Cut = true;
            }
        }

        /// <summary>
        /// Holds absolute ID lists in selection order, and is empty when nothing is selected.
        /// </summary>
        public CysarenItemIdListCollection GetSelectedItemIdLists()
        {
            CysarenItemIdListCollection l = new CysarenItemIdListCollection();
            foreach (ShellListBaseItem m_LvItem in SelectedItems)
                l.Add(m_LvItem.AbsoluteItemIdList);
            return l;
        }

		#region InvokeCommandOnSelected

		/// <summary>
		/// Returns false with no selection. A command whose string form is null or empty throws
		/// before anything else runs.
		/// </summary>
		public virtual bool InvokeCommandOnSelected(ShellCommand pCommand)
		{
			if (string.IsNullOrEmpty(pCommand))
				throw new ArgumentNullException("pCommand");

			if (SelectedItems.Count == 0)
                return false;

            // A true result from the before-invoke event ends the call, reporting success without
            // running the command.
            if (RaiseBeforeInvokeCommand(new InvokeCommandEventArgs(pCommand)) == true)
                return true;

            bool retVal = true;
            using (ShellBrowser m_ShellBrowser = new ShellBrowser(this.m_ShellBrowser))
            {
                m_ShellBrowser.MultiObjects.AddRange(GetSelectedItemIdLists());
                if(LabelEdit)
                    m_ShellBrowser.RenameItemSelected += new EventHandler(HandleRenameItemSelected);
                
                #region Call to InvokeCommand
                try
                {
                    retVal = m_ShellBrowser.InvokeCommand(pCommand, this, null);
                }
                catch (Exception ex)
                {
                    bool log = true;
                    // Argument, Win32 and COM exceptions are swallowed and turn into a false
                    // result. Any other exception is rethrown after retVal is set.
                    if (ex is ArgumentException || ex is ArgumentNullException
                        || ex is System.ComponentModel.Win32Exception
                        || ex is System.Runtime.InteropServices.COMException)
                        log = false;

                    // Win32Exception and COMException both derive from ExternalException, so their
                    // ErrorCode is stored via SetLastError. Argument exceptions leave the last
                    // error unchanged.
                    if (!log && ex is System.Runtime.InteropServices.ExternalException)
                        ShellApi.NativeMethods.SetLastError(((System.Runtime.InteropServices.ExternalException)ex).ErrorCode);

                    retVal = false;
                    if (log)
                        throw;
                }
                #endregion

                m_ShellBrowser.RenameItemSelected -= new EventHandler(HandleRenameItemSelected);
            }
            return retVal;
		}
		#endregion
		#endregion

        #region Errors

        protected void LogError(string message)
        {
            LogError(message, null);
        }

        /// <summary>
        /// Both overloads go to ShowErrorMessage, which receives the ShowErrorMessages setting
        /// together with the optional exception.
        /// </summary>
        protected void LogError(string message, System.Exception exception)
        {
            ShellBrowser.ShowErrorMessage(message, ShowErrorMessages, exception);
        }
        #endregion
        #region Events

        [Description("This event is fired after the initialization of the component.")]
        public event EventHandler Initialized
        {
            // Subscriptions are forwarded to Initialized2, which serves as the backing event.
            add { Initialized2 += value; }
            remove { Initialized2 -= value; }
        }

        [Description("This event is fired after a the necessary columns were created.")]
        [Category("ShellBrowser")]
        public event EventHandler CreatedColumns
        {
            // Subscriptions are stored in createColumnsHandler.
            add { createColumnsHandler += value; }
            remove { createColumnsHandler -= value; }
        }
        #endregion
    }
}
