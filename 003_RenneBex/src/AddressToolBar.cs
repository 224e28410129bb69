using System;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;
namespace RenneBex
{
	/// <summary>
	/// Address Bar.
	/// </summary>
	class AddressToolBar : CustomToolBar
	{
		/// <summary>
		/// Horizontal Position of the Text Box.
		/// </summary>
		private const int TextBoxLeft = 6;
		/// <summary>
		/// Notifies when the Drop-Down button is clicked.
		/// </summary>
		private EventHandler buttonClick;
		/// <summary>
		/// Normal button theme.
		/// </summary>
		private readonly ComboButtonPainter normalPainter = new ComboButtonPainter("Address::ComboBox", 6, 1, ButtonState.Normal);
		/// <summary>
		/// Hot button theme.
		/// </summary>
		private readonly ComboButtonPainter hotPainter = new ComboButtonPainter("Address::ComboBox", 6, 2, ButtonState.Normal);
		/// <summary>
		/// Initializes an instance of this class.
		/// </summary>
		public AddressToolBar()
		{
			// Flat appearance is needed for the toolbar to raise custom-draw notifications that
			// this class repaints with the combo-box theme.
			Appearance = ToolBarAppearance.Flat;           // Flat buttons.
			this.Divider = false;                          // Do not show divider lines.
			this.Buttons.Add(new ResourceToolTipToolBar(this)); // Add buttons.
			this.Wrappable = false;                        // Cannot wrap buttons.
			this.DoubleBuffered = true;
		}
		/// <summary>
		/// Raised when the control is created.
		/// </summary>
		protected override void OnCreateControl()
		{
			base.OnCreateControl();
			// Runs after base creation so Height is final; the font is sized in pixels from the
			// bar height, so it must not be scaled again later.
			this.Font = new Font(Font.FontFamily, CommonHelpFunctions.ScaledPixels(Height), GraphicsUnit.Pixel);
		}
		/// <summary>
		/// Raised when the handle of the control is created.
		/// </summary>
		/// <param name="e">Event Data.</param>
		protected override void OnHandleCreated(EventArgs e)
		{
			base.OnHandleCreated(e);
			// Failure here is checked inside the helper; the call needs a live handle, so it runs
			// after the base has created it.
			WindowsThemes.NativeMethods.SetWindowThemeChecked(base.Handle, "GoComposited", null); // Make the ToolBar the Vista Glass Style.
		}
		/// <summary>
		/// Raised when one of the buttons are clicked.
		/// </summary>
		/// <param name="e">Event Data.</param>
		protected override void OnButtonClick(ToolBarButtonClickEventArgs e)
		{
			base.OnButtonClick(e);
			// Only the drop-down button raises the handler; clicks on any other button are ignored
			// here.
			if(e.Button is ResourceToolTipToolBar && this.buttonClick != null)
				this.buttonClick(this, e);
		}
		/// <summary>
		/// Raised when the ToolBar buttons are being custom drawn.
		/// </summary>
		/// <param name="e">Event Data.</param>
		protected override void OnCustomDrawButton(DrawToolBarButtonEventArgs e)
		{
			// We need to override the custom button drawing procedure just to make the text-box theme aware.

			base.OnCustomDrawButton(e);
			// Another handler may already have drawn the item; drawing again would paint over it.
			if(!e.DrawDefault)
				return;

			// Only the pre-paint stage is painted, so the theme is drawn once per item and before
			// any text.
			if(e.Stage != CustomDrawStage.ItemPrePaint)
				return;

			// Compute size of the TextBox.

			Rectangle size = e.Rectangle;
			// The theme part covers the full button size, not the notified item rectangle's own
			// size.
			size.Width = this.ButtonSize.Width;
			size.Height = this.ButtonSize.Height;

			// Check if the button is accessable.

			if(e.State == CustomDrawState.Hot)
				this.hotPainter.DrawThemed(e.Graphics, size, this.Parent.Handle);
			else
			{
				// Hot, selected and focused states all share the hot look; only the remaining
				// states get the normal look.
				if(e.State == CustomDrawState.Selected)
					this.hotPainter.DrawThemed(e.Graphics, size, this.Parent.Handle);
				else
				{
					if(e.State == CustomDrawState.Focus)
						this.hotPainter.DrawThemed(e.Graphics, size, this.Parent.Handle);
					else
						this.normalPainter.DrawThemed(e.Graphics, size, this.Parent.Handle);
				}
			}
			// Stops the default button drawing from painting over the themed background.
			e.DrawDefault = false;
		}
		/// <summary>
		/// Scales the control.
		/// </summary>
		/// <param name="e">Scale factor.</param>
		/// <param name="m">Bounds to scale.</param>
		protected override void ScaleControl(SizeF e, BoundsSpecified m)
		{
			//
			// We disable the automatic scaling of this control.
			//
		}
		/// <summary>
		/// Notifies the event handler when the Drop Button is clicked.
		/// </summary>
		public void AddButtonClickHandler(EventHandler e)
		{
			EventHandler p, o;
			p = this.buttonClick;
			do
			{
				o = p;
				// Lock-free add: retries until no other thread changed the field between the read
				// and the swap.
				p = Interlocked.CompareExchange(ref this.buttonClick, (EventHandler)Delegate.Combine(o, e), o);
			}
			while(p != o);
		}
		/// <summary>
		/// Removes the bindings.
		/// </summary>
		public void RemoveButtonClickHandler(EventHandler e)
		{
			EventHandler p, o;
			p = this.buttonClick;
			do
			{
				o = p;
				// Same retry loop as adding; removing a handler that was never added leaves the
				// list unchanged.
				p = Interlocked.CompareExchange(ref this.buttonClick, (EventHandler)Delegate.Remove(o, e), o);
			}
			while(p != o);
		}
	}
}
