/*
 * Imports the OLE drag-and-drop calls. SHDoDragDrop runs a drag from a data object and reports the
 * chosen effect, while a window accepts drops only between RegisterDragDrop and RevokeDragDrop.
 */
using System;
using System.Runtime.InteropServices;

namespace RenneBex
{
	internal static partial class ShellHelpers
	{
		internal static partial class DragDropNative
		{
			[DllImport("shell32.dll", EntryPoint = "SHDoDragDrop")]
			[STAThread]
			public static extern int DoDragDrop(
				IntPtr hwnd,
				System.Runtime.InteropServices.ComTypes.IDataObject pDataObject,
				RenneBex.Com.DropSource pDropSource,
				int dwOKEffects,
				out int pdwEffect);

			/// <summary>
			/// Needs OLE initialised on the calling STA thread and fails if the window already has
			/// a target registered.
			/// </summary>
			[DllImport("ole32.dll", EntryPoint = "RegisterDragDrop", CharSet = CharSet.Auto)]
			internal static extern int RegisterDragDrop(IntPtr hWnd, IDragDropTarget dropTarget);

			/// <summary>
			/// Must run before the window is destroyed to release the registered target.
			/// </summary>
			[DllImport("ole32.dll", EntryPoint = "RevokeDragDrop", CharSet = CharSet.Auto)]
			internal static extern int RevokeDragDrop(IntPtr hWnd);
		}
	}
}
