namespace RenneBex
{
    public partial class FileMatchEventArgs
    {
        /// <summary>
        /// Event and id lists of a change notification, held by value in the event args.
        /// </summary>
        internal struct Pidl
        {
            internal NotificationEvents Event;
            internal ItemIdList Pidl1;
            internal ItemIdList Pidl2;
        }

        /// <summary>
        /// Paths of a change notification.
        /// </summary>
        internal sealed class Ref
        {
            internal string Path;
            internal string Path2;
        }
    }
}
