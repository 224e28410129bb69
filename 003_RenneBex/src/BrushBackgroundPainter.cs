/*
 * Fallback painter that outlines the area with a one-pixel pen in
 * ControlPaint.ContrastControlDark, and keeps a brush that callers read and replace through
 * GetBrush and SetBrush.
 */
using System.Drawing;
using System.Windows.Forms;

namespace RenneBex
{
    internal class BrushBackgroundPainter : BackgroundPainterBase
    {
        private Brush _lineBrush;

        public BrushBackgroundPainter (string className, int part, int state, Brush lineBrush)
            : base (className, part, state)
        {
            _lineBrush = lineBrush;
        }

        #region Overrides

        protected override void DrawAlternativeBackground (System.Drawing.IDeviceContext deviceContext, System.Drawing.Rectangle bounds)
        {
            // A zero width or height would give a -1 extent below, so nothing is drawn.
            if (bounds.Width == 0 || bounds.Height == 0)
            {
                return;
            }
            Pen pen = new Pen (ControlPaint.ContrastControlDark);
            // The outline starts at the Graphics origin and uses only the size of bounds;
            // subtracting one keeps the right and bottom edges inside, so 100x20 bounds cover
            // pixels 0..99 by 0..19.
            try
            {
                (deviceContext as Graphics).DrawRectangle(
                    pen,
                    0,
                    0, 
                    bounds.Width  - 1,  
                    bounds.Height - 1);
            } 
            finally
            {
                if (pen != null) pen.Dispose ();
            }
        }

        #endregion

        public Brush GetBrush ()
        {
            return _lineBrush;
        }

        public void SetBrush (Brush value)
        {
            _lineBrush = value;
        }
    }
}
