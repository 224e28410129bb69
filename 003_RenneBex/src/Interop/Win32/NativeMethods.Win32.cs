/*
 * Collects native imports for several RenneBex classes through partial and nested static classes.
 * The groups are tree-view messaging and theme drawing, icon extraction and overlays for image
 * lists, popup-menu building, shell item creation, and display-name lookup. The SendMessage
 * overloads share the SendMessageW export and differ in how wParam and lParam are marshalled, such
 * as a TVGN value or a TVITEM passed by ref. Several calls come in pairs the caller must balance:
 * OpenThemeData with CloseThemeData, CreatePopupMenu with DestroyMenu, ImageList_GetIcon with
 * DestroyIcon, and a find handle with FindClose.
 */
using System;
using System.Runtime.InteropServices;
using RenneBex.Com.Search;

namespace RenneBex
{
    internal static partial class NativeMethods
    {
        [DllImport("user32.dll", CharSet = CharSet.Unicode, EntryPoint = "SendMessageW")]
        public static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// The TVGN enum is marshalled as its underlying integer type, so the chosen value goes
        /// straight into the message's wParam.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Unicode, EntryPoint = "SendMessageW")]
        public static extern IntPtr SendMessage(IntPtr hWnd, int msg, TVGN wParam, IntPtr lParam);

        /// <summary>
        /// The caller sets mask and hItem first; the tree view reads them and writes the requested
        /// fields back into the same struct.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Unicode, EntryPoint = "SendMessageW")]
        public static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, ref TVITEM lParam);

        [DllImport("user32.dll", CharSet = CharSet.Unicode, EntryPoint = "SendMessageW")]
        public static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, ref TVITEMEX lParam);

        /// <summary>
        /// Returns zero when no theme data matches the class list, for example with visual styles
        /// off; a non-zero handle must later go to CloseThemeData.
        /// </summary>
        [DllImport("uxtheme.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr OpenThemeData(IntPtr hwnd, string pszClassList);

        [DllImport("uxtheme.dll", CharSet = CharSet.Unicode)]
        public static extern int CloseThemeData(IntPtr hTheme);

        [DllImport("uxtheme.dll", CharSet = CharSet.Unicode)]
        private static extern int DrawThemeBackground(IntPtr hTheme, IntPtr hdc, int iPartId, int iStateId, ref RECT pRect, IntPtr pClipRect);

        /// <summary>
        /// Paints the parent's background into hdc within prc, so a child control can appear
        /// transparent over it.
        /// </summary>
        [DllImport("uxtheme.dll", CharSet = CharSet.Unicode)]
        public static extern int DrawThemeParentBackground(IntPtr hwnd, IntPtr hdc, ref RECT prc);

        /// <summary>
        /// Returns false once no entries remain; Marshal.GetLastWin32Error then reports
        /// ERROR_NO_MORE_FILES rather than a real failure.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, ExactSpelling = true, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool FindNextFileW(IntPtr hFindFile, out WIN32_FIND_DATA lpFindFileData);

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool FindClose(IntPtr hFindFile);
    }

    internal static partial class NativeImageList
    {
        internal static class NativeMethods
        {
            /// <summary>
            /// Each HICON returned by ImageList_GetIcon is a new icon the caller owns and must
            /// destroy here.
            /// </summary>
            [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
            [return: MarshalAs(UnmanagedType.Bool)]
            public static extern bool DestroyIcon(IntPtr hIcon);

            /// <summary>
            /// flags are ILD drawing flags that shape how the image is rendered into the new icon.
            /// </summary>
            [DllImport("comctl32.dll", CharSet = CharSet.Unicode)]
            public static extern IntPtr ImageList_GetIcon(IntPtr himl, int i, int flags);

            /// <summary>
            /// iOverlay is a one-based overlay index that becomes an alias for image iImage.
            /// </summary>
            [DllImport("comctl32.dll", CharSet = CharSet.Unicode)]
            [return: MarshalAs(UnmanagedType.Bool)]
            public static extern bool ImageList_SetOverlayImage(IntPtr himl, int iImage, int iOverlay);
        }
    }

    internal static partial class NativeMenu
    {
        internal static class NativeMethods
        {
            /// <summary>
            /// uFlags decides whether uPosition is a position or a command ID, and whether
            /// uIDNewItem is a command ID or a submenu handle.
            /// </summary>
            [DllImport("user32.dll", CharSet = CharSet.Unicode, EntryPoint = "InsertMenuW", SetLastError = true)]
            [return: MarshalAs(UnmanagedType.Bool)]
            public static extern bool InsertMenu(IntPtr hMenu, int uPosition, uint uFlags, IntPtr uIDNewItem, string lpNewItem);

            /// <summary>
            /// Returns zero on failure; a menu left unattached must be freed with DestroyMenu,
            /// while an attached submenu is destroyed with its parent.
            /// </summary>
            [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
            public static extern IntPtr CreatePopupMenu();

            [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
            [return: MarshalAs(UnmanagedType.Bool)]
            public static extern bool DestroyMenu(IntPtr hMenu);
        }
    }

    internal static partial class VistaControl
    {
        /// <summary>
        /// LPStruct passes the Guid as a pointer, matching the native REFIID parameter.
        /// </summary>
        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        public static extern int SHCreateItemFromIDList(IntPtr pidl, [MarshalAs(UnmanagedType.LPStruct)] Guid riid, out IShellItemNative ppv);

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        public static extern int SHCreateShellItemArrayFromShellItem(IShellItemNative psi, ref Guid riid, out IShellItemArray ppv);
    }

    internal static partial class ProcessData
    {
        /// <summary>
        /// The name buffer is allocated with the COM task allocator, so the caller frees it with
        /// Marshal.FreeCoTaskMem after copying the string.
        /// </summary>
        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        private static extern int SHGetNameFromIDList(IntPtr pidl, SIGDN sigdnName, out IntPtr ppszName);
    }
}
