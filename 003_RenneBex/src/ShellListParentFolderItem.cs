namespace RenneBex
{
	/// <summary>
	/// This class is used to combine fields for filtering of a parent folder.<br />
	/// You may want to filter items by adding filter items. These filters must be set in an
	/// instance of this class.
	/// </summary>	
	public partial class ShellListParentFolderItem
	{
		/// <summary>
		/// Filter flags together with the browser used to inspect each item; copied by value
		/// wherever passed.
		/// </summary>
		internal struct FilterSettings
		{
			public ShellBrowser Browser;
			public bool ShowFiles;
			public bool ShowHidden;
			public bool ShowNethood;
			public bool ShowRecycleBin;
		}
	}
}
