using System;
using System.Globalization;


namespace RenneBex 
{
  /// <summary>
  /// Represents a item in a <see cref="ShellSystemList"/>.
  /// </summary>
  /// <remarks>
  /// A <c>ShellSystemListItem</c> contains information about the icon that is to be displayed 
  /// and also information like the <see cref="ItemIdList"/> witch points to an item in the 
  /// Namespace, combined with the ItemIdList of the folder shown by its <see cref="ShellSystemList"/>.
  /// </remarks>
  /// <example>
  /// <code language="cs">
  /// 	ShellSystemListItem item = new ShellSystemListItem(m_ShellSystemList, myItemIdList, 0);
  /// 
  /// 	Console.WriteLine("Caption [" + item.Caption + "]");
  /// </code>
  /// </example>
  public class ShellSystemListItem : BaseShellItem
  {
    private readonly ShellSystemList m_ShellSystemList;

    // position of this item in the list
    private readonly int m_Index;

    // cut state of the item
    private bool m_Cut;

    // overlay image
    private int m_OverlayImageindex = -1;

    #region constructor

    /// <summary>
    /// Creates a new instance of the <see cref="ShellSystemListItem"/> using the specified 
    /// <see cref="ShellSystemList"/>, index and an <see cref="ItemIdList"/>.
    /// </summary>
    /// <param name="p_ShellSystemList">the list that owns this new item</param>
    /// <param name="p_ItemIdList">the ItemIdList that points to the item</param>
    /// <param name="p_Index">the index of this new item in the list</param>
    /// <exception cref="ArgumentNullException">ShellSystemList is null</exception>
    /// <exception cref="ArgumentNullException">ItemIdList is null</exception>        
    public ShellSystemListItem(ShellSystemList p_ShellSystemList, ItemIdList p_ItemIdList, int p_Index)
    {
      // Both arguments are checked before any field is assigned, so a failed call leaves no partly
      // built item.
      if (p_ShellSystemList == null)
        throw new ArgumentNullException("p_ShellSystemList");
      if (p_ItemIdList == null)
        throw new ArgumentNullException("p_ItemIdList");

      // Index is taken as given and never checked against the list's item count; Cut and
      // OverlayImage use it to address the native row.
      m_ShellSystemList = p_ShellSystemList;

      m_Index = p_Index;

      // The item id list passed in is relative to the folder shown by the list; joining it to the
      // folder's id list yields the full namespace path, so Caption and AbsoluteItemIdList refer
      // to the absolute item.
      AbsoluteItemIdList = p_ShellSystemList.FolderIdList.Concat(p_ItemIdList);
    }

    /// <summary>
    /// Creates a new instance of the <see cref="ShellSystemListItem"/> using the specified
    /// <see cref="ItemIdList"/>.
    /// </summary>
    /// <param name="p_ItemIdList">the ItemIdList that points to the item</param>
    /// <exception cref="ArgumentNullException">ItemIdList is null</exception>
    public ShellSystemListItem(ItemIdList p_ItemIdList)
    {
      if (p_ItemIdList == null)
        throw new ArgumentNullException("p_ItemIdList");

      // This constructor leaves the owning list null, so setting Cut or OverlayImage on such an
      // item dereferences a null ShellSystemList.
      AbsoluteItemIdList = p_ItemIdList;
    }

    #endregion

    #region properties

    /// <summary>
    /// Gets the <see cref="ShellSystemList"/> that contains this item.
    /// </summary>
    public ShellSystemList ShellSystemList
    {
      get { return m_ShellSystemList; }
    }

    /// <see cref="BaseShellItem.Rename"/>
    /// <exception cref="InvalidOperationException">a ShellSystemListItem cannot be renamed</exception>
    public override bool Rename(string p_NewName)
    {
      // Renaming is always refused here, so callers of the base Rename must expect an exception
      // instead of a false result.
      throw new InvalidOperationException(
              string.Format(CultureInfo.InvariantCulture, "A {0} cannot be renamed", "ShellSystemListItem"));
    }

    /// <summary>
    /// Gets the index in the list.
    /// </summary>
    public int Index
    {
      get { return m_Index; }
    }

    /// <summary>
    /// Gets or sets a value indicating whether the item is cutted or not.
    /// </summary>
    public override bool Cut
    {
      get { return m_Cut; }
      set
      {
        // Returning early on an unchanged value skips a redundant native state update.
        if (m_Cut == value) return;

        m_Cut = value;

        // The native list view may not exist yet; the cut flag is still kept in the field, but no
        // native state is pushed until a handle is present.
        if (ShellSystemList.GetListViewHandle() != IntPtr.Zero)
          ListViewHelpers.SetItemState(ShellSystemList.GetListViewHandle(), Index, LVIS.CUT, (m_Cut ? LVIS.CUT : 0));
      }
    }

    /// <summary>
    /// Gets or sets the index of the overlay-image
    /// </summary>
    /// <remarks>
    /// adds the specified index to the <see cref="ShellSystemListItem"/>. To create an overlay image index
    /// you have to add the <see cref="ShellIcon"/>s to the <see cref="NativeImageList"/>. 
    /// </remarks>
    /// <example>
    /// <code language="cs">
    ///     IconSize iconSize = IconSize.Small;
    ///     
    ///     using (ShellIcon shellOverlayIcon1 = new ShellIcon(@"path to overlay icon", iconSize))
    ///     using (ShellIcon shellOverlayIcon2 = new ShellIcon(@"path to second overlay", iconSize))    
    ///     {
    ///       myNativeImageList.Add(shellOverlayIcon1);
    ///       myNativeImageList.Add(shellOverlayIcon2);
    ///       
    ///       // ... more add calls
    /// 
    ///       NativeImageList.EnumerateOverlayIndex(delegate(int p_OverlayImageIndex, int p_ImageListIndex)
    ///       {
    ///          // now nativeImageList has all OverlayIcon`s
    ///          // p_ImageListIndex is the index of the image
    ///          // p_OverlayIndex is the index of the overlay
    ///       });
    ///     }
    /// </code>
    /// <value>Index of the overlay image in the <see cref="NativeImageList"/></value>
    /// </example>
    public override int OverlayImage
    {
      get { return m_OverlayImageindex; }
      set
      {
        m_OverlayImageindex = value;

        // Unlike Cut, every assignment is pushed to the native view, even when the value is
        // unchanged.
        if (ShellSystemList.GetListViewHandle() != IntPtr.Zero)
          ListViewHelpers.SetItemState(ShellSystemList.GetListViewHandle(), Index,
                                        LVIS.OVERLAYMASK, (LVIS)NativeImageList.INDEXTOOVERLAYMASK(m_OverlayImageindex + 1));
      }
    }

    /// <summary>
    /// Gets the <see cref="ItemIdList"/> of the item.
    /// </summary>
    [Obsolete("use AbsoluteItemIdList")]
    public ItemIdList ItemIdList
    {
      get { return AbsoluteItemIdList; }
    }

    /// <summary>
    /// Gets the caption text to display with the item.
    /// </summary>
    public string Caption
    {
      // Read on every access from the absolute id list, not cached.
      get { return AbsoluteItemIdList.Caption; }
    }
    #endregion
  }
}
