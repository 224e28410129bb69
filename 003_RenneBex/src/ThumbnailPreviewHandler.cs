using System;
using System.Drawing;
using ComTypes = System.Runtime.InteropServices.ComTypes;
using System.Windows.Forms;

namespace RenneBex
{
    /// <summary>
    /// Shows a thumbnail inside the hosting ShellFilePreview. The image stays hidden and disabled
    /// until Show is called.
    /// </summary>
    internal class ThumbnailPreviewHandler : BasePreviewHandler
    {
        #region Fields (2) 

        private ThumbnailImage cysarenThumbnailImage;
        private ShellFilePreview myShellPanel;

        #endregion Fields 
        #region Methods (8) 

        protected override void Dispose(bool disposing)
        {
            if (disposing && cysarenThumbnailImage != null)
            {
                this.cysarenThumbnailImage.Dispose();
                this.cysarenThumbnailImage = null;
            }
            base.Dispose(disposing);
        }

        public override bool Load(ICommonPreviewHandlerHost hostModel, string path, ItemIdList item)
        {
            base.Load(hostModel, path, item);
            // The host must be a ShellFilePreview; any other host leaves myShellPanel null and the
            // lines below throw.
            this.myShellPanel = hostModel as ShellFilePreview;

            cysarenThumbnailImage = new ThumbnailImage();
            cysarenThumbnailImage.Dock = DockStyle.Fill;
            cysarenThumbnailImage.Parent = this.myShellPanel;
            cysarenThumbnailImage.Enabled = false;
            cysarenThumbnailImage.Visible = false;
            cysarenThumbnailImage.IconsAsThumnbnails = false;
            cysarenThumbnailImage.DoubleClick += new EventHandler(cysarenThumbnailImage_DoubleClick);
            cysarenThumbnailImage.Click += new EventHandler(cysarenThumbnailImage_Click);
            cysarenThumbnailImage.ThumbnailLoaded += new EventHandler(cysarenThumbnailImage_ThumbnailLoaded);
            this.myShellPanel.Controls.Add(cysarenThumbnailImage);
            cysarenThumbnailImage.EndInit();
            return true;
        }

        public override void Show()
        {
            if (cysarenThumbnailImage != null)
            {
                // Loads the thumbnail for the current item. ThumbnailLoaded hides and disables it
                // again when no image results.
                this.cysarenThumbnailImage.SelectedFileChange(this.ItemIdList);
                this.cysarenThumbnailImage.Show();
                this.cysarenThumbnailImage.Enabled = true;
            }
        }

        /// <summary>
        /// Assumes Load has run, because cysarenThumbnailImage is not checked for null here.
        /// </summary>
        public override void Resize()
        {
            this.cysarenThumbnailImage.Refresh();
        }

        public override void Unload()
        {
            this.cysarenThumbnailImage.ClearImage();
            this.Dispose();
        }

        private void cysarenThumbnailImage_ThumbnailLoaded(object sender, EventArgs e)
        {
            Image image = cysarenThumbnailImage.Image;
            if (image == null)
            {
                cysarenThumbnailImage.Visible = false;
                cysarenThumbnailImage.Enabled = false;
            }
            // The flag passed on is true when an image was loaded.
            this.myShellPanel.OnAfterPreviewLoaded(new AfterLoadedPreviewEventArgs(this.ItemIdList.DisplayPath, cysarenThumbnailImage.Image != null));
        }

        private void cysarenThumbnailImage_Click(object sender, EventArgs e)
        {
            myShellPanel.RaiseClick(e);
        }

        private void cysarenThumbnailImage_DoubleClick(object sender, EventArgs e)
        {
            // Double-clicks are ignored while the panel or the image is disabled, which covers the
            // time before Show and after an empty load.
            if (!myShellPanel.Enabled || !cysarenThumbnailImage.Enabled)
                return;
            if (this.ItemIdList == null)
                return;
            ShellBrowser sb = new ShellBrowser();
            try
            {
                sb.AbsoluteItemIdList = this.ItemIdList;
                // Runs the context menu command with an empty verb on the shown item. The browser
                // is disposed even if the command throws.
                sb.InvokeContextMenuCommand(string.Empty);
            }
            finally
            {
                if(sb != null) sb.Dispose();
            }
            this.myShellPanel.RaiseDoubleClick(e);
        }

        #endregion Methods 
    }

    /// <summary>
    /// Hosts the ActiveX control identified by this class id.
    /// </summary>
    internal class PdfViewerHost : AxHost
    {
        private const string _ActiveXId = "ca8a9780-280d-11cf-a24d-444553540000";
        internal PdfViewerHost() : base(_ActiveXId) { }
        public global::RenneBex.Com.IAcroAXDocShim  GetDocument()
        {
            // AxHost creates the control together with the window handle, so the handle must exist
            // before GetOcx.
            if (!this.IsHandleCreated)
                this.CreateHandle();
            // Returns null if the control does not expose IAcroAXDocShim.
            return this.GetOcx() as  global::RenneBex.Com.IAcroAXDocShim ;
        }
    }
}
