using System.IO;

namespace RenneBex
{
    internal partial class CommonPreviewHandler
    {
        /// <summary>
        /// Hands the item to the preview handler, the way the handler accepts it: as a stream, a
        /// file path or a shell item. Runs on a pool thread; false when the handler accepts none.
        /// </summary>
        private bool InitializeHandler(LoadArgs args)
        {
            if (m_PreviewHandlerCom is IInitializeWithStream withStream)
            {
                PreviewStream = File.Open(this.Path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
                withStream.Initialize(new StreamWrapper(PreviewStream), (uint)STGM.STGM_READ);
            }
            else if (m_PreviewHandlerCom is IInitializeWithFile withFile)
                withFile.Initialize(this.Path, (uint)STGM.STGM_READ);
            else if (m_PreviewHandlerCom is IInitializeWithItem withItem)
                withItem.Initialize(args.IdList.NativeShellItem, (uint)STGM.STGM_READ);
            else
                return false;
            return true;
        }
    }
}
