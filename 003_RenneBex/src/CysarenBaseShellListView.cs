/*
 * Builds a Windows Forms list view of shell items whose display mode, image lists and check boxes
 * all follow from one ViewState value. The constructor swaps the base ListView's private item,
 * selected-item and column collections for the types named by three virtual methods. On Mono it
 * also hooks the inner item control's painting so that state images replace the built-in check
 * boxes. Setting ViewState, directly or through View, Thumbnails or ShowExtraLargeIcons, saves
 * state, clears the items and switches the base view. It then rebuilds the shared thumbnail
 * helper's image list when its size or kind changes, and either recreates the handle or refreshes
 * the list.
 */
namespace RenneBex
{
    using RenneBex.Com;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Reflection;
    using System.Windows.Forms;

    [ToolboxItem(false)]
    public partial class CysarenBaseShellListView : SystemListView, IShellControl, IShellControlConnectorTarget, ISupportInitialize, ISupportInitializeNotification, IComparer, IShellCommandInvokable
    {
        /// <summary>
        /// The display mode behind View; cViewForViewState maps it to a base View, and
        /// cSizeForViewState to a system image list size.
        /// </summary>
        private ViewState m_ViewState;
        private int m_AutoSizeColumn = -1;
        private bool m_AutomaticRefresh = true;
        private bool m_CollectSelectedPaths;
        private CheckBoxMode m_CheckBoxMode;
        private List<ItemIdList> m_CheckedIdLists;
        private ContextMenuStrip m_ContextMenuStrip;
        private ShellListBaseItem m_DropItem;
        private IDragDropHelper m_DropTargetHelper;
        private bool m_DetectLeftClick;
        private bool m_DetectRightClick;
        private string m_EmptyText = string.Empty;
        private ImageList m_LargeCustomImages;
        private bool m_IgnoreChanges;
        protected int m_InitialSortColumnIndex = -2;
        /// <summary>
        /// A nesting counter rather than a flag, so that overlapping refreshes each hold it until
        /// they end; see SetRefreshing.
        /// </summary>
        private int m_IsRefreshing;
        private bool m_InternalEditing;
        private bool m_Initialized;
        private bool m_NoFillOnStartup;
        private PathCollection m_PastedFiles;
        private ShellControlConnector m_ShellControlConnector;
        private List<ItemIdList> m_SelectedIdLists;
        protected int m_SortColumnIndex = -1;
        private SHCOLUMNID m_SortColumnShellId;
        protected int m_SortColumnShellIndex = -1;
        protected SortOrder m_SortOrder;
        private bool m_SortOrderDirty = true;
        private ImageList m_SmallCustomImages;
        private bool m_SlowInfoTip;
        public static readonly int CysarenHiddenColumnWidth;
        /// <summary>
        /// Static lookups read by the ViewState setter and UpdateImageListForViewState; indexing
        /// them with a state that has no entry throws KeyNotFoundException.
        /// </summary>
        private static Dictionary<ViewState, System.Windows.Forms.View> cViewForViewState;
        private static Dictionary<ViewState, SystemImageListSize> cSizeForViewState;
        private ShellBrowser m_ShellBrowser = new ShellBrowser();
        /// <summary>
        /// Readonly and created with the control, so the AutomaticRefresh setter can always switch
        /// its Enabled flag without a null check.
        /// </summary>
        private readonly ShellChangeNotifier m_ShellChangeNotifier = new ShellChangeNotifier();
        private bool m_ShellContextMenu = true;
        private bool m_ShowContextMenu = true;
        private bool m_AllowDrag = true;
        private Color m_ThumbnailBorderColor = Color.Transparent;
        /// <summary>
        /// Default thumbnail edge of 96 by 96 pixels; the ViewState setter compares it with the
        /// thumbnail image list's ImageSize.
        /// </summary>
        private Size m_ThumbnailSize = new Size(0x60, 0x60);
        private bool m_ShowInfoToolTips = true;
        private System.Runtime.InteropServices.ComTypes.IDataObject m_DraggedDataObject;
        private System.Runtime.InteropServices.ComTypes.IDataObject m_DroppedDataObject;
        private ColumnPropertiesCache m_ColumnPropertiesCache = new ColumnPropertiesCache();
        private System.Windows.Forms.ContextMenuStrip m_HeaderContextMenuStrip;
        private PathCollection m_SelectedFiles;
        private int m_WorkItemTag = -1;
        /// <summary>
        /// The one image list helper shared by all views; UpdateImageListForViewState disposes it
        /// and creates a new one whenever the view's image size or kind changes.
        /// </summary>
        private ShellImageListHelper thumbnailHelper;
        private bool suppressCheckChanges;
        private bool suppressSelectionSync;
        private EventHandler Initialized2;
        private EventHandler createColumnsHandler;
        private EventHandler<ThumbnailUpdatedEventArgs> thumbnailUpdatedHandler;
        private EventHandler<OperationEventArgs> operationCompletedHandler;
        private EventHandler<BeforeShellColumnChangedCancelArgs> beforeColumnChanged;
        private EventHandler<BeforeShellDropEventArgs> beforeDropHandler;
        private EventHandler<BeforeShellCommandEventArgs> beforeInvokeCommandHandler;
        private EventHandler showOptionChangedHandler;
        private EventHandler<CheckStateChangedEventArgs> checkStateChangedHandler;
        private EventHandler<ListItemCheckedEventArgs> itemCheckedHandler;

        /// <summary>
        /// Runs from the base constructor, before the body of a derived class's constructor, so
        /// overrides must not depend on state set there. The returned type must have a public
        /// constructor taking this control as its single argument, because Activator.CreateInstance
        /// passes exactly that.
        /// </summary>
        protected virtual System.Type GetItemCollectionType()
        {
            return typeof(ShellListViewItemCollection<ListViewItem>);
        }

        /// <summary>
        /// Same rules as GetItemCollectionType: called during construction, and the type is built
        /// with this control as its only constructor argument.
        /// </summary>
        protected virtual System.Type GetSelectedItemCollectionType()
        {
            return typeof(ShellListViewSelectedItemCollection<ListViewItem>);
        }

        /// <summary>
        /// Same rules again; Columns and InternalColumns only return a collection when this type
        /// derives from RenneBexColumnCollection.
        /// </summary>
        protected virtual System.Type GetColumnHeaderCollectionType()
        {
            return typeof(RenneBexColumnCollection);
        }

        /// <summary>
        /// True while at least one SetRefreshing(true) has not yet been matched by a
        /// SetRefreshing(false).
        /// </summary>
        internal bool IsRefreshing()
        {
            return this.m_IsRefreshing > 0;
        }

        /// <summary>
        /// Each true adds one and each false takes one away, so calls must come in pairs. For
        /// example, two nested starts give 2, and after one end the count is 1 and IsRefreshing is
        /// still true.
        /// </summary>
        internal void SetRefreshing(bool e)
        {
            this.m_IsRefreshing += e ? 1 : -1;
        }

        public CysarenBaseShellListView()
        {
            // Header right-clicks open the column context menu through DisplayHeaderContextMenu.
            this.HeaderRightClick += new EventHandler(this.DisplayHeaderContextMenu);
            this.DoubleBuffered = true;
            this.FastFolderThumbnails = true;
            // Replaces the item collection that the base ListView created in its own constructor,
            // so item access goes through the type given by GetItemCollectionType. The field is
            // looked up by its private name (the .NET Framework's, then Mono's); if the framework has
            // no field of either name the lookup yields null and the base collection stays in place.
            FieldInfo field = typeof(System.Windows.Forms.ListView).GetField("listItemCollection", BindingFlags.NonPublic | BindingFlags.Instance) ?? typeof(System.Windows.Forms.ListView).GetField("items", BindingFlags.NonPublic | BindingFlags.Instance);
            if (field != null)
            {
                // The new collection is built before the old one is replaced, so the Changed
                // delegate can be read from the old collection below.
                object items = Activator.CreateInstance(this.GetItemCollectionType(), new object[] { this });
                // Mono's selected and checked index lists follow the collection's Changed event
                // (.NET has no such field): they are told the new collection's changes too.
                FieldInfo changed = field.FieldType.GetField("Changed", BindingFlags.NonPublic | BindingFlags.Instance);
                if (changed != null)
                    changed.SetValue(items, changed.GetValue(field.GetValue(this)));
                field.SetValue(this, items);
            }
            FieldInfo info2 = typeof(System.Windows.Forms.ListView).GetField("selectedListViewItemCollection", BindingFlags.NonPublic | BindingFlags.Instance) ?? typeof(System.Windows.Forms.ListView).GetField("selected_items", BindingFlags.NonPublic | BindingFlags.Instance);
            if (info2 != null)
            {
                // The selected-item collection is replaced in the same way as the items, with this
                // control as its only constructor argument.
                info2.SetValue(this, Activator.CreateInstance(this.GetSelectedItemCollectionType(), new object[] { this }));
            }
            // Same replacement for the column collection. Columns and InternalColumns cast
            // base.Columns and return null when this replacement did not happen or the type from
            // GetColumnHeaderCollectionType is not a RenneBexColumnCollection.
            FieldInfo info3 = typeof(System.Windows.Forms.ListView).GetField("columnHeaderCollection", BindingFlags.NonPublic | BindingFlags.Instance) ?? typeof(System.Windows.Forms.ListView).GetField("columns", BindingFlags.NonPublic | BindingFlags.Instance);
            if (info3 != null)
            {
                info3.SetValue(this, Activator.CreateInstance(this.GetColumnHeaderCollectionType(), new object[] { this }));
            }
            // Mono's item area (a child control that .NET does not have) draws the state images.
            this.monoItemArea = typeof(System.Windows.Forms.ListView).GetField("item_control", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(this) as Control;
            if (this.monoItemArea != null)
            {
                this.monoItemArea.Paint += this.DrawStateImages;
            }
        }

        private Control monoItemArea;

        /// <summary>
        /// Mono's list does not repaint an item whose StateImageIndex changed, as Windows does.
        /// </summary>
        internal void RepaintStateImages()
        {
            if (this.monoItemArea != null)
            {
                this.monoItemArea.Invalidate();
            }
        }

        /// <summary>
        /// Read by reflection once per type; DrawStateImages uses it only on the Mono path, where
        /// the painting hook is attached.
        /// </summary>
        private static readonly PropertyInfo monoCheckRect = typeof(ListViewItem).GetProperty("CheckRectReal", BindingFlags.NonPublic | BindingFlags.Instance);

        /// <summary>
        /// Mono draws beside each item the state image 0 or 1 after the item's own Checked flag; the
        /// image at the item's StateImageIndex is drawn in its place, as Windows shows it.
        /// </summary>
        private void DrawStateImages(object sender, PaintEventArgs e)
        {
            // Does nothing unless the base check boxes are on and a state image list exists;
            // without them there is nothing to overdraw.
            if (!base.CheckBoxes || this.StateImageList == null)
            {
                return;
            }
            using (Brush back = new SolidBrush(this.BackColor))
            {
                foreach (ListViewItem item in this.Items)
                {
                    // Skips items whose StateImageIndex has no image, such as -1 or a value past
                    // the end of the list. It also skips items outside the repainted area.
                    if (item.StateImageIndex < 0 || item.StateImageIndex >= this.StateImageList.Images.Count || !item.Bounds.IntersectsWith(e.ClipRectangle))
                    {
                        continue;
                    }
                    Rectangle box = (Rectangle)monoCheckRect.GetValue(item, null);
                    // Painting over the check box rectangle with the background colour hides
                    // Mono's own check mark before the state image is drawn at the same spot.
                    e.Graphics.FillRectangle(back, box);
                    this.StateImageList.Draw(e.Graphics, box.Location, item.StateImageIndex);
                }
            }
        }

        /// <summary>
        /// Mono lays out a check box beside each item, and hit-tests it, only with its own CheckBoxes on,
        /// which it refuses in Tile view. Windows draws the state images without it.
        /// </summary>
        private void ShowMonoCheckBoxes()
        {
            // On Windows the base CheckBoxes value is left alone. Elsewhere it is on only for a
            // CheckBoxMode other than Off and a view other than Tile, so Tile shows no Mono check
            // boxes.
            if (!OSVersion.IsWindows)
            {
                base.CheckBoxes = (this.m_CheckBoxMode != CheckBoxMode.Off) && (base.View != System.Windows.Forms.View.Tile);
            }
        }

        internal bool GetSuppressSelectionSync()
        {
            return this.suppressSelectionSync;
        }

        internal void SetSuppressSelectionSync(bool e)
        {
            this.suppressSelectionSync = e;
        }

        protected internal bool DesignMode
        {
            get
            {
                return base.DesignMode;
            }
        }

        public override Font Font
        {
            get
            {
                return base.Font;
            }
            set
            {
                base.Font = value;
                // Only a font chosen in the designer after initialisation turns UseSystemFont off;
                // fonts set while loading, or at run time, leave it as it is.
                if (!this.IsInitializing && this.DesignMode)
                {
                    this.UseSystemFont = false;
                }
            }
        }

        /// <summary>
        /// Returns false and keeps the current helper only when all four hold: a helper exists, the
        /// image size for the old and new state is the same, both or neither state is Thumbnails,
        /// and no thumbnail size change is pending. In every other case it disposes the old helper
        /// and builds a new one, then returns true.
        /// </summary>
        private bool UpdateImageListForViewState(ViewState previousState)
        {
            SystemImageListSize previousSize = cSizeForViewState[previousState];
            SystemImageListSize newSize = cSizeForViewState[this.m_ViewState];
            bool thumbnailSizeChanged = false;
            if ((previousState == ViewState.Thumbnails) && (this.m_ViewState == ViewState.Thumbnails))
            {
                // Staying in Thumbnails still counts as a change when the requested size differs
                // from the live list. For example, a live list of 96 by 96 with ThumbnailSize set
                // to 128 by 128 forces a rebuild.
                thumbnailSizeChanged = (this.GetThumbnailHelper() == null) || (this.GetThumbnailHelper().GetOrCreateImageList().ImageSize != this.ThumbnailSize);
            }
            // The XOR is true when exactly one of the two states is Thumbnails. Moving in or out
            // of thumbnails therefore always rebuilds, even when both states map to the same
            // system size.
            if ((this.GetThumbnailHelper() != null) && (previousSize == newSize) && !((previousState == ViewState.Thumbnails) ^ (this.m_ViewState == ViewState.Thumbnails)) && !thumbnailSizeChanged)
            {
                return false;
            }
            if (this.GetThumbnailHelper() != null)
            {
                this.GetThumbnailHelper().Dispose();
            }
            if (this.ViewState == ViewState.Thumbnails)
            {
                // Thumbnails are scaled to ThumbnailSize at the handle's current DPI, use the
                // large custom images, and have their background set from ThumbnailBorderColor.
                this.SetThumbnailHelper(ShellImageListHelper.CreateScaled(newSize, this.ThumbnailSize, DPIHelper.GetCurrentDPI(base.Handle), this.LargeCustomImages));
                this.GetThumbnailHelper().SetThumbnailsEnabled(true);
                this.GetThumbnailHelper().SetBackColor(this.ThumbnailBorderColor);
            }
            else
            {
                // Other states pick the custom images by view: the large set for Tile and
                // LargeIcon, the small set for Details, List and SmallIcon.
                ImageList list = ((this.View == System.Windows.Forms.View.Tile) || (this.View == System.Windows.Forms.View.LargeIcon)) ? this.LargeCustomImages : this.SmallCustomImages;
                this.SetThumbnailHelper(ShellImageListHelper.CreateForDpi(newSize, DPIHelper.GetCurrentDPI(base.Handle), list));
            }
            // The new list goes to whichever base image list the current view draws from. The
            // other base list keeps its previous value.
            if ((this.View == System.Windows.Forms.View.LargeIcon) || (this.View == System.Windows.Forms.View.Tile))
            {
                this.LargeImageList = this.GetThumbnailHelper().GetOrCreateImageList();
            }
            else
            {
                this.SmallImageList = this.GetThumbnailHelper().GetOrCreateImageList();
            }
            return true;
        }

        [Browsable(false)]
        protected internal virtual ViewState ViewState
        {
            get
            {
                return this.m_ViewState;
            }
            set
            {
                // An assignment of the current state is skipped once initialised, except
                // Thumbnails whose image size no longer matches ThumbnailSize. Assigning
                // Thumbnails again after changing ThumbnailSize is therefore how a new thumbnail
                // size takes effect.
                if (this.IsInitialized && (value == this.m_ViewState) && ((value != ViewState.Thumbnails) || (this.GetThumbnailHelper().GetOrCreateImageList().ImageSize == this.ThumbnailSize)))
                {
                    return;
                }
                ViewState state2 = this.m_ViewState;
                System.Windows.Forms.View view = this.View;
                this.m_ViewState = value;
                System.Windows.Forms.View view2 = cViewForViewState[value];
                // State is saved and the items are cleared before the base view changes, so no
                // items from the old mode stay in the list.
                this.SaveState();
                this.Items.Clear();
                // Base check boxes are turned off before the view switch, because Mono refuses
                // them in Tile view. ShowMonoCheckBoxes then turns them back on when the new view
                // allows it.
                base.CheckBoxes = false;
                base.View = cViewForViewState[value];
                this.ShowMonoCheckBoxes();
                // Before initialisation only the stored state and base view change; image lists,
                // tile size, refresh and the ShowOptionChanged event are all left for later.
                if (!this.IsInitialized)
                {
                    return;
                }
                if (value == ViewState.Tile)
                {
                    // Tile width keeps an existing positive value or defaults to 400 pixels scaled
                    // for the handle's DPI. Tile height is five lines of the current font, so a
                    // 15-pixel font height gives 75.
                    this.TileSize = new Size((this.TileSize.Width <= 0) ? DPIHelper.ScaledPixels(400, base.Handle) : this.TileSize.Width, 5 * this.Font.Height);
                }
                this.UpdateImageListForViewState(state2);
                if (this.IsInitialized)
                {
                    // When the view moves between the large-image views (Tile and LargeIcon) and
                    // the small-image ones, the handle is recreated. Moves within one group only
                    // need FullRefresh.
                    if (((view == System.Windows.Forms.View.Tile) || (view == System.Windows.Forms.View.LargeIcon)) ^ ((view2 == System.Windows.Forms.View.Tile) || (view2 == System.Windows.Forms.View.LargeIcon)))
                    {
                        this.RecreateHandle();
                    }
                    else
                    {
                        this.FullRefresh();
                    }
                    this.UpdateColumnBitmaps();
                }
                this.OnShowOptionChanged();
            }
        }

        [DefaultValue((string)null), Category("ShellBrowser")]
        public ImageList SmallCustomImages
        {
            get
            {
                return this.m_SmallCustomImages;
            }
            set
            {
                this.m_SmallCustomImages = value;
            }
        }

        [Browsable(false)]
        public ImageList SmallImageList
        {
            get
            {
                return base.SmallImageList;
            }
            set
            {
                base.SmallImageList = value;
            }
        }

        [DefaultValue((string)null), Category("ShellBrowser")]
        public ImageList LargeCustomImages
        {
            get
            {
                return this.m_LargeCustomImages;
            }
            set
            {
                this.m_LargeCustomImages = value;
            }
        }

        [Browsable(false)]
        public ImageList LargeImageList
        {
            get
            {
                return base.LargeImageList;
            }
            set
            {
                base.LargeImageList = value;
            }
        }

        [Browsable(false)]
        public ImageList ActiveImageList
        {
            get
            {
                ImageList list;
                // Returns the helper's current list, which GetOrCreateImageList may create on
                // demand, or null before UpdateImageListForViewState has made any helper.
                ShellImageListHelper helper = this.GetThumbnailHelper();
                if (helper != null)
                {
                    list = helper.GetOrCreateImageList();
                }
                else
                {
                    list = null;
                }
                return list;
            }
        }

        internal string GetEmptyText()
        {
            return this.m_EmptyText;
        }

        internal void SetEmptyText(string text)
        {
            this.m_EmptyText = text;
            // Invalidates so the list repaints with the new text.
            base.Invalidate();
        }

        [EditorBrowsable(EditorBrowsableState.Never), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Bindable(false), Browsable(false)]
        public new System.Windows.Forms.View View
        {
            get
            {
                return base.View;
            }
            set
            {
                // Each base View value maps to its matching ViewState, and any other value falls
                // back to Details. Thumbnails and ExtraLargeIcons can only be reached through
                // ViewState itself or the obsolete properties.
                switch (value)
                {
                    case System.Windows.Forms.View.Details:
                        this.ViewState = ViewState.Details;
                        return;

                    case System.Windows.Forms.View.LargeIcon:
                        this.ViewState = ViewState.LargeIcons;
                        return;

                    case System.Windows.Forms.View.List:
                        this.ViewState = ViewState.List;
                        return;

                    case System.Windows.Forms.View.SmallIcon:
                        this.ViewState = ViewState.SmallIcons;
                        return;

                    case System.Windows.Forms.View.Tile:
                        this.ViewState = ViewState.Tile;
                        return;
                }
                this.ViewState = ViewState.Details;
            }
        }

        [Category("ShellBrowser"), Description("If true, the slow tooltip that contains additional information like the folder size is used. Setting this value to false increases the performance."), DefaultValue(false)]
        public virtual bool UseSlowInfoTip
        {
            get
            {
                return this.m_SlowInfoTip;
            }
            set
            {
                this.m_SlowInfoTip = value;
            }
        }

        [DefaultValue(true), Description("Whether to show the informational shell tooltips, the default is true"), Category("Appearance")]
        public virtual bool ShowInfoToolTips
        {
            get
            {
                return this.m_ShowInfoToolTips;
            }
            set
            {
                // Turning the option on also forces base.ShowItemToolTips on; turning it off
                // leaves the base tooltips as they were. The event fires only when the stored
                // value actually changes.
                if (value)
                {
                    base.ShowItemToolTips = true;
                }
                if (this.m_ShowInfoToolTips == value)
                {
                    return;
                }
                this.m_ShowInfoToolTips = value;
                this.OnShowOptionChanged();
            }
        }

        [Browsable(false)]
        public IRenneBexColumnCollection Columns
        {
            get
            {
                return (base.Columns as IRenneBexColumnCollection);
            }
        }

        protected internal RenneBexColumnCollection InternalColumns
        {
            get
            {
                return (base.Columns as RenneBexColumnCollection);
            }
        }

        [Category("ShellBrowser"), Description("Use this property to turn on or off the checkboxes for file and folder selection. The checkboxes will only work, if a ShellControlConnector has been assigned to the ShellControlConnector property of this component. It will automatically synchronize the selection state of the items in multiple shell controls linked together with this ShellControlConnector.")]
        public virtual bool CheckBoxes
        {
            // True for both Simple and Synchronized modes. The setter can only choose Synchronized
            // or Off, so Simple has to be set through CheckBoxMode.
            get
            {
                return (this.m_CheckBoxMode != CheckBoxMode.Off);
            }
            set
            {
                this.CheckBoxMode = value ? CheckBoxMode.Synchronized : CheckBoxMode.Off;
            }
        }

        [Category("ShellBrowser"), Description("Use this property to display checkboxes for the control. Default is CheckBoxMode.Off. CheckBoxMode.Synchronized can only be used if a ShellControlConnector is attached. In this case checkstates will be shared among connected components using the ShellControlConnector's SelectionList. CheckBoxMode.Simple will also display checkboxes, but checkstates are handled locally."), DefaultValue(CheckBoxMode.Off)]
        public CheckBoxMode CheckBoxMode
        {
            get
            {
                return this.m_CheckBoxMode;
            }
            set
            {
                if (value == this.m_CheckBoxMode)
                {
                    return;
                }
                this.m_CheckBoxMode = value;
                // Off removes the state image list; the other modes install the system check box
                // images.
                if (this.m_CheckBoxMode == CheckBoxMode.Off)
                {
                    this.StateImageList = null;
                }
                else
                {
                    // In the designer, outside initialisation, Synchronized without a connector is
                    // undone to Off and a warning names this control's type. That return also
                    // skips the refresh below.
                    if ((this.m_CheckBoxMode == CheckBoxMode.Synchronized) && (this.ShellControlConnector == null) && this.DesignMode && !this.IsInitializing)
                    {
                        this.m_CheckBoxMode = CheckBoxMode.Off;
                        MessageBox.Show(Resources.GetCysarenComponentCheckboxWarning() + base.GetType().ToString());
                        return;
                    }
                    this.StateImageList = SystemImageListHelper.GetCheckboxImageList();
                }
                // Every accepted change updates Mono's base check boxes and then fully refreshes
                // the list, so items pick up the new state images.
                this.ShowMonoCheckBoxes();
                this.FullRefresh();
            }
        }

        internal bool ShouldIgnoreChanges()
        {
            // Changes are ignored while the flag is set or while an item label is being edited,
            // whichever comes first.
            return (this.m_IgnoreChanges || this.IsEditing);
        }

        internal void SetIgnoreChanges(bool ignore)
        {
            this.m_IgnoreChanges = ignore;
        }

        internal bool GetSuppressCheckChanges()
        {
            return this.suppressCheckChanges;
        }

        internal void SetSuppressCheckChanges(bool e)
        {
            this.suppressCheckChanges = e;
        }

        /// <summary>
        /// Columns beyond the shell columns count as custom; for example, 8 columns with 6 shell
        /// columns gives 2. When Columns is null the result is 0.
        /// </summary>
        internal int GetCustomColumnCount()
        {
            if (this.Columns != null)
            {
                return (this.Columns.Count - this.NumShellColumns);
            }
            return 0;
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false)]
        public new CheckedListViewItemCollection CheckedItems
        {
            get
            {
                return base.CheckedItems;
            }
        }

        [Category("Appearance"), Description("Get or set the color of the frame that is drawn around the thumbnails. If this value is set to null, no frame will be shown.")]
        public Color ThumbnailBorderColor
        {
            get
            {
                return this.m_ThumbnailBorderColor;
            }
            set
            {
                this.m_ThumbnailBorderColor = value;
            }
        }

        [DefaultValue(false), Browsable(false), Description("Obsolete: Use ViewState.Thumbnails instead.")]
        public bool Thumbnails
        {
            get
            {
                return (this.ViewState == ViewState.Thumbnails);
            }
            // False switches to Details even when the current state is not Thumbnails.
            set
            {
                if (value)
                {
                    this.ViewState = ViewState.Thumbnails;
                }
                else
                {
                    this.ViewState = ViewState.Details;
                }
            }
        }

        [Description("Indicates the size (in pixels) of the thumbnail images in viewstate Thumbnails."), Category("ShellBrowser")]
        public Size ThumbnailSize
        {
            get
            {
                return this.m_ThumbnailSize;
            }
            set
            {
                // Only stores the size; the image list is rebuilt when ViewState is next assigned,
                // as the ViewState setter compares this value with the live thumbnail list.
                if (value != this.m_ThumbnailSize)
                {
                    this.m_ThumbnailSize = value;
                }
            }
        }

        [Description("Obsolete: Use ViewState.ExtraLargeIcons instead."), EditorBrowsable(EditorBrowsableState.Never), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false), Bindable(false)]
        public bool ShowExtraLargeIcons
        {
            get
            {
                return (this.ViewState == ViewState.ExtraLargeIcons);
            }
            set
            {
                // Unlike Thumbnails, false only switches to Details when extra large icons are
                // currently shown; otherwise the view is left as it is.
                if (value)
                {
                    this.ViewState = ViewState.ExtraLargeIcons;
                }
                else if (this.ViewState == ViewState.ExtraLargeIcons)
                {
                    this.ViewState = ViewState.Details;
                }
            }
        }

        [DefaultValue((string)null), Category("ShellBrowser"), Description("Connects this control to a ShellControlConnector component, which allows to synchronize several shell controls.")]
        public ShellControlConnector ShellControlConnector
        {
            get
            {
                this.ShellBrowser.CheckDesignTimeUsage(this.DesignMode);
                return this.m_ShellControlConnector;
            }
            set
            {
                // Assignment is dropped whenever CheckDesignTimeUsage returns true for the current
                // design mode; the getter makes the same check but still returns the field.
                if (this.ShellBrowser.CheckDesignTimeUsage(this.DesignMode))
                {
                    return;
                }
                // The old connector is deregistered before the new one is registered. Assigning
                // the same connector again deregisters it and registers it once more, and null
                // simply detaches the control.
                if (this.m_ShellControlConnector != null)
                {
                    this.m_ShellControlConnector.DeregisterShellControl(this);
                }
                this.m_ShellControlConnector = value;
                if (this.m_ShellControlConnector != null)
                {
                    this.m_ShellControlConnector.RegisterShellControl(this);
                }
            }
        }

        [DefaultValue(true), Category("ShellBrowser"), Browsable(true), Description("Set this property to true if you like the component to be refreshed if the contents of the control change, e.g. if file system elements are added or removed.")]
        public bool AutomaticRefresh
        {
            get
            {
                return this.AutomaticRefresh_Internal;
            }
            set
            {
                // The public setter also switches the change notifier, while
                // AutomaticRefresh_Internal changes only the stored flag and leaves the notifier
                // as it was.
                this.AutomaticRefresh_Internal = value;
                this.m_ShellChangeNotifier.Enabled = value;
            }
        }

        [Description("Returns the reference to the ShellChangeNotifier that is associated with this instance."), Category("ShellBrowser")]
        protected internal ShellChangeNotifier ShellChangeNotifier
        {
            get
            {
                return this.m_ShellChangeNotifier;
            }
        }

        protected bool Initialized_Internal
        {
            get
            {
                return this.m_Initialized;
            }
            set
            {
                this.m_Initialized = value;
            }
        }

        protected bool CollectSelectedPaths
        {
            get
            {
                return this.m_CollectSelectedPaths;
            }
            set
            {
                this.m_CollectSelectedPaths = value;
            }
        }

        protected PathCollection SelectedFiles_Internal
        {
            get
            {
                return this.m_SelectedFiles;
            }
        }

        internal IDragDropHelper GetDropTargetHelper()
        {
            return this.m_DropTargetHelper;
        }

        protected System.Runtime.InteropServices.ComTypes.IDataObject DraggedDataObject
        {
            get
            {
                return this.m_DraggedDataObject;
            }
            set
            {
                this.m_DraggedDataObject = value;
            }
        }

        protected System.Runtime.InteropServices.ComTypes.IDataObject DroppedDataObject
        {
            get
            {
                return this.m_DroppedDataObject;
            }
            set
            {
                this.m_DroppedDataObject = value;
            }
        }

        protected bool AutomaticRefresh_Internal
        {
            get
            {
                return this.m_AutomaticRefresh;
            }
            set
            {
                this.m_AutomaticRefresh = value;
            }
        }

        /// <summary>
        /// Null until UpdateImageListForViewState first builds a helper; callers such as
        /// ActiveImageList check for that.
        /// </summary>
        internal ShellImageListHelper GetThumbnailHelper()
        {
            return this.thumbnailHelper;
        }
        
        internal void SetThumbnailHelper(ShellImageListHelper e)
        {
            this.thumbnailHelper = e;
        }

        protected bool DetectRightClick
        {
            get
            {
                return this.m_DetectRightClick;
            }
            set
            {
                this.m_DetectRightClick = value;
            }
        }

        protected bool DetectLeftClick
        {
            get
            {
                return this.m_DetectLeftClick;
            }
            set
            {
                this.m_DetectLeftClick = value;
            }
        }

        internal ColumnPropertiesCache GetColumnPropertiesCache()
        {
            return this.m_ColumnPropertiesCache;
        }

        /// <summary>
        /// Read-only here; this part of the class never assigns m_PastedFiles, so it keeps its
        /// default of null unless other code sets it.
        /// </summary>
        protected PathCollection PastedFiles
        {
            get
            {
                return this.m_PastedFiles;
            }
        }
    }
}
