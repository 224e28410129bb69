/*
 * Shows an image thumbnail as the preview, using a ThumbnailImage control placed inside the
 * ShellFilePreview host. Load records the item through the base class and builds the control
 * hidden and disabled. It hooks the click, double-click and thumbnail-loaded events, adds the
 * control to the host and ends its initialisation. Show passes the stored item id list to the
 * control, makes it visible and enabled, and tells the host the preview has loaded. If the control
 * later reports a null image, it is hidden and disabled again. Unload clears the image before
 * disposing the control.
 */
using System;

namespace RenneBex
{
    internal class ImagePreviewHandler : BasePreviewHandler
    {
        private ThumbnailImage m_ThumbnailImage;

        private ShellFilePreview m_Parent;

        protected override void Dispose(Boolean disposing)
        {
            if (m_ThumbnailImage != null)
            {
                m_ThumbnailImage.Dispose();
                m_ThumbnailImage = null;
            }

            base.Dispose(disposing);
        }

        public override Boolean Load(ICommonPreviewHandlerHost p_Parent, string p_Path, ItemIdList p_AbsolutePidl)
        {
            Boolean result = false;

            base.Load(p_Parent, p_Path, p_AbsolutePidl);

            // The host is used as a ShellFilePreview, both as the control's parent and as the
            // target of the forwarded events.
            m_Parent = p_Parent as ShellFilePreview;

            if (result = true)
            {
                m_ThumbnailImage = new ThumbnailImage();
                m_ThumbnailImage.Dock = System.Windows.Forms.DockStyle.Fill;
            }

            m_ThumbnailImage.Parent = m_Parent;

            m_ThumbnailImage.Enabled = false;

            m_ThumbnailImage.Visible = false;
            m_ThumbnailImage.IconsAsThumnbnails = false;

            m_ThumbnailImage.DoubleClick += new EventHandler(ThumbnailImage_DoubleClick);
            m_ThumbnailImage.Click += new EventHandler(ThumbnailImage_Click);

            m_ThumbnailImage.ThumbnailLoaded += new EventHandler(ThumbnailImage_ThumbnailLoaded);

            m_Parent.Controls.Add(m_ThumbnailImage);

            // EndInit runs only after the control has its parent, its events and its place in the
            // host's Controls collection.
            m_ThumbnailImage.EndInit();

            return result;
        }

        public override void Show()
        {
            if (m_ThumbnailImage != null)
            {
                // The control is pointed at the item recorded by Load before it is shown, so Show
                // must follow Load.
                m_ThumbnailImage.SelectedFileChange(this.ItemIdList);
                m_ThumbnailImage.Show();

                m_ThumbnailImage.Enabled = true;

                m_Parent.OnAfterPreviewLoaded(new EventArgs());
            }
        }

        public override void Resize()
        {
            m_ThumbnailImage.Refresh();
        }

        public override void Unload()
        {
            if (m_ThumbnailImage != null)
            {
                m_ThumbnailImage.ClearImage();

                m_ThumbnailImage.Dispose();
                m_ThumbnailImage = null;
            }
        }

        private void ThumbnailImage_ThumbnailLoaded(object sender, EventArgs e)
        {
            // Runs once the thumbnail has loaded, so a failed or empty load leaves nothing visible
            // or clickable.
            if (m_ThumbnailImage.Image == null)
            {
                m_ThumbnailImage.Visible = false;
                m_ThumbnailImage.Enabled = false;
            }
        }

        private void ThumbnailImage_Click(object sender, EventArgs e)
        {
            m_Parent.OnClick(e);
        }

        private void ThumbnailImage_DoubleClick(object sender, EventArgs e)
        {
            // A double-click acts only when both the host and the thumbnail are enabled, and Show
            // is what enables the thumbnail.
            if ((m_Parent.Enabled) && (m_ThumbnailImage.Enabled))
            {
                if (this.ItemIdList != null)
                {
                    using (var browser = new ShellBrowser())
                    {
                        browser.AbsoluteItemIdList = this.ItemIdList;
                        // Invokes a context-menu command with an empty verb on the previewed item,
                        // and then forwards the double-click to the host.
                        browser.InvokeContextMenuCommand(String.Empty);
                    }

                    m_Parent.OnDoubleClick(e);
                }
            }
        }
    }
}
