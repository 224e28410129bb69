/*
 * Wraps one CustomFileListItem as event data by handing it to the base type.
 */
namespace RenneBex
{
	public class AddFileItemEventArgs : AddItemEventArgsBase<CustomFileListItem>
	{
		public AddFileItemEventArgs(CustomFileListItem aItem)
			: base(aItem)
		{
		}
	}
}
