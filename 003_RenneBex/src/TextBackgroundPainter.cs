/*
 * Fallback painter that writes fixed text in a fixed colour into the bounds using TextRenderer;
 * text and colour are set once in the constructor, while the font can be swapped through SetFont.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace RenneBex
{
    internal class TextBackgroundPainter : BackgroundPainterBase
    {
        #region Private fields

        private readonly String _text;
        private readonly Color _foreColor;

        #endregion

        #region Constructors

        public TextBackgroundPainter (String className, int part, int state, String text, Color foreColor)
            : base(className, part, state)
        {
            _text = text;
            _foreColor = foreColor;
        }

        #endregion

        #region Overrides

        protected override void DrawAlternativeBackground (IDeviceContext deviceContext, Rectangle bounds)
        {
            // GetFont is read on every paint, so a SetFont call takes effect on the next fallback
            // draw.
            TextRenderer.DrawText (deviceContext, _text, GetFont (), bounds, _foreColor);
        }
        #endregion

        public Font GetFont ()
        {
            return _font;
        }

        public void SetFont (Font value)
        {
            _font = value;
        }

        /// <summary>
        /// Starts as the system icon title font, so text can be drawn before SetFont is ever
        /// called.
        /// </summary>
        private Font _font = SystemFonts.IconTitleFont;
    }
}
