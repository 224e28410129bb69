using System;

namespace RenneBex
{
    /// <summary>
    /// Scales pixel values between 96 DPI and the DPI a window is shown at.
    /// </summary>
    internal static partial class DPIHelper
    {
        private const int LOGPIXELSX = 88;
        private const int DefaultDpi = 96;

        /// <summary>The DPI of the screen.</summary>
        internal static int GetCurrentDPI()
        {
            return GetCurrentDPI(IntPtr.Zero);
        }

        /// <summary>The horizontal DPI of the window's device context (the screen's for IntPtr.Zero).</summary>
        internal static int GetCurrentDPI(IntPtr hwnd)
        {
            IntPtr hdc = GetDC(hwnd);
            if (hdc == IntPtr.Zero)
                return DefaultDpi;
            try
            {
                int dpi = GetDeviceCaps(hdc, LOGPIXELSX);
                return dpi > 0 ? dpi : DefaultDpi;
            }
            finally
            {
                ReleaseDC(hwnd, hdc);
            }
        }

        /// <summary>Pixels at 96 DPI scaled to the DPI of the screen.</summary>
        internal static int ScaledPixels(int pixels)
        {
            return ScaledPixels(pixels, GetCurrentDPI());
        }

        /// <summary>Pixels at 96 DPI scaled to the DPI of the window.</summary>
        internal static int ScaledPixels(int pixels, IntPtr hwnd)
        {
            return ScaledPixels(pixels, GetCurrentDPI(hwnd));
        }

        /// <summary>Pixels at 96 DPI scaled to the given DPI.</summary>
        internal static int ScaledPixels(int pixels, int dpi)
        {
            return pixels * dpi / DefaultDpi;
        }

        /// <summary>Pixels at the given DPI scaled back to 96 DPI.</summary>
        internal static int UnscaledPixels(int pixels, int dpi)
        {
            return pixels * DefaultDpi / dpi;
        }
    }
}
