namespace RenneBex
{
  /// <summary>
  /// Represents the event arguments used when a item was added to a collection.
  /// </summary>
  public class AddSystemListItemEventArgs : AddItemEventArgsBase<ShellSystemListItem>
  {
    /// <summary>
    /// Creates a new instance of the <see cref="AddSystemListItemEventArgs"/> class with the specified
    /// <see cref="ShellSystemListItem"/>.
    /// </summary>
    /// <param name="aItem">The item that was added.</param>
    public AddSystemListItemEventArgs(ShellSystemListItem aItem) : base(aItem) {}
  }

  /// <summary>
  /// Represents a collection of <see cref="ShellSystemListItem"/>s in a 
  /// <see cref="ShellSystemList"/>.
  /// </summary>
  /// <example>
  /// <code language="cs">
  ///   // a simple example how to add two <see cref="ShellSystemListItem"/>s in a <see cref="ShellSystemList"/>
  /// 
  ///   using(ShellSystemList shellSystemList = new ShellSystemList(...))
  ///   {
  ///     ShellSystemListItem item1 = new ShellSystemListItem(shellSystemList, itemIdList1, 0);
  ///     ShellSystemListItem item2 = new ShellSystemListItem(shellSystemList, itemIdList2, 1);
  /// 
  ///     shellSystemList.Items.Add(item1);
  ///     shellSystemList.Items.Add(item2);
  ///   }
  /// </code>
  /// </example>
  public class ShellSystemListItemCollection : SystemShellListItemCollection<ShellSystemListItem>
  {
    /// <summary>
    /// The owning list is fixed once at construction and never replaced.
    /// </summary>
    private readonly ShellSystemList m_ShellSystemList;

    /// <summary>
    /// Only code in this assembly can create a collection, so each one is tied to the list that
    /// creates it; the flag is handed to the generic base unchanged.
    /// </summary>
    internal ShellSystemListItemCollection(ShellSystemList p_ShellSystemList) : base(true)
    {
      // A null list is not rejected here, unlike in the item constructor, so ShellSystemList may
      // return null if the creating code passes none.
      m_ShellSystemList = p_ShellSystemList;
    }

    #region properties

    /// <summary>
    /// Gets the <see cref="ShellSystemList"/> that contains this collection.
    /// </summary>
    public ShellSystemList ShellSystemList
    {
      get { return m_ShellSystemList; }
    }
    #endregion
  }
}
