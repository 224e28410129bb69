/*
 * Manages the list view's column headers, the header menu that shows or hides columns, mouse
 * handling for context menus and checkbox toggling, sorting, saving column state, finishing
 * initialization, and selecting items by pidl. BuildHeaderContextMenu creates one checkable item
 * per shell column and wires each to OnHeaderContextMenuClick. That handler raises
 * OnBeforeShellColumnChanged and then either reverts the check or calls SetColumnVisibility, while
 * UpdateHeaderContextMenuChecks keeps the checks in step when a column changes elsewhere.
 * OnMouseDown sets the click flags that OnMouseUp consumes. SaveState writes column settings
 * before the selection, and EndInit ends by setting m_Initialized and raising Initialized2.
 */
#region Using Directives

using System;
using System.Collections;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;

#endregion

namespace RenneBex
{
    public partial class CysarenBaseShellListView : SystemListView,
        IShellControl, IShellControlConnectorTarget, ISupportInitialize, ISupportInitializeNotification,
        IComparer, IShellCommandInvokable
    {

        #region Properties

        /// <summary>
        /// Stretches or shrinks the column at AutoSizeColumn so all columns together fill the
        /// client width, never going below 80 pixels. For example, with a client width of 600 and
        /// columns of 100, 150 and 200, an auto column of 150 becomes 150 + 600 - 450 = 300.
        /// </summary>
        protected internal void DoAutoSizeColumn()
        {
            if (Columns == null)
                return;
            int i = AutoSizeColumn;
            if (i < 0 || i >= Columns.Count)
                return;
            ColumnHeader ch = Columns[i];
            int totalWidth = 0;
            for (int x = 0; x < Columns.Count; x++)
                totalWidth += Columns[x].Width;
            // For a non-custom column an int Tag is read as its shell index, and the resize is
            // skipped when no header carries that shell index.
            if (!IsCustomColumn(i) && ch.Tag is int)
                if (!IsColumnVisible((int)ch.Tag))
                    return;
            ch.Width = Math.Max(80, ch.Width + ClientSize.Width - totalWidth);
        }

        /// <summary>
        /// Returns -1 when no header has this SHCOLUMNID, or when mustBeVisible is set and the
        /// header is hidden; otherwise returns the header's Index.
        /// </summary>
        protected int GetIndexOfShColumnId(SHCOLUMNID p_ColID, bool mustBeVisible)
        {
            int result = -1;
            RenneBexColumnHeader csh = Columns[p_ColID];
            if (csh != null)
            {
                if (mustBeVisible)
                {
                    if (csh.Visible == true)
                        result = csh.Index;
                }
                else
                    result = csh.Index;
            }
            return result;
        }

        /// <summary>
        /// This public overload always requires the column to be visible.
        /// </summary>
        public int GetIndexOfShColumnId(SHCOLUMNID p_ColID)
        {
            return GetIndexOfShColumnId(p_ColID, true);
        }

        public bool IsColumnVisible(SHCOLUMNID pColId)
        {
            RenneBexColumnHeader ch = Columns[pColId];
            // A header with a negative DisplayIndex is reported as not visible, whatever its
            // Visible flag says.
            if (ch != null && ch.DisplayIndex >= 0)
                return ch.Visible;
            return false;
        }

        public bool IsColumnVisible(int pShellIndex)
        {
            // Here visibility means only that some header with this shell index exists in Columns.
            return Columns.GetColumnByShellIndex(pShellIndex) != null;
        }

        internal void UpdateHeaderContextMenuChecks(SHCOLUMNID pChangedShColumnId)
        {
            // Does nothing during initialization or before the header menu exists, and it updates
            // only the first item whose column matches.
            if (!IsInitializing && m_HeaderContextMenuStrip != null)
            {
                foreach (ColumnMenuItem cmi in m_HeaderContextMenuStrip.Items)
                {
                    if (pChangedShColumnId.Equals(cmi.GetColumn()))
                    {
                        cmi.Checked = IsColumnVisible(pChangedShColumnId);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Probes shell column numbers 0 to 289 and stops at the first empty column name. Columns
        /// flagged SECONDARYUI are skipped, and repeated names are skipped because alCreatedMenus
        /// tracks every name already added.
        /// </summary>
        private void BuildHeaderContextMenu()
        {
            m_HeaderContextMenuStrip = new ContextMenuStrip();
            ArrayList alCreatedMenus = new System.Collections.ArrayList();
            try
            {
                for (int iShellColumnId = 0; iShellColumnId < 290; iShellColumnId++)
                {
                    SHCOLSTATE pColumnState = SHCOLSTATE.SHCOLSTATE_DEFAULT;
                    // Without ShellFolder2 the default state is kept, so no column is skipped as
                    // secondary.
                    if (m_ShellBrowser.ShellFolder2 != null)
                    {
                        if (ShellApi.Succeeded(m_ShellBrowser.ShellFolder2.GetDefaultColumnState(iShellColumnId, out pColumnState)))
                        {
                            if ((pColumnState & SHCOLSTATE.SHCOLSTATE_SECONDARYUI) != 0)
                                continue;
                        }
                    }
                    string sColumnName = m_ShellBrowser.GetColumnText(iShellColumnId, true);
                    if (sColumnName.Length == 0)
                        break;
                    if (alCreatedMenus.Contains(sColumnName))
                        continue;
                    alCreatedMenus.Add(sColumnName);
                    ColumnMenuItem cmi = null;
                    try
                    {
                        cmi = new ColumnMenuItem(sColumnName);
                        cmi.SetColumn(m_ShellBrowser.GetShColumnIdFromColumnNumber(iShellColumnId));
                        cmi.Checked = IsColumnVisible(cmi.GetColumn());
                        // Column 0 is disabled, so it can't be hidden through this menu.
                        if (iShellColumnId == 0)
                            cmi.Enabled = false;
                        cmi.CheckOnClick = true;
                        cmi.Click += new EventHandler(OnHeaderContextMenuClick);
                        m_HeaderContextMenuStrip.Items.Add(cmi);
                        // Once the item is in the strip, clearing cmi hands ownership to the strip
                        // so the finally block doesn't dispose it. If an exception occurs before
                        // Add, the half-built item is disposed.
                        cmi = null;
                    }
                    finally
                    {
                        if (cmi != null)
                            cmi.Dispose();
                    }
                }
            }
            finally
            {
                alCreatedMenus.Clear();
            }
        }

        private bool UpdateHeaderRectangle(IntPtr hWnd, IntPtr pNMLVCUSTOMDRAW_p)
        {
            // Get the current header-rectangle
            RECT rect = new RECT();
            // GetWindowRect gives screen coordinates, so HeaderRectangle is in screen space and
            // becomes Rectangle.Empty on failure.
            bool bResult = WindowNative.NativeMethods.GetWindowRect((IntPtr)hWnd, ref rect);
            if (bResult)
                HeaderRectangle = new Rectangle(rect.left, rect.top, rect.right - rect.left, rect.bottom - rect.top);
            else
                HeaderRectangle = Rectangle.Empty;
            // Returns false in every case.
            return false;
        }


        /// <summary>
        /// With CheckOnClick the item's Checked value has already toggled before Click fires, so it
        /// carries the requested new visibility. On cancel it is toggled back so the menu matches
        /// the unchanged column.
        /// </summary>
        protected void OnHeaderContextMenuClick(object sender, System.EventArgs args)
        {
            ColumnMenuItem cmi = sender as ColumnMenuItem;
            if (cmi == null)
                return;
            BeforeShellColumnChangedCancelArgs e = new BeforeShellColumnChangedCancelArgs(cmi.GetColumn(), cmi.Checked);
            OnBeforeShellColumnChanged(e);
            if (e.Cancel)
                cmi.Checked = !cmi.Checked;
            else
                SetColumnVisibility(cmi.GetColumn(), cmi.Checked);
        }


        internal void RecreateHandleIfNeeded()
        {
            // A handle is created only when the control isn't being disposed or already disposed
            // and has no handle yet.
            if ((Disposing || IsDisposed) ||
                    (IsHandleCreated))
                return;
            // Virtual function, may execute any code
            CreateHandle();
        }

        #endregion

        #region IShellListView Members

        public bool IsEmpty()
        {
            return Items.Count == 0;
        }

        internal void ClearSelectedFiles()
        {
            if (m_SelectedFiles != null)
                m_SelectedFiles.Clear();
        }

        #endregion

        #region Functions

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            // These flags record which button went down here, so OnMouseUp acts only on a press
            // that started in this control.
            m_DetectRightClick = e.Button == MouseButtons.Right;
            m_DetectLeftClick = e.Button == MouseButtons.Left;
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            switch (e.Button)
            {
                case MouseButtons.Right:
                    if (m_DetectRightClick)
                    {
                        m_DetectRightClick = false;
                        if (!ShowContextMenu)
                            break;
                        // Right-clicking empty space shows the background menu. An item shows the
                        // shell menu, except for placeholder items or when ShellContextMenu is
                        // off; in that case the control's own ContextMenuStrip is shown at the
                        // screen point.
                        ShellListBaseItem item = GetItemAt(e.X, e.Y) as ShellListBaseItem;
                        if (item == null)
                            DisplayBackgroundContextMenu(e.Location);
                        else
                        {
                            if (ShellContextMenu && !(item is PlaceholderShellItem))
                                DisplayContextMenu(e.Location);
                            else if (ContextMenuStrip != null)
                                ContextMenuStrip.Show(PointToScreen(e.Location));
                        }
                    }
                    break;
                case MouseButtons.Left:
                    // With checkboxes on, a left click toggles the item's check when it lands in
                    // the checkbox area, which lies left of the item's icon bounds.
                    if (CheckBoxes && m_DetectLeftClick)
                    {
                        m_DetectLeftClick = false;
                        ShellListBaseItem item = (ShellListBaseItem)GetItemAt(e.X, e.Y);
                        if (item == null)
                            break;
                        int IconOffset = 0;
                        Rectangle rect = item.GetBounds(ItemBoundsPortion.Icon);
                        // In the larger icon views the icon bounds are wider than the drawn image,
                        // so the left edge moves toward the image. For example, bounds 100 wide
                        // with a 64-pixel thumbnail give 50 - 32 + 5 = 23 pixels.
                        if (ViewState != ViewState.Details && ViewState != ViewState.List && ViewState != ViewState.SmallIcons)
                        {
                            IconOffset = rect.Width / 2 -
                                (ViewState == ViewState.Thumbnails ? ThumbnailSize.Width : GetThumbnailHelper().ImageWidth) / 2 + 5;
                        }
                        rect.Offset(IconOffset, 0);
                        if (ViewState == ViewState.Tile)
                        {
                            // In Tile view the hit band is cut to the checkbox height. With
                            // 48-pixel bounds and a 16-pixel state image, the height is 18; on
                            // Vista or later the top moves down by 24 - 9 - 2 = 13, and on older
                            // systems it moves to 48 - 18 - 6 = 24.
                            int iCheckBoxHeight = StateImageList.ImageSize.Height + 2;
                            if (ShellBrowserBase.IsVistaOrLater)
                                rect.Offset(0, rect.Height / 2 - iCheckBoxHeight / 2 - 2);
                            else
                                rect.Offset(0, rect.Height - iCheckBoxHeight - 6);
                            rect.Height = iCheckBoxHeight;
                        }
                        // The hit test uses a strict vertical band and requires the point to lie
                        // left of the adjusted icon rectangle.
                        if (e.X < rect.Left && e.Y < rect.Bottom && e.Y > rect.Top)
                            item.InvertCheckState();
                    }
                    break;
            }
            // The base handler runs after the click handling for both buttons.
            base.OnMouseUp(e);
        }

        protected override void OnColumnClick(ColumnClickEventArgs e)
        {
            // A right-click on the header only opens the column chooser.
            if (HeaderRightButton)
                return;
            int iColumnNumber = e.Column;
            // SortColumn is set before the base raises ColumnClick, so subscribers already see the
            // new sort column.
            SortColumn = iColumnNumber;
            base.OnColumnClick(e);
        }

        protected void UpdateColumnBitmaps()
        {
            // In Tile view no header sort arrows are set.
            if (Columns == null ||
                ViewState == ViewState.Tile)
                return;
            for (int ii = 0; ii < Columns.Count; ii++)
            {
                // Only the sort column shows the current Sorting direction; every other column
                // gets SortOrder.None.
                SetColumnBitmap(ii, ii == SortColumn ? Sorting : SortOrder.None);
            }
        }

        public void Sort()
        {
            // The sort is skipped only when there is no sort column and the sorter is either null
            // or the default one. A custom sorter still sorts without a sort column.
            if (SortColumn < 0 &&
                (ListViewItemSorter == null ||
                ListViewItemSorter == GetListViewItemSorter()))
                return;
            base.Sort();
        }

        protected virtual void SaveColumnSettings()
        {
            // Settings are saved only in Details or Tile view and only when columns exist.
            if (Columns.Count == 0 ||
                (ViewState != ViewState.Details && ViewState != ViewState.Tile))
                return;
            ColumnSettings cpcd = m_ColumnPropertiesCache.GetSettings(ShellBrowser.FolderIdList);
            cpcd.SetColumnOrder(new SHCOLUMNID[Columns.Count]);
            // Store currents column id's to still associate user preferences with column types
            // If the column number changed. e.g between XP and Vista where the columns are
            // almost the same but have been added in the middle of the collection
            foreach (RenneBexColumnHeader ch in Columns)
                cpcd.GetColumnOrder()[ch.Index] = ch.ShellColumnId;
            foreach (RenneBexColumnHeader ch in Columns)
            {
                if (ch.IsCustomColumn())
                    continue;
                // Widths are stored by shell index, not display position, and custom columns are
                // left out.
                cpcd.GetWidths()[ch.ShellIndex] = ch.Width;
            }
            cpcd.SetDefaultWidth(InternalColumns.GetMaxShellIndex());
        }



        protected internal virtual void SaveState()
        {
            // During initialization nothing is saved, so half-built column state can't overwrite
            // the cached settings.
            if (IsInitializing)
                // Don't save if we are initializing
                return;
            SaveColumnSettings();
            // The selection is saved only when the list has items.
            if (Items.Count > 0)
                SaveSelection();
        }

        protected internal virtual void RestoreState()
        {
        }

        public virtual void EndInit()
        {
            // Synchronized checkboxes need a ShellControlConnector, so checkboxes are turned off
            // first. The method then throws or logs depending on ShowErrorMessages.
            if (ShellControlConnector == null && CheckBoxMode == CheckBoxMode.AppInternalSynchronized)
            {
                CheckBoxes = false;
                if (ShowErrorMessages)
                    throw new InvalidOperationException("The ShellControlConnector property has to be assigned to be able to use synchronized Checkboxes");
                else
                    LogError("The ShellControlConnector property has to be assigned to be able to use synchronized CheckBoxes.");
            }

            if (UseSystemFont)
                SetFont(SystemFonts.IconTitleFont);
            UpdateColumnBitmaps();

            // The notifier's Enabled state is set before its own EndInit, so it starts in the
            // requested mode.
            m_ShellChangeNotifier.Enabled = AutomaticRefresh_Internal;
            m_ShellChangeNotifier.EndInit();
            m_Initialized = true;

            // Initialized2 is raised last, so handlers see a fully initialized control.
            if (Initialized2 != null)
                Initialized2(this, new System.EventArgs());
        }
        #endregion


        #region select

        /// <summary>
        /// Selects a Pidl
        /// </summary>
        /// <param name="pPidl">
        /// Pidl that has to be selected
        /// </param>
        /// <returns>True if found and selected, false</returns>

        protected bool SelectPidl(ItemIdList pPidl)
        {
            // By default the selected item is also focused and scrolled into view.
            return SelectPidl(pPidl, true);
        }

        /// <summary>
        /// Selects all Items
        /// </summary>
        protected void SelectAllItemsInternal()
        {
            BeginUpdate();
            SuspendLayout();
            try
            {
                // Index -1 applies the selected state to every item in a single call. The paired
                // finally calls restore layout and redraw even if it throws.
                ListViewHelpers.SetItemState(Handle, -1, LVIS.LVIS_SELECTED, LVIS.LVIS_SELECTED);
            }
            finally
            {
                ResumeLayout();
                EndUpdate();
            }
        }

        /// <summary>
        /// Overloaded version of the SelectPidl method
        /// </summary>
        /// <param name="pPidl">Pidl that wants to be selected</param>
        /// <param name="pEnsureVisible">
        /// If true, scrolling will occur if neccessary. Otherwise, no scrolling will occur
        /// </param>
        /// <returns>True if pPidl was selected, false otherwise</returns>

        protected bool SelectPidl(ItemIdList pPidl, bool pEnsureVisible)
        {
            ShellListBaseItem p = ItemOfPidl(pPidl);
            if (p == null)
                return false;
            // Focus and scrolling happen only when pEnsureVisible is set. The returned value reads
            // Selected back rather than assuming the assignment took effect.
            p.Selected = true;
            if (pEnsureVisible)
            {
                p.Focused = true;
                p.EnsureVisible();
            }
            return p.Selected;
        }

        /// <summary>
        /// Gets the item of a given Pidl
        /// </summary>
        /// <param name="p_ItemIdList">Pidl</param>
        /// <returns></returns>

        protected ShellListBaseItem ItemOfPidl(ItemIdList p_ItemIdList)
        {
            return FindItemIdList(p_ItemIdList, true);
        }

        #endregion
    }
}
