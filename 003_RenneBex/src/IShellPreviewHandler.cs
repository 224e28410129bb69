namespace RenneBex
{
    /// <summary>
    /// A preview of a shell item shown inside a host control.
    /// </summary>
    public interface IShellPreviewHandler
    {
        /// <summary>Starts loading the preview of the item; the host is told the outcome.</summary>
        bool Load(ICommonPreviewHandlerHost pHost, string pPath, ItemIdList pItemIdList);

        void Unload();

        void Show();

        /// <summary>Fits the preview to the current display rectangle of the host.</summary>
        void Resize();
    }
}
