/*
 * Wraps the uxtheme calls that paint a themed part. A theme class name, part ID and state ID are
 * stored at construction and used by DrawBackground. DrawBackground opens that class's theme data
 * for the given window, draws the part into the device context's HDC and closes the data again, so
 * nothing is cached between calls. The static DrawParentBackground has the window's parent paint
 * the area behind the given rectangle. Both methods hold the HDC only inside try/finally, so it is
 * released even when drawing throws.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;
using WindowsThemes;

namespace RenneBex
{
    internal class ThemeRenderer
    {
        #region Private fields

        private string _themeClass;
        private int _partId;
        private int _stateId;

        #endregion

        #region Properties

        #region ThemeClass

        public string GetThemeClass ()
        {
            return _themeClass;
        }

        public void SetThemeClass (string themeClass)
        {
            _themeClass = themeClass;
        }

        #endregion

        #region PartId

        public int GetPartId ()
        {
            return _partId;
        }

        public void SetPartId (int partId)
        {
            _partId = partId;
        }

        #endregion

        #region StateId

        public int GetStateId ()
        {
            return _stateId;
        }

        public void SetStateId (int stateId)
        {
            _stateId = stateId;
        }

        #endregion

        #endregion

        #region Constructor

        public ThemeRenderer (string className, int part, int state)
        {
            SetThemeClass (className);
            SetPartId (part);
            SetStateId (state);
        }

        #endregion

        #region Public methods

        public static bool AreVisualStylesSupported ()
        {
            return VisualStyleRenderer.IsSupported;
        }

        public void DrawBackground (IDeviceContext deviceContext, Rectangle bounds, IntPtr hWnd)
        {
            IntPtr theme = NativeMethods.OpenThemeData (hWnd, GetThemeClass ());

            // A zero handle means no theme data could be opened for this class, and the method
            // returns without drawing.
            if (theme == IntPtr.Zero)
            {
                return;
            }

            // GetHdc must be paired with ReleaseHdc; while the HDC is held, a Graphics-backed
            // context cannot be used for other drawing.
            IntPtr hdc = deviceContext.GetHdc ();
            try
            {
                // The HRESULT from drawing is passed to ExceptionHandler at Warning level.
                ExceptionHandler.HandleHResult (
                    NativeMethods.DrawThemeBackground (theme, hdc, GetPartId (), GetStateId (), new RECT (bounds)),
                    ExceptionHandlingType.Warning);
            } 
            finally
            {
                // The theme handle is closed before the HDC is released, and this runs even if the
                // drawing call threw.
                ExceptionHandler.HandleHResult (NativeMethods.CloseThemeData (theme), ExceptionHandlingType.Warning);
                deviceContext.ReleaseHdc ();
            }
        }

        public static void DrawParentBackground (IDeviceContext deviceContext, Rectangle bounds, IntPtr hWnd)
        {
            // Copied into a local because the native call takes the rectangle by reference.
            RECT bounds2 = new RECT (bounds);
            IntPtr hdc = deviceContext.GetHdc ();
            try
            {
                // This uses the Strong level, unlike the Warning level that DrawBackground passes.
                ExceptionHandler.HandleHResult (NativeMethods.DrawThemeParentBackground (hWnd, hdc, ref bounds2), ExceptionHandlingType.Strong);
            } 
            finally
            {
                deviceContext.ReleaseHdc ();
            }
        }

        #endregion
    }
}
