/*
 * Previews a PDF inside a shell preview host by embedding the registered AcroPDF.PDF ActiveX
 * control. Load builds the control hidden and disabled, points it at the file and adds it to the
 * host. Show reveals and enables it and notifies the host. Unload disposes it.
 */
using System;
using System.Windows.Forms;

namespace RenneBex
{
    internal class PdfPreviewHandler : BasePreviewHandler
    {
        /// <summary>
        /// Null until Load creates it, and again after Dispose.
        /// </summary>
        private PdfViewerControl viewer;

        private ShellFilePreview previewHost;

        protected override void Dispose(bool disposing)
        {
            if (viewer != null)
            {
                viewer.Dispose();
                viewer = null;
            }
            base.Dispose(disposing);
        }

        public override bool Load(ICommonPreviewHandlerHost host, string fileName, ItemIdList itemIdList)
        {
            // IntPtr.Size is 4 only in a 32-bit process, and the OCX cannot be hosted in 64-bit.
            if (IntPtr.Size != 4)
            {
                Log.LogDebugMessage("OCX control is not supported in 64bit applications", new object[0]);
                return false;
            }
            base.Load(host, fileName, itemIdList);
            previewHost = host as ShellFilePreview;
            // A null type means no COM class is registered under this ProgID.
            if (Type.GetTypeFromProgID("AcroPDF.PDF") == null)
            {
                return false;
            }
            viewer = new PdfViewerControl();
            viewer.Dock = DockStyle.Fill;
            viewer.Parent = previewHost;
            viewer.Enabled = false;
            viewer.Visible = false;
            if (viewer.akd() == null)
            {
                return false;
            }
            // The fragment after # asks the viewer to fit the page and hide its toolbar, status
            // bar, messages and navigation panes.
            viewer.akd().src = fileName + "#view=Fit&pagemode=none&toolbar=0&statusbar=0&messages=0&navpanes=0";
            viewer.akd().setLayoutMode("SinglePage");
            previewHost.Controls.Add(viewer);
            return true;
        }

        public override void Show()
        {
            if (viewer == null)
            {
                return;
            }
            viewer.Show();
            viewer.Enabled = true;
            // Notifies the host, passing the item's display path.
            previewHost.OnAfterPreviewLoaded(new AfterLoadedPreviewEventArgs(base.ItemIdList.DisplayPath, false));
        }

        public override void Resize()
        {

        }

        public override void Unload()
        {
            Dispose(true);
        }
    }
}
