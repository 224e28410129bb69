/*
 * Fallback painter that draws a classic combo-box drop-down button with
 * ControlPaint.DrawComboButton, using a ButtonState that callers can change between paints.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace RenneBex
{
    internal class ComboButtonPainter : BackgroundPainterBase
    {
        /// <summary>
        /// Read at each fallback paint, so SetButtonState applies to the next draw; it has no
        /// effect on themed drawing, which uses the part and state passed to the base constructor.
        /// </summary>
        private ButtonState _buttonState;

        public ComboButtonPainter (String className, int part, int state, ButtonState buttonState)
            : base(className, part, state)
        {
            _buttonState = buttonState;
        }


        protected override void DrawAlternativeBackground (IDeviceContext deviceContext, Rectangle bounds)
        {
            ControlPaint.DrawComboButton (deviceContext as Graphics, bounds, _buttonState);
        }

        public ButtonState GetButtonState ()
        {
            return _buttonState;
        }

        public void SetButtonState (ButtonState value)
        {
            _buttonState = value;
        }
    }
}
