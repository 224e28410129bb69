// Linux stand-in for the Windows comctl32 function of Win32ToolBar.Win32.cs (InitCommonControlsEx): Mono's
// WinForms needs no common-control classes registered; only the structure size is checked.
using System.Runtime.InteropServices;

namespace RenneBex
{
	public partial class Win32ToolBar
	{
		private static bool InitCommonControlsEx(ref INITCOMMONCONTROLSEX picce)
		{
			return picce.dwSize == Marshal.SizeOf(typeof(INITCOMMONCONTROLSEX));
		}
	}
}
