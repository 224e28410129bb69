/*
 * Wrappers that drive a native list view and its header through window messages. SetColumnBitmap
 * reads a header item's format flags, sets the sort arrow for the given order and writes the flags
 * back. The other helpers set, read and count item states by window handle.
 */
using System;
using System.Windows.Forms;


namespace RenneBex
{
    internal static class ListViewEx
    {
        public static void SetColumnBitmap(ListView listView, int colIndex, SortOrder sortOrder)
        {
            if (listView == null) throw new ArgumentNullException("listView");

            // The header is a separate native control, and the HDM_ messages below need its
            // handle. Reading listView.Handle creates the list view's window if it does not exist
            // yet.
            IntPtr headerControlHandle = ShellApi.NativeMethods.SendMessage(listView.Handle, LVM.LVM_GETHEADER, IntPtr.Zero, IntPtr.Zero);

            // Retrieve the current set of attributes for this header item
            HDITEM hdItem = new HDITEM();
            // Only the format field is requested and later written back, so the item's other
            // attributes stay as they were.
            hdItem.mask = HDIFLAGS.HDI_FORMAT;
            ShellApi.NativeMethods.SendMessage(headerControlHandle, HDM.HDM_GETITEM, new IntPtr(colIndex), ref hdItem);            

            // Indicate that we want a bitmap on the right side of the header item
            hdItem.fmt |= HDIFLAGS.HDF_BITMAP_ON_RIGHT;

            // Each order sets one arrow flag and clears the other, so both are never set together.
            // Any other value, such as None, clears both.
            switch (sortOrder)
            {
                case SortOrder.Ascending:
                    hdItem.fmt |= HDIFLAGS.HDF_SORTUP;
                    hdItem.fmt &= ~HDIFLAGS.HDF_SORTDOWN;
                    break;
                case SortOrder.Descending:
                    hdItem.fmt |= HDIFLAGS.HDF_SORTDOWN;
                    hdItem.fmt &= ~HDIFLAGS.HDF_SORTUP;
                    break;
                default:
                    hdItem.fmt &= ~(HDIFLAGS.HDF_SORTDOWN | HDIFLAGS.HDF_SORTUP);
                    break;
            }

            // Save the new header item attributes
            ShellApi.NativeMethods.SendMessage(headerControlHandle, HDM.HDM_SETITEM, new IntPtr(colIndex), ref hdItem);
        }


        internal static void SetListViewItemState(IntPtr lvHandle, int index, LVIS stateMask, LVIS state)
        {
            LVITEM lvItem = new LVITEM();
            // Only the bits in stateMask change. For example, a one-bit mask with a state of 0
            // clears that bit and leaves all other bits as they were.
            lvItem.stateMask = (uint)stateMask;
            lvItem.state = (uint)state;

            ShellApi.NativeMethods.SendMessage(lvHandle, LVM.LVM_SETITEMSTATE,
               (IntPtr)index, ref lvItem);
        }

        internal static int GetListViewItemState(IntPtr lvHandle, int index, LVIS stateMask)
        {
            IntPtr result = ShellApi.NativeMethods.SendMessage(lvHandle, LVM.LVM_GETITEMSTATE,
               (IntPtr)index, (IntPtr)(int)stateMask);

            // The result holds the item's state bits, limited to stateMask.
            return (int)result;
        }

        internal static int GetItemCount(IntPtr lvHandle)
        {
            IntPtr result = ShellApi.NativeMethods.SendMessage(lvHandle, LVM.LVM_GETITEMCOUNT,
                IntPtr.Zero, IntPtr.Zero);

            return (int)result;
        }
    }
}
