/*
 * Event arguments for adding a shell item. The generic base holds the item and a CanAdd flag. The
 * second class fixes the item type to BaseShellItem.
 */
namespace RenneBex
{
    public class AddItemEventArgsBase<LIST_ITEM>
        : ItemEventArgs<LIST_ITEM>
        where LIST_ITEM : IShellItem
    {
        #region Properties

        /// <summary>
        /// Starts as true. Handlers that receive these arguments can set it to false through
        /// CanAdd.
        /// </summary>
        private bool m_CanAdd = true;
        public bool CanAdd
        {
            get
            {
                return m_CanAdd;
            }
            set
            {
                m_CanAdd = value;
            }
        }

        #endregion

        #region Constructors/Destructors

        public AddItemEventArgsBase(LIST_ITEM aItem)
            : base(aItem)
        {
            // NOOP
        }

        #endregion           
    }

    public class AddBaseItemEventArgs
        : AddItemEventArgsBase<BaseShellItem>
    {
        #region Constructors/Destructors

        public AddBaseItemEventArgs(BaseShellItem aItem)
            : base(aItem)
        {
            // NOOP
        }

        #endregion           
    }
}
