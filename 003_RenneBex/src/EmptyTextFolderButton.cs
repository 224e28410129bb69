using System;
using System.Windows.Forms;
namespace RenneBex
{
	/// <summary>
	/// Folder Unit.
	/// </summary>
	class EmptyTextFolderButton : SearchFolderButton
	{
		/// <summary>
		/// Initializes an instance of this class.
		/// </summary>
		/// <param name="e">Parent.</param>
		/// <param name="m">Folder.</param>
		public EmptyTextFolderButton(AddressBar e, ItemIdList m)
			: base(e, m)
		{
			// The button for the folder currently being browsed shows no caption.
			if(m.CompareTo(e.GetAddress(), ItemIdListComparison.BrowsingFolder) == 0)
				this.Text = string.Empty;
		}
	}
}
