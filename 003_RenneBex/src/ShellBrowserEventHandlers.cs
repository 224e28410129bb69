using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace RenneBex
{
    /// <summary>
    /// Raised before a shell column's visibility changes; handlers set Cancel to keep the column as
    /// it is. Cancel starts out false.
    /// </summary>
    public class BeforeShellColumnChangedCancelArgs : CancelEventArgs
    {
        private bool _checked;
        private SHCOLUMNID _shellColumnId;

        /// <summary>
        /// The state of the 'Checked' property BEFORE the change.
        /// </summary>
        public bool Checked => _checked;

        public SHCOLUMNID ShellColumnId => _shellColumnId;

        /// <summary>
        /// Initializes a new instance of BeforeShellColumnChangedCancelArgs
        /// </summary>
        /// <param name="shellColumnId"></param>
        /// <param name="colWasChecked"></param>
        public BeforeShellColumnChangedCancelArgs(SHCOLUMNID shellColumnId, bool colWasChecked)
            : base(false)
        {
            _checked = colWasChecked;
            _shellColumnId = shellColumnId;
        }
    }
    /// <summary>
	/// ThumbnailUpdatedEventArgs - Event arguments for when a new thumbnail is availabled for an item in the list.
	/// </summary>
	public class ThumbnailUpdatedEventArgs : ItemEventArgs<ShellListBaseItem>
    {
        private System.Drawing.Image _thumbnail;

        /// <summary>
		/// The new thumbnail.
		/// </summary>
		public System.Drawing.Image Thumbnail
        {
            get { return _thumbnail; }
            // Assigning disposes the image held before, so the args own their thumbnail and a
            // replaced image must not be used afterwards. Assigning the same instance again
            // disposes it.
            set
            {
                if (_thumbnail != null)
                    _thumbnail.Dispose();

                _thumbnail = value;
            }
        }

        public ThumbnailUpdatedEventArgs(ShellListBaseItem pItem, System.Drawing.Image pThumbnail) : base(pItem)
        {
            // Goes through the setter; the field is still null here, so nothing is disposed.
            Thumbnail = pThumbnail;
        }

    }

    public class CheckStateChangedEventArgs : ItemCheckStateChangedEventArgs<ShellListBaseItem>
    {
        public CheckStateChangedEventArgs(ShellListBaseItem item, CheckState oldCheckState)
            : base(item, oldCheckState)
        {
        }
    }

    /// <summary>
    /// Carries the item and its check state from before the change; the new state is read from the
    /// item itself.
    /// </summary>
    public class ItemCheckStateChangedEventArgs<T> : EventArgs
        where T : class
    {
        private readonly T _item;
        private CheckState _oldCheckState;

        public ItemCheckStateChangedEventArgs(T item, CheckState oldCheckState)
        {
            _oldCheckState = oldCheckState;
            _item = item;
        }

        public T Item => _item;

        public CheckState OldCheckState => _oldCheckState;
    }
}
