namespace RenneBex
{
    /// <summary>
    /// Contract of the visual shell controls; the ShellControlConnector refreshes its connected
    /// controls through it.
    /// </summary>
    public interface IShellControl
    {
        /// <summary>Refreshes the control, or only the part that shows the given id list.</summary>
        void Refresh(RefreshLevel pLevel, ItemIdList pItemIdList);

        /// <summary>Updates the control with the changes of the shell namespace only.</summary>
        void SmartRefresh();
    }

    /// <summary>
    /// A control registered with a ShellControlConnector; the connector passes the folder and file
    /// changes of the other controls on to it.
    /// </summary>
    public interface IShellControlConnectorTarget
    {
        /// <summary>The current folder of the connected controls changed.</summary>
        void FolderChanged(ItemIdList p_ItemIdList);

        /// <summary>The selected file of the connected controls changed.</summary>
        void SelectedFileChange(ItemIdList p_ItemIdList);
    }

    /// <summary>
    /// Contract of the ShellControlConnector: registration of the controls and the
    /// synchronisation calls they make.
    /// </summary>
    public interface IShellControlConnector
    {
        void RegisterShellControl(IShellControlConnectorTarget aControl);

        void DeregisterShellControl(IShellControlConnectorTarget aControl);

        void SmartRefreshControls(IShellControl p_CallingControl);

        void FullRefreshControls(IShellControl p_CallingControl);

        void Refresh(IShellControl pSenderControl, RefreshLevel pLevel, ItemIdList pItemIdList);

        void PathChanged(IShellControlConnectorTarget p_Sender, ItemIdList p_ItemIdList);

        void SelectedFileChanged(IShellControlConnectorTarget p_Sender, ItemIdList p_ItemIdList);
    }
}
