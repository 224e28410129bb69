/*
 * Represents one shell item in a shell list view, identified by a relative item id list and an
 * optional absolute one that is derived later from the owning view's folder id list. SetFileInfo
 * fills the Details or Tile column texts and the per-column variant values through a ShellBrowser,
 * and records that it has run so later calls skip the work. CompleteDetails works out the icon or
 * thumbnail, colours, ghosting and tooltip. It first re-enters itself on the list view's UI thread
 * through InvokeCompleteDetails. GetVariantValue reads the cached variant values and triggers
 * SetFileInfo if they are not loaded yet.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

using RenneBex.IO;

namespace RenneBex {
  [DebuggerDisplay("FullPath={FullPath} IsFolder={IsFolder} Checked={CheckState}")]
  public class ShellListItem : ShellListBaseItem, IShellItem {

    #region constructor

    /// <summary>
    /// Passes a null absolute id list; EnsureAbsoluteIdlIsSet can later build it from the view's
    /// FolderIdList plus this relative list.
    /// </summary>
    public ShellListItem( ItemIdList p_ItemIdList, string p_Text, bool p_IsFolder )
      : this( null, p_ItemIdList, p_Text, p_IsFolder ) {
    }

    public ShellListItem( ItemIdList p_AbsoluteItemIdList, ItemIdList p_ItemIdList, string p_Text, bool p_IsFolder )
      : base( p_Text ) {
      
      // Check-state updates start enabled; the property is virtual, so derived items can change
      // its behaviour.
      m_PerformUpdateCheckState = true;

      m_AbsoluteItemIdList = p_AbsoluteItemIdList;
      m_RelativeItemIdList = p_ItemIdList;
      
      IsFolder = p_IsFolder;
      }

    #endregion

    #region public Properties

    /// <summary>
    /// The ListView control that contains this item.
    /// </summary>
    public ShellListView ListView {
      // A null base ListView passes through the cast as null, which the callers below test for.
      get { return (ShellListView)base.ListView; }
      }

    #endregion

    #region public Methods

    /// <summary>
    /// Create a new folder in given folder. Return value indicates success.
    /// </summary>
    /// <param name="p_FolderName">Name of folder to create.</param>
    /// <returns>True if operation is successful.</returns>
    public bool CreateFolder( string p_FolderName ) {

      // Folder creation is only attempted for folder items that are attached to a view, because
      // the view supplies the ShowErrorMessages setting.
      if( !IsFolder )
        return false;
      if( ListView == null )
        return false;

      string FolderPath = Path.Combine( FullPath, p_FolderName );
      ShellApi.NativeMethods.CreateDirectory( FolderPath, ListView.ShowErrorMessages );

      return true;
      }

    /// <summary>
    /// Returns the DataObject to initiate a Drag and Drop operation
    /// for the shell item of this list item.
    /// </summary>
    /// <returns></returns>
    public DataObject GetDataObject() {

      // The ShellBrowser is disposed when the using block ends, after the data object has been
      // fetched.
      using( ShellBrowser Folder = new ShellBrowser( AbsoluteItemIdList ) ) {
        return (DataObject)Folder.GetDataObject();
				}
      }

    /// <summary>
    /// Passing true sets the flag, but passing false does not clear it; the parameterless overload
    /// then applies the current state.
    /// </summary>
    internal void SetDrawDropHilited( bool pValue ) {
      if( pValue == true )
        DrawDropHilited = true;
      SetDrawDropHilited();
      }

    /// <summary>
    /// Sets the FileInfo property.
    /// </summary>
    internal override void SetFileInfo() {
      // A column number of -1 selects every column.
      SetFileInfo( -1 );
      }

    /// <summary>
    /// Set the FileInfo property.
    /// </summary>
    /// <param name="pColNumber">Column number of columns to set. &lt; 0 indicates all columns.</param>
    internal override void SetFileInfo( int pColNumber ) {
      // Once the flag is set, every later call returns at once, even one for a different column,
      // until something clears ColumnInfoAvailable.
      if( ColumnInfoAvailable )
        return;

      if( this.ShellListView == null )
        return;

      if( this.ShellListView.FolderIdList == null )
        return;

      // The item's absolute id list is built here as the view's folder id list followed by the
      // item's relative list.
      using( ShellBrowser Folder = new ShellBrowser( this.ShellListView.FolderIdList.Concat( RelativeItemIdList ) ) ) {
        if( this.ShellListView.ViewState == ViewState.Details || this.ShellListView.ViewState == ViewState.Tile ) {
          if( this.ShellListView.ViewState == ViewState.Tile )
            SetTILEFileInfo( this.ShellListView );

          // The loop starts at 1 because sub-item 0 is the item's own text. For example,
          // pColNumber 3 updates only column 3.
          for( int i = 1; i < this.ShellListView.Columns.Count; i++ ) {
            if( pColNumber >= 0 && pColNumber != i )
              continue;

            if( this.ShellListView.IsCustomColumn( i ) )
              continue;

            // The column's Tag holds the shell's internal column number, which can differ from the
            // display index i.
            int internalColumnNumber = (int)this.ShellListView.Columns[i].Tag;

            // Windows XP does not support the IShellFolder2 column ids.
            if( ShellBrowser.IsVistaOrLater ) {
              // The variant value is stored at display index i, and GetVariantValue later looks it
              // up by that same index.
              SHCOLUMNID ColumnId = Folder.GetShColumnIdFromColumnNumber( internalColumnNumber );
              SubItems[i].Text = Folder.GetColumnText( ColumnId, false, out VariantColumnTexts[i] );
              }
            else
              SubItems[i].Text = Folder.GetColumnText( internalColumnNumber, false );
            }
          }

        // Inside this branch the view is in Thumbnails mode, so the size test in the folder-icon
        // call always picks LargeIcons.
        if( this.ShellListView.ViewState == ViewState.Thumbnails ) {

          // Set icon
          this.SetImageIndex( Folder.IsFolder
            ? SystemImageListHelper.GetFolderIconNumber( false, ( this.ShellListView.ViewState == ViewState.Details || this.ShellListView.ViewState == ViewState.List ) ? SystemImageListSize.SmallIcons : SystemImageListSize.LargeIcons )
            : SystemImageListHelper.GetFileDefaultIconNumber() );

          if( this.ShellListView.ShowOverlayIcons ) {
            int xOverlayImage = Folder.GetOverlayIndex();
            // Any negative overlay index is normalised to -1, which means no overlay.
            if( xOverlayImage > -1 )
              this.OverlayImage = xOverlayImage;
            else
              this.OverlayImage = -1;
            }
          }
        }
      // This is set even when neither branch above ran, for example in List view, so the column
      // texts are not retried on later calls.
      this.ColumnInfoAvailable = true;
      }

    protected internal override void RemoveSubItem( int pPosition ) {
      // An out-of-range position is ignored silently.
      if( ( pPosition < 0 ) || pPosition > SubItems.Count - 1 )
        return;

      SubItems.RemoveAt( pPosition );

      // The variant values are shifted left to stay aligned with SubItems. For example, with
      // length 5 and position 2, entries 3 and 4 move to 2 and 3, and the array shrinks to 4.
      object[] TexteList = VariantColumnTexts;
      for( int i = pPosition + 1; i < TexteList.Length; i++ ) {
        TexteList[i - 1] = TexteList[i];
        }
      Array.Resize<object>( ref TexteList, TexteList.Length - 1 );
      VariantColumnTexts = TexteList;
      }

    /// <summary>
    /// Completes loading of the item details.
    /// </summary>
    public override void CompleteDetails( CysarenBaseShellListView listView ) {
      // Passes checkInvoke false, so the call returns early after dispatching a second pass with
      // checkInvoke true.
      CompleteDetails( listView, AbsoluteItemIdList, false );
      }

    /// <summary>
    /// Returns quietly when the view has no handle or is being disposed. Otherwise it runs the
    /// second pass on the UI thread: asynchronously through BeginInvoke when called from another
    /// thread, or directly when already on it.
    /// </summary>
    private void InvokeCompleteDetails( CysarenBaseShellListView listView, ItemIdList itemIdList ) {
      if( listView == null )
        return;

      if( listView.IsHandleCreated == false )
        return;

      if( listView.Disposing == true )
        return;

      if( listView.InvokeRequired ) {
        listView.BeginInvoke( new InvokeCompleteDetailsDelegate( CompleteDetails ), listView, itemIdList, true );
        }
      else {
        CompleteDetails( listView, itemIdList, true );
        }
      }


    private delegate void InvokeCompleteDetailsDelegate( CysarenBaseShellListView listView, ItemIdList itemIdList, bool checkInvoke );

    internal void CompleteDetails( CysarenBaseShellListView listView, ItemIdList itemIdList, bool checkInvoke ) {
      if( listView == null )
        throw new ArgumentNullException( "listView" );

      // An invalid id list aborts the call without marking the details as completed.
      if( itemIdList != null && itemIdList.IsInvalid )
        return;

      // The lock serialises concurrent completions of the same item. Because Monitor locks are
      // reentrant, the direct call made from InvokeCompleteDetails on the same thread does not
      // deadlock.
      lock( this ) {
        if( this.DetailsCompleted )
          return;

        // Only ShellListView owners are handled; any other view leaves the item incomplete.
        if( ( listView as ShellListView ) is ShellListView == false )
          return;

        ShellListBaseItem.Details details = new Details();

        bool isParentFolderItem = ( this is ShellListParentFolderItem );

        using( ShellBrowser Folder = new ShellBrowser() ) {
          // With no explicit id list, the item is located from the view's folder plus the relative
          // list; otherwise the given absolute list is used.
          if( itemIdList == null ) {
            Folder.FolderIdList = ( (ShellListView)listView ).FolderIdList;
            Folder.ItemIdList = m_RelativeItemIdList;
            }
          else
            Folder.AbsoluteItemIdList = itemIdList;

          details.ToolTipText = string.Empty;

          int iconNumber = Folder.IconNumber;
          // An icon number of 0 is treated as no icon, and the default file icon is used instead.
          if( iconNumber == 0 )
            iconNumber = SystemImageListHelper.GetFileDefaultIconNumber();

          // The first pass stops here, before DetailsCompleted is set, so the re-entered pass with
          // checkInvoke true does the real work.
          if( checkInvoke == false ) {
            InvokeCompleteDetails( listView, itemIdList );
            return;
            }

          SystemImageListHelper systemImageListHelper = ( listView as ShellListView ).SystemImageListHelper;
          ImageList imageList = ( listView as ShellListView ).imageList;

          if( isParentFolderItem == false ) {
            if( ( listView as ShellListView ).ViewState == ViewState.Thumbnails ) {

              // In Thumbnails mode the system icon is rendered to a bitmap sized to the image
              // list. ImageIndex stays -1 because the image is applied through
              // InvokeSetThumbnailImage.
              Bitmap Image = systemImageListHelper.GetIconAsBitmap( iconNumber, imageList.ImageSize, ( listView as ShellListView ).ThumbnailBorderColor, ( listView as ShellListView ).ViewState == ViewState.ExtraLargeIcons );

              try {
                details.ImageIndex = -1;
                InvokeSetThumbnailImage( imageList, Image, Folder );
                }
              finally {
                if( Image != null )
                  Image.Dispose();
                }
              }
            else
              details.ImageIndex = iconNumber;

            // The check state is refreshed on the UI thread, through RefreshCheckStateCallback
            // when marshalling is needed.
            if( ( listView as ShellListView ).CheckBoxes ) {
              if( ( listView as ShellListView ).InvokeRequired )
                ( listView as ShellListView ).BeginInvoke( new MethodInvoker( RefreshCheckStateCallback ) );
              else {
                RefreshCheckState();
                }
              }

            // Color.Empty disables the highlight colour.
            if( Folder.IsCompressed() ) {
              if( ( listView as ShellListView ).ShowColorCompressed != Color.Empty )
                this.ForeColor = ( listView as ShellListView ).ShowColorCompressed;
              }

            // This runs after the compressed check, so an item that is both compressed and
            // encrypted gets the encrypted colour.
            if( Folder.IsEncrypted() ) {
              if( ( listView as ShellListView ).ShowColorEncrypted != Color.Empty )
                this.ForeColor = ( listView as ShellListView ).ShowColorEncrypted;
              }

            if( Folder.HasAttributes( SFGAOF.SFGAO_GHOSTED | SFGAOF.SFGAO_HIDDEN ) ) {
              details.Ghosted = true;
              }
            }
          else {
            // For the parent-folder entry, the tooltip shows the folder path, or the
            // special-folder name when the path is empty.
            int imageIndex = -1;
            details.ToolTipText = string.IsNullOrEmpty( Folder.Folder ) ? Folder.SpecialFolder.ToString() : Folder.Folder;

            if( ( listView as ShellListView ).ViewState == ViewState.Thumbnails ) {
              using( Bitmap Image = systemImageListHelper.GetIconAsBitmap( SystemImageListHelper.GetFolderIconNumber( false, SystemImageListSize.LargeIcons ), imageList.ImageSize, ( listView as ShellListView ).ThumbnailBorderColor, ( listView as ShellListView ).ViewState == ViewState.ExtraLargeIcons ) ) {
                // If moving to the parent succeeds, a thumbnail is set for the parent; otherwise
                // the rendered folder bitmap is added to the image list and its index is used.
                if( Folder.SelectParent() )
                  InvokeSetThumbnailImage( imageList, Image, Folder );
                else
                  imageIndex = imageList.Images.Add( Image, Color.Transparent );
                }
              }
            else
              imageIndex = SystemImageListHelper.GetFolderIconNumber( false, SystemImageListSize.SmallIcons );

            // Only indexes greater than 0 are applied; otherwise details keeps its default image
            // index.
            if( imageIndex > 0 )
              details.ImageIndex = imageIndex;
            }
          }

        // Completion handlers are signalled before the gathered details are pushed to the view and
        // the item is marked completed.
        InvokeCompletionNeeded();

        this.InvokeSetDetails( (ListView)listView, details );

        DetailsCompleted = true;
        }
      }

    #endregion

    #region internal virtual Methods

    /// <summary>
    /// Builds the absolute list lazily; if the item has no view yet, it stays null.
    /// </summary>
    internal override void EnsureAbsoluteIdlIsSet() {
      if( m_AbsoluteItemIdList == null ) {
        // set absolute idl if not set.
        if( ListView != null )
          m_AbsoluteItemIdList = ListView.FolderIdList.Concat( m_RelativeItemIdList );
        }
      }
    #endregion

    public bool IsParentFolderItem {
      get { return ( ( this is ShellListParentFolderItem ) == true ); }
      }

    /// <summary>
    /// Lookup order: the Name column returns Text without loading anything; then the cached
    /// variants are loaded if needed; then the column header's Index is used. For example, a header
    /// with Index 2 and an array of length 5 returns entry 2. Anything unresolved falls back to the
    /// base implementation.
    /// </summary>
    public override object GetVariantValue( SHCOLUMNID pColumnId, bool pForceLoading ) {
      if( ShellBrowser.IsVistaOrLater == false )      // Wndows XP doesn not  contain IShellFolder2 method  GetColumnString
        return null;

      if( pColumnId == SHCOLUMNID.ShellColumnName )
        return this.Text;

      if( this.ShellListView == null )
        return null;

      if( this.ShellListView.InternalColumns == null )
        return null;

      if( this.ColumnInfoAvailable == false )
        SetFileInfo();

      if( m_VariantColumnTexts == null )
        return null;

      int columnNumber = -1;

      object col = this.ShellListView.InternalColumns.GetColumnBySHColumnID( pColumnId );

      if( col is RenneBexColumnHeader ) {
        columnNumber = ( (RenneBexColumnHeader)col ).Index;
        }

      if( columnNumber >= 0 && columnNumber < m_VariantColumnTexts.Length )
        return m_VariantColumnTexts[columnNumber];

      return base.GetVariantValue( pColumnId, pForceLoading );
      }

    /// <summary>
    /// This parameterless wrapper lets RefreshCheckState be passed as a MethodInvoker to
    /// BeginInvoke.
    /// </summary>
    private void RefreshCheckStateCallback() {
      RefreshCheckState();
      }

    public ShellListView ShellListView {
      get { return base.ShellListView as ShellListView; }
      }

    #region internal Properties

    internal virtual bool m_PerformUpdateCheckState { get; set; }

    #endregion

    #region public Properties

    /// <summary>
    /// True, if the item is a folder.
    /// </summary>
    public bool IsFolder { get; private set; }
    #endregion

    /// <summary>
    /// Stored in shellListItemData rather than in a field of this item.
    /// </summary>
    internal WaitCallback m_CompleteDetailsColumnHandler {
      get { return shellListItemData.m_CompleteDetailsColumnHandler; }
      set { shellListItemData.m_CompleteDetailsColumnHandler = value; }
      }

    }
  }
