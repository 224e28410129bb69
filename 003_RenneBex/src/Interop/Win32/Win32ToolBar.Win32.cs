/*
 * Declares the comctl32.dll function InitCommonControlsEx, which Win32ToolBar can call to register
 * common control window classes.
 */
using System.Runtime.InteropServices;

namespace RenneBex
{
	public partial class Win32ToolBar
	{
		/// <summary>
		/// The Win32 BOOL result is marshalled to bool, so false means the requested classes were
		/// not registered.
		/// </summary>
		[DllImport("comctl32.dll", CharSet = CharSet.Unicode, ExactSpelling = true)]
		[return: MarshalAs(UnmanagedType.Bool)]
		private static extern bool InitCommonControlsEx(ref INITCOMMONCONTROLSEX picce);
	}
}
