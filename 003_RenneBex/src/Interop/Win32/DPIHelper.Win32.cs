/*
 * Imports the device-context calls a DPI reading needs: a DC from GetDC is queried with
 * GetDeviceCaps and must then be handed back through ReleaseDC.
 */
using System;
using System.Runtime.InteropServices;

namespace RenneBex
{
    internal static partial class DPIHelper
    {
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr GetDC(IntPtr hWnd);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern int ReleaseDC(IntPtr hWnd, IntPtr hDC);

        [DllImport("gdi32.dll", CharSet = CharSet.Unicode)]
        private static extern int GetDeviceCaps(IntPtr hdc, int nIndex);
    }
}
