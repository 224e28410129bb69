/*
 * Draws a button from an ImageList, showing one image index chosen by mouse state. Mouse enter,
 * leave, down and up each set VisibleIndex to one of the stored indexes and invalidate, and
 * OnPaint fills the back color and stretches that image over the client area. The Pressed flag is
 * set on enter and cleared on leave, and on mouse up it decides whether the hover or the idle
 * image returns.
 */
using System.ComponentModel;

namespace RenneBex
{
	[ToolboxItem(false)]
	class ImageButton : System.Windows.Forms.Control
	{
		// Fields
		int IndexNormal, IndexHover, IndexPressed, IndexDisabled;
		System.Windows.Forms.ImageList ImageList;
		int VisibleIndex;
		bool Pressed;
	
		// Constructors
		public ImageButton()
		{
			this.ImageList = new System.Windows.Forms.ImageList();
			this.IndexNormal = -1;
			this.IndexHover = -1;
			this.IndexPressed = -1;
			this.IndexDisabled = -1;
			// -1 means no image, and OnPaint draws nothing at all, not even the background fill,
			// while VisibleIndex is out of range.
			this.VisibleIndex = -1;
		}//ImageButton

		// Methods
		protected override void SetClientSizeCore(int x, int y)
		{
			base.SetClientSizeCore(x, y);
		}//SetClientSizeCore

		protected override void SetBoundsCore(int x, int y, int width, int height, System.Windows.Forms.BoundsSpecified specified)
		{
			base.SetBoundsCore(x, y, width, height, specified);
		}//SetBoundsCore

		protected override void ScaleControl(System.Drawing.SizeF factor, System.Windows.Forms.BoundsSpecified specified)
		{
			// Only the location is scaled and the current width and height are passed back, so the
			// image area keeps its pixel size under scaling.
			if (factor.Width != 1.0 || factor.Height != 1.0)
			{
				System.Drawing.Rectangle bounds = this.GetScaledBounds(this.Bounds, factor, specified);
				this.SetBoundsCore(bounds.X, bounds.Y, this.Width, this.Height, System.Windows.Forms.BoundsSpecified.All);
			}
		}//ScaleControl
	
		// Events
		protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
		{
			base.OnPaint(e);
			// The range check covers the -1 default and an index past the end, for example after
			// SetImages installs a shorter list.
			if (null != this.ImageList && this.VisibleIndex >= 0 && this.VisibleIndex < this.ImageList.Images.Count)
			{
				using(System.Drawing.SolidBrush brush = new System.Drawing.SolidBrush(this.BackColor))
				{
					e.Graphics.FillRectangle(brush, ClientRectangle);
					e.Graphics.DrawImage(this.ImageList.Images[this.VisibleIndex], ClientRectangle);
				}//using
			}//if
		}//OnPaint

		protected override void OnMouseEnter(System.EventArgs e)
		{
			base.OnMouseEnter(e);
			// Pressed records that the pointer is over the control, which OnMouseUp reads later.
			this.Pressed = true;
			this.VisibleIndex = this.IndexHover;
			this.Invalidate();
		}//OnMouseEnter
	
		protected override void OnMouseLeave(System.EventArgs e)
		{
			base.OnMouseLeave(e);
			this.Pressed = false;
			this.VisibleIndex = this.IndexNormal;
			this.Invalidate();
		}//OnMouseLeave

		protected override void OnMouseDown(System.Windows.Forms.MouseEventArgs e)
		{
			base.OnMouseDown(e);
			this.VisibleIndex = this.IndexPressed;
			this.Invalidate();
		}//OnMouseDown

		protected override void OnMouseUp(System.Windows.Forms.MouseEventArgs e)
		{
			base.OnMouseUp(e);
			// Releasing over the control returns to the hover image, and releasing after leaving
			// returns to the idle image.
			this.VisibleIndex = this.Pressed ? this.IndexHover : this.IndexNormal;
			this.Invalidate();
		}//OnMouseUp
		
		public int GetIdleImageIndex()
		{
			return this.IndexNormal;
		}//GetIdleImageIndex
		
		public void SetIdleImageIndex(int value)
		{
			// The idle image is also shown at once, even while the pointer is over the control.
			this.VisibleIndex = this.IndexNormal = value;
			this.Invalidate();
		}//SetIdleImageIndex

		public int GetHoverImageIndex()
		{
			return this.IndexHover;
		}//GetHoverImageIndex

		public void SetHoverImageIndex(int value)
		{
			// The new hover index appears only on the next mouse enter or up, because Invalidate
			// repaints the current VisibleIndex.
			this.IndexHover = value;
			this.Invalidate();
		}//SetHoverImageIndex

		public int GetPressedImageIndex()
		{
			return this.IndexPressed;
		}//GetPressedImageIndex

		public void SetPressedImageIndex(int value)
		{
			this.IndexPressed = value;
			this.Invalidate();
		}//SetPressedImageIndex

		public int GetDisabledImageIndex()
		{
			return this.IndexDisabled;
		}//GetDisabledImageIndex

		public void SetDisabledImageIndex(int value)
		{
			this.IndexDisabled = value;
			this.Invalidate();
		}//SetDisabledImageIndex

		public System.Windows.Forms.ImageList GetImages()
		{
            return this.ImageList;
		}//GetImages

		public void SetImages(System.Windows.Forms.ImageList value)
		{
            // A null list is accepted, and OnPaint then draws nothing.
            this.ImageList = value;
			this.Invalidate();
		}//SetImages
	}//ImageButton
}//RenneBex
