/*
 * A fixed parent-folder entry for the list: an empty item id list, the parent-folder resource text
 * and the folder flag set to true. It always reports its column info as available and itself as
 * still existing, and it has no variant column values.
 */
using RenneBex;
using RenneBex.Controls;

namespace RenneBex
{
	internal class ParentFolderItem
		: ShellListItem
	{
		public ParentFolderItem()
			: base( ItemIdList.EmptyIdList, Resources.GetParentFolder(), true )
		{ }

		#region Properties (2) 

		public override bool ColumnInfoAvailable
		{
			get
			{
				return true;
			}
		}

		internal override bool StillExists
		{
			get
			{
				return true;
			}
		}

		#endregion Properties

		/// <summary>
		/// Returns null for every column, including the name column.
		/// </summary>
		public override object GetVariantValue( SHCOLUMNID pColumnId, bool pForceLoading )
		{
			return null;
		}
	}
}
