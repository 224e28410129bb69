/*
 * Event arguments that carry one ShellListItem and pass it to the generic base constructor.
 */
using System.Runtime.CompilerServices;

namespace RenneBex
{
	public class AddItemEventArgs : AddItemEventArgsBase<ShellListItem>
	{
		public AddItemEventArgs(ShellListItem aItem) : base(aItem) { }
	}
}
