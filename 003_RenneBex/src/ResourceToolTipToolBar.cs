/*
 * A toolbar button whose tooltip text is loaded from a string resource in ExplorerFrame.dll.
 */
namespace RenneBex
{
	using System.Windows.Forms;
	using WindowNative;

	internal class ResourceToolTipToolBar : ToolBarButtonItem
	{
		public ResourceToolTipToolBar(Win32ToolBar e) : base(e)
		{
			ToolTipText = NativeResources.GetResourceString(12675u, "ExplorerFrame.dll", "");
		}
	}
}
