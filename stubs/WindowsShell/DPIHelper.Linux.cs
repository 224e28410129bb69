// Linux stand-in for the Windows user32/gdi32 functions of DPIHelper.Win32.cs (GetDC, ReleaseDC, GetDeviceCaps):
// a device context is a System.Drawing Graphics of the screen, kept in a handle table.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;

namespace RenneBex
{
    internal static partial class DPIHelper
    {
        private const int LOGPIXELSY = 90;

        private static readonly Dictionary<IntPtr, Graphics> s_DeviceContexts = new Dictionary<IntPtr, Graphics>();
        private static long s_LastDeviceContext;

        /// <summary>A device context of the screen (the X display); IntPtr.Zero when there is no display.</summary>
        private static IntPtr GetDC(IntPtr hWnd)
        {
            Graphics graphics;
            try
            {
                graphics = Graphics.FromHwnd(IntPtr.Zero);
            }
            catch (NotSupportedException)
            {
                return IntPtr.Zero;
            }
            IntPtr hdc = new IntPtr(Interlocked.Increment(ref s_LastDeviceContext));
            lock (s_DeviceContexts)
                s_DeviceContexts.Add(hdc, graphics);
            return hdc;
        }

        private static int ReleaseDC(IntPtr hWnd, IntPtr hDC)
        {
            Graphics graphics;
            lock (s_DeviceContexts)
            {
                if (!s_DeviceContexts.TryGetValue(hDC, out graphics))
                    return 0;
                s_DeviceContexts.Remove(hDC);
            }
            graphics.Dispose();
            return 1;
        }

        /// <summary>LOGPIXELSX / LOGPIXELSY: the resolution of the screen; 0 for other indexes.</summary>
        private static int GetDeviceCaps(IntPtr hdc, int nIndex)
        {
            Graphics graphics;
            lock (s_DeviceContexts)
            {
                if (!s_DeviceContexts.TryGetValue(hdc, out graphics))
                    return 0;
            }
            return nIndex == LOGPIXELSX ? (int)graphics.DpiX : nIndex == LOGPIXELSY ? (int)graphics.DpiY : 0;
        }
    }
}
