namespace RenneBex.Com
{
    /// <summary>
    /// Root of the library's preview handlers. It presents them as a
    /// <see cref="RenneBex.IShellPreviewHandler"/>; the members are those of BasePreviewHandler.
    /// </summary>
    internal abstract class IShellPreviewHandler : RenneBex.IShellPreviewHandler
    {
        /// <summary>Execution contexts for creating the handler's COM object (CLSCTX_*).</summary>
        internal enum CLSCTX : uint
        {
            Inproc_Server = 0x1,
            Inproc_Handler = 0x2,
            Local_Server = 0x4,
            Remote_Server = 0x10
        }

        bool RenneBex.IShellPreviewHandler.Load(ICommonPreviewHandlerHost pHost, string pPath, ItemIdList pItemIdList)
        {
            return ((BasePreviewHandler)this).Load(pHost, pPath, pItemIdList);
        }

        void RenneBex.IShellPreviewHandler.Unload()
        {
            ((BasePreviewHandler)this).Unload();
        }

        void RenneBex.IShellPreviewHandler.Show()
        {
            ((BasePreviewHandler)this).Show();
        }

        void RenneBex.IShellPreviewHandler.Resize()
        {
            ((BasePreviewHandler)this).Resize();
        }
    }
}
