using System;
using System.Threading;

using System.Drawing;



namespace RenneBex
{
    /// <summary>
    /// Base for the checked-item event arguments. The constructor is internal, so only this
    /// assembly can derive from it.
    /// </summary>
    public abstract class ItemCheckedEventArgsGen<T> : EventArgs
    {
        T m_Item;

        internal ItemCheckedEventArgsGen( T pItem )
        {
            m_Item = pItem;
        }

        public T Item { get { return m_Item; } }
    }

    public class ListItemCheckedEventArgs : ItemCheckedEventArgsGen<ShellListBaseItem>
    {
        public ListItemCheckedEventArgs( ShellListBaseItem pItem )
            : base( pItem )
        { }
    }

    public class TreeNodeCheckedEventArgs : ItemCheckedEventArgsGen<ShellTreeNode>
    {
        public TreeNodeCheckedEventArgs( ShellTreeNode pItem )
            : base( pItem )
        { }
    }

    public static partial class ExtensionMethods
    {
        /// <summary> Returns the paths of a string collection as a PathCollection. </summary>
        public static PathCollection GetPathCollection( this System.Collections.Specialized.StringCollection pStrings )
        {
            return new PathCollection( pStrings );
        }

        /// <summary> Returns the check state of the item in the selection list. </summary>
        internal static CheckState CheckState( this PathSelectionList pSelectionList, ItemIdList pItemIdList )
        {
            return pSelectionList.GetItemCheckState( pItemIdList );
        }

        /// <summary> Returns a PathCollection object wrapping all file paths supplied by the data format "FileDrop". </summary>
        public static PathCollection GetPaths( this System.Windows.Forms.IDataObject pDataObject )
        {

            return new WinFormsPathCollection( pDataObject );

        }


        /// <summary> Returns a collection of item id lists supplied by data of format "Shell IDList Array" </summary>
        public static CysarenItemIdListCollection GetItemIdLists( this System.Windows.Forms.IDataObject pDataObject )
        {

            return new CysarenItemIdListCollection( (System.Runtime.InteropServices.ComTypes.IDataObject) pDataObject );

        }


        /// <summary> Tests whether the wrapped data object contains file drop data. Tests all file drop related formats. </summary>
        public static bool ContainsFileDropListEx( this System.Windows.Forms.IDataObject pDataObject )
        {

            if ( pDataObject == null )
                return false;

            // autoConvert is true, so formats that can be converted to a file drop list also
            // count.
            if ( pDataObject.GetDataPresent( System.Windows.Forms.DataFormats.FileDrop, true ) )
                return true;

            // FileGroupDescriptor carries file data without real paths, so it is tested as well.
            // This is the ANSI variant, and the Unicode variant follows.
            if ( pDataObject.GetDataPresent( "FileGroupDescriptor" ) )
                return true;

            return pDataObject.GetDataPresent( "FileGroupDescriptorW" );

        }


        /// <summary> Restarts a timer, including its interval. </summary>
        public static void Restart( this System.Timers.Timer pTimer )
        {

            // Stopping before starting makes the full interval count again from now, rather than
            // from the previous start.
            pTimer.Stop();
            pTimer.Start();

        }


        /// <summary> Tests wether two colors are the same (A, R, G, and B must match). </summary>
        public static bool SameColor( this System.Drawing.Color pColor1, System.Drawing.Color pColor2 )
        {

            // Compares the packed ARGB value only. A named color and an unnamed color with the
            // same components still match, which Color.Equals would not do.
            return ( pColor1.ToArgb() == pColor2.ToArgb() );

        }


        public static void ScaleFont( this System.Windows.Forms.Control pControl, SizeF pFactor )
        {

            // Only the width factor is applied to the font size. A factor of exactly 1 skips
            // creating a new Font.
            if ( pFactor.Width != 1 )
            {

                Font font = new Font( pControl.Font.FontFamily,
                    pControl.Font.Size * pFactor.Width,
                    pControl.Font.Style,
                    pControl.Font.Unit,
                    pControl.Font.GdiCharSet,
                    pControl.Font.GdiVerticalFont );

                pControl.Font = font;

            }
        }

        public static Size Scale( this Size pSize, SizeF pFactor )
        {

            // Casting truncates toward zero. For example, a width of 75 scaled by 1.5 gives 112,
            // not 113.
            return new Size( (int) (pSize.Width * pFactor.Width), (int) (pSize.Height * pFactor.Height) );

        }

        public static int ScaledPixels( this System.Windows.Forms.Control pControl, int pPixels )
        {

            // Reading Handle creates the window handle if it does not exist yet.
            return DPIHelper.ScaledPixels( pPixels, pControl.Handle );

        }

        public static void HandleNeeded( this System.Windows.Forms.Control pControl )
        {

            // Reading Handle on a disposed control would throw, so disposed or disposing controls
            // are skipped.
            if ( pControl.Disposing || pControl.IsDisposed )
                return;

            // Reading Handle forces handle creation. A zero result means creation failed.
            if ( pControl.Handle == IntPtr.Zero )
                throw new InvalidOperationException( "Handle creation failed." );

        }
    }
}
