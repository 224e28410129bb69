namespace RenneBex
{
    using System.Collections.Generic;

    /// <summary>
    /// Collection of ShellSystemListItems
    /// </summary>
    public partial class ShellSystemListItemCollection
        : SystemShellListItemCollection<ShellSystemListItem>
    {
        /// <summary>
        /// Passes true to the base constructor; the owning list is kept so callers can reach it
        /// through ShellSystemList.
        /// </summary>
        internal ShellSystemListItemCollection( ShellSystemList aShellSystemList )
            : base( true )
        {
            m_InternalList = new List<ShellSystemListItem>();
            m_ShellSystemList = aShellSystemList;
        }

        /// <summary>
        /// Gets ShellSystemList
        /// </summary>
        public ShellSystemList ShellSystemList
        {
            get
            {
                return m_ShellSystemList;
            }
        }
    }

    internal class DetailsView
        : ShellItemBase< DetailsView >
    {
        public DetailsView()
        {
        }
    }
}
