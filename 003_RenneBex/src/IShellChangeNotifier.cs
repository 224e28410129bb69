namespace RenneBex
{
    /// <summary>
    /// Contract of the ShellChangeNotifier: it is told of changes in the shell namespace.
    /// </summary>
    public interface IShellChangeNotifier
    {
        /// <summary>A change given by the paths of the objects.</summary>
        void OnChange(NotificationEvents pEvent, string pPath1, string pPath2);

        /// <summary>A change given by the id lists of the objects.</summary>
        void OnChangePIDL(NotificationEvents pEvent, ItemIdList pItemIdList1, ItemIdList pItemIdList2);
    }
}
