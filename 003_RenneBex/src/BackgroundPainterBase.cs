/*
 * Paints a rectangle either through native theme drawing or through a fallback that each subclass
 * supplies. The constructor creates a ThemeRenderer only when visual styles are supported.
 * DrawThemed uses that renderer unless it is missing or SetVisualStylesEnabled(false) has forced
 * the fallback, in which case DrawAlternativeBackground runs. Draw follows the same path with no
 * window handle. DrawThemeParentBackground always forwards to ThemeRenderer, whatever the state of
 * either condition.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace RenneBex
{
    internal abstract class BackgroundPainterBase
    {
        #region Private fields

        /// <summary>
        /// Stays null when visual styles were unsupported at construction; nothing assigns it
        /// later, so such an instance always takes the fallback path.
        /// </summary>
        private readonly ThemeRenderer _theming;
        /// <summary>
        /// Starts false, so themed drawing is used whenever _theming exists until
        /// SetVisualStylesEnabled(false) is called.
        /// </summary>
        private bool _alternative;
        
        #endregion

        #region Constructor

        protected BackgroundPainterBase (string className, int part, int state)
        {
            if (ThemeRenderer.AreVisualStylesSupported ())
            {
                _theming = new ThemeRenderer (className, part, state);
            }
        }

        #endregion

        #region Public methods

        public void DrawThemed (IDeviceContext deviceContext, Rectangle bounds, IntPtr hWnd)
        {
            if (_theming == null || _alternative)
            {
                DrawAlternativeBackground (deviceContext, bounds);
            }
            else
            {
                // An InvalidOperationException from theme drawing is swallowed here, and
                // DrawAlternativeBackground is not run in its place.
                try
                {
                    _theming.DrawBackground (deviceContext, bounds, hWnd);
                }
                catch (InvalidOperationException)
                {
                }
            }
        }

        public void Draw (IDeviceContext deviceContext, Rectangle bounds)
        {
            DrawThemed (deviceContext, bounds, IntPtr.Zero);
        }

        public void DrawThemeParentBackground (IDeviceContext deviceContext, Rectangle bounds, IntPtr hWnd)
        {
            ThemeRenderer.DrawParentBackground (deviceContext, bounds, hWnd);
        }

        #endregion

        #region Abstract methods

        protected abstract void DrawAlternativeBackground (IDeviceContext deviceContext, Rectangle bounds);

        #endregion

        #region Properties

        #region VisualStylesEnabled

        /// <summary>
        /// Returns the inverse of the alternative flag, so true means styles are on and false
        /// means the fallback is forced.
        /// </summary>
        public bool GetVisualStylesEnabled ()
        {
            return !_alternative;
        }

        public void SetVisualStylesEnabled (bool value)
        {
            _alternative = !value;
        }

        #endregion

        #endregion
    }
}
