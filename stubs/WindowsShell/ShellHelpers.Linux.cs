// Linux stand-in for the Windows shell32/ole32 drag-and-drop functions of ShellHelpers.Win32.cs (SHDoDragDrop,
// RegisterDragDrop, RevokeDragDrop): the drag runs through Mono's managed WinForms drag and drop; the window's
// own DragDrop events take the drop, so no OLE drop target is registered.
using System;
using System.Windows.Forms;

namespace RenneBex
{
	internal static partial class ShellHelpers
	{
		internal static partial class DragDropNative
		{
			private const int DRAGDROP_S_DROP = 0x00040100;
			private const int DRAGDROP_S_CANCEL = 0x00040101;
			private const int E_INVALIDARG = unchecked((int)0x80070057);

			[STAThread]
			public static int DoDragDrop(
				IntPtr hwnd,
				System.Runtime.InteropServices.ComTypes.IDataObject pDataObject,
				RenneBex.Com.DropSource pDropSource,
				int dwOKEffects,
				out int pdwEffect)
			{
				pdwEffect = 0;
				Control control = Control.FromHandle(hwnd);
				if (control == null || pDataObject == null)
					return E_INVALIDARG;
				pdwEffect = (int)control.DoDragDrop(pDataObject, (DragDropEffects)dwOKEffects);
				return pdwEffect == 0 ? DRAGDROP_S_CANCEL : DRAGDROP_S_DROP;
			}

			internal static int RegisterDragDrop(IntPtr hWnd, IDragDropTarget dropTarget)
			{
				return 0;
			}

			internal static int RevokeDragDrop(IntPtr hWnd)
			{
				return 0;
			}
		}
	}
}
