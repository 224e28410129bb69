/*
 * Draws one image from an image list across the whole control and swaps between the normal, hot
 * and pressed images as the mouse enters, leaves, presses and releases. m_CurrentIndex holds the
 * index to draw. Each mouse handler and the ImageIndex setter change it and call Invalidate, so
 * OnPaint repaints with the new image. OnPaint draws nothing when the list is null or the index is
 * negative or past the end of the list, so an index of -1 leaves the control unpainted.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

using RenneBex.IO;


namespace RenneBex
{
    internal class ImageFromImageList : Control
    {
        private int m_ImageIndex;
        private int m_HotImageIndex;
        private int m_PressedImageIndex;
        private int m_DisabledImageIndex;

        private ImageList m_Imagelist;
        /// <summary>
        /// The index OnPaint actually draws. A value of -1 draws nothing.
        /// </summary>
        private int m_CurrentIndex;
        /// <summary>
        /// True while the pointer is over the control. OnMouseUp uses it to choose between the hot
        /// image and the normal image.
        /// </summary>
        private bool m_Hot;

        public ImageFromImageList()
        {
            m_Imagelist = new ImageList();
            // Every state starts at -1, so nothing is drawn until ImageIndex or the mouse handlers
            // pick a valid index.
            m_ImageIndex = -1;
            m_HotImageIndex = -1;
            m_PressedImageIndex = -1;
            m_DisabledImageIndex = -1;
            m_CurrentIndex = -1;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            if (m_Imagelist != null)
            {
                if (m_CurrentIndex >= 0)
                {
                    if (m_CurrentIndex < m_Imagelist.Images.Count)
                    {
                        // Fills the client area with BackColor first, so transparent parts of the
                        // image show the background colour.
                        e.Graphics.FillRectangle
                        (
                            new SolidBrush(BackColor),
                            ClientRectangle
                        );

                        // Stretches the image to the client rectangle; for example, a 16x16 image
                        // fills a 32x48 control and is distorted to match.
                        e.Graphics.DrawImage
                        (
                            m_Imagelist.Images[m_CurrentIndex],
                            ClientRectangle
                        );
                    }
                }
            }
        }

        protected override void OnMouseEnter(EventArgs e)
        {
            base.OnMouseEnter(e);
            m_Hot = true;
            // Hovering shows the hot image. If HotImageIndex is still -1, the control draws
            // nothing while the pointer is over it.
            m_CurrentIndex = m_HotImageIndex;
            Invalidate();
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            m_Hot = false;
            m_CurrentIndex = m_ImageIndex;
            Invalidate();
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            // The pressed image stays until the button is released.
            m_CurrentIndex = m_PressedImageIndex;
            Invalidate();
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);

            // On release, the control goes back to the hot image while the pointer is still
            // inside, and to the normal image otherwise.
            if (m_Hot)
            {
                m_CurrentIndex = m_HotImageIndex;
            }
            else
            {
                m_CurrentIndex = m_ImageIndex;
            }

            Invalidate();
        }

        public int ImageIndex
        {
            get { return m_ImageIndex; }
            set
            {
                m_ImageIndex = value;
                // Also makes this the image shown now, even when the pointer is over the control.
                m_CurrentIndex = value;
                Invalidate();
            }
        }

        public int HotImageIndex
        {
            get { return m_HotImageIndex; }
            set
            {
                // Only stores the index. It is first drawn on the next mouse enter or release,
                // because m_CurrentIndex is not changed here.
                m_HotImageIndex = value;
                Invalidate();
            }
        }

        public int PressedImageIndex
        {
            get { return m_PressedImageIndex; }
            set
            {
                m_PressedImageIndex = value;
                Invalidate();
            }
        }

        public int DisabledImageIndex
        {
            get { return m_DisabledImageIndex; }
            set
            {
                m_DisabledImageIndex = value;
                Invalidate();
            }
        }

        public ImageList Images
        {
            get { return m_Imagelist; }
            set
            {
                // m_CurrentIndex is kept. If it is past the end of the new list, OnPaint draws
                // nothing.
                m_Imagelist = value;
                Invalidate();
            }
        }
    }
}
