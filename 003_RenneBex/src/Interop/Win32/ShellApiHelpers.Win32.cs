/*
 * Imports SHCreateDirectoryEx, which creates every missing folder along a path and returns a Win32
 * error code.
 */
using System;
using System.Runtime.InteropServices;

namespace RenneBex
{
    internal static partial class ShellApiHelpers
    {
        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        private static extern int SHCreateDirectoryEx(IntPtr hwnd, string pszPath, IntPtr psa);
    }
}
