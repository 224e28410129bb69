// Linux stand-in for the Windows user32, uxtheme, kernel32 and comctl32 functions of RenneBex.NativeMethods
// and NativeImageList.NativeMethods in NativeMethods.Win32.cs (SendMessageW, OpenThemeData, CloseThemeData,
// DrawThemeBackground, DrawThemeParentBackground, FindNextFileW, FindClose, DestroyIcon, ImageList_GetIcon,
// ImageList_SetOverlayImage), done in managed code.
using System;
using RenneBex.LinuxShell;

namespace RenneBex
{
    internal static partial class NativeMethods
    {
        private const int E_HANDLE = unchecked((int)0x80070006);

        // Messages to native tree views: Mono's managed TreeView has no native window procedure to answer them.
        public static IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam)
        {
            return IntPtr.Zero;
        }

        public static IntPtr SendMessage(IntPtr hWnd, int msg, TVGN wParam, IntPtr lParam)
        {
            return IntPtr.Zero;
        }

        public static IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, ref TVITEM lParam)
        {
            return IntPtr.Zero;
        }

        public static IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, ref TVITEMEX lParam)
        {
            return IntPtr.Zero;
        }

        /// <summary>There are no uxtheme theme classes here, so no theme data is opened.</summary>
        public static IntPtr OpenThemeData(IntPtr hwnd, string pszClassList)
        {
            return IntPtr.Zero;
        }

        public static int CloseThemeData(IntPtr hTheme)
        {
            return hTheme == IntPtr.Zero ? E_HANDLE : 0;
        }

        /// <summary>OpenThemeData hands out no theme handles, so every handle is invalid.</summary>
        private static int DrawThemeBackground(IntPtr hTheme, IntPtr hdc, int iPartId, int iStateId, ref RECT pRect, IntPtr pClipRect)
        {
            return E_HANDLE;
        }

        /// <summary>Mono paints a control's parent background under it itself; nothing is left to draw.</summary>
        public static int DrawThemeParentBackground(IntPtr hwnd, IntPtr hdc, ref RECT prc)
        {
            return 0;
        }

        public static bool FindNextFileW(IntPtr hFindFile, out WIN32_FIND_DATA lpFindFileData)
        {
            return ShellApi.NativeMethods.FindNextFileW(hFindFile, out lpFindFileData);
        }

        public static bool FindClose(IntPtr hFindFile)
        {
            return ShellApi.NativeMethods.FindClose(hFindFile);
        }
    }

    internal static partial class NativeImageList
    {
        internal static class NativeMethods
        {
            /// <summary>
            /// Icons here are System.Drawing objects owned by their managed holders (the image lists of the stand-in keep
            /// theirs for the life of the process), so nothing is freed by handle.
            /// </summary>
            public static bool DestroyIcon(IntPtr hIcon)
            {
                return hIcon != IntPtr.Zero;
            }

            /// <summary>
            /// The icon of the image in one of the stand-in's image lists (shared, DestroyIcon leaves it alone); zero for
            /// other handles. The lists hold no overlay images, so overlay bits in flags add nothing.
            /// </summary>
            public static IntPtr ImageList_GetIcon(IntPtr himl, int i, int flags)
            {
                return ImageLists.GetIcon(himl, i);
            }

            /// <summary>The stand-in's image lists have no overlay slots, and Mono's WinForms image lists no native list.</summary>
            public static bool ImageList_SetOverlayImage(IntPtr himl, int iImage, int iOverlay)
            {
                return false;
            }
        }
    }
}
