namespace RenneBex {
	///<summary>Contains information about an item being added to a ShellBrowser.</summary>
	public class AddItemEventArgs : AddItemEventArgsBase<ShellListItem> {
		///<summary>Constructs a new AddItemEventArgs instance.</summary>
		///<param name="aItem">The item being added.</param>
		public AddItemEventArgs( ShellListItem aItem ) : base( aItem ) {}
	}
}
