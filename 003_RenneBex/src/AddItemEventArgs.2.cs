/*
 * Event arguments that carry one ShellListItem to the generic base.
 */
namespace RenneBex
{
	public class AddItemEventArgs : AddItemEventArgsBase<ShellListItem>
	{
		public AddItemEventArgs( ShellListItem aItem )
			: base( aItem )
		{}
	}
}
