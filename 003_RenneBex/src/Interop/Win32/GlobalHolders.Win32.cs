/*
 * Declares P/Invoke entry points in three namespaces: window messaging, focus, geometry and
 * enumeration calls from user32, a variant comparison from propsys, and a theme setter from
 * uxtheme. Every SendMessage overload here binds the same SendMessageW export and differs only in
 * parameter types. A caller picks the overload whose lParam matches what the message expects.
 * Structures such as RECT, HDITEM, LVITEM and TBBUTTONINFO go by ref, so the native side can read
 * the fields the caller set and write results back into the same variable.
 */
using System;
using System.Runtime.InteropServices;
using RenneBex;

namespace WindowNative
{
    internal static partial class NativeMethods
    {
        [DllImport("user32.dll", CharSet = CharSet.Unicode, EntryPoint = "SendMessageW")]
        public static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// HandleRef keeps its wrapper object reachable until the call returns, so the window
        /// handle it carries cannot be released by finalization mid-call.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Unicode, EntryPoint = "SendMessageW")]
        public static extern IntPtr SendMessage(HandleRef hWnd, int msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// The string is marshalled as a null-terminated UTF-16 buffer for the call only; text the
        /// control writes into it is not copied back.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Unicode, EntryPoint = "SendMessageW")]
        public static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, string lParam);

        /// <summary>
        /// The array is passed as a pointer to its first element, for messages whose lParam points
        /// at a list of integers.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Unicode, EntryPoint = "SendMessageW")]
        public static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, int[] lParam);

        [DllImport("user32.dll", CharSet = CharSet.Unicode, EntryPoint = "SendMessageW")]
        public static extern IntPtr SendMessage(IntPtr hWnd, int msg, int wParam, int lParam);

        /// <summary>
        /// The struct goes by reference, so fields the toolbar fills come back; its size and mask
        /// fields must be set first so the control knows what to read and write.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Unicode, EntryPoint = "SendMessageW")]
        public static extern IntPtr SendMessage(IntPtr hWnd, int msg, int wParam, ref TBBUTTONINFO lParam);

        [DllImport("user32.dll", CharSet = CharSet.Unicode, EntryPoint = "SendMessageW")]
        public static extern IntPtr SendMessage(IntPtr hWnd, int msg, int wParam, ref RECT lParam);

        [DllImport("user32.dll", CharSet = CharSet.Unicode, EntryPoint = "SendMessageW")]
        public static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, ref HDITEM lParam);

        [DllImport("user32.dll", CharSet = CharSet.Unicode, EntryPoint = "SendMessageW")]
        public static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, ref LVITEM lParam);

        /// <summary>
        /// Returns the focused window of the calling thread's message queue, or zero when that
        /// thread has none.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr GetFocus();

        /// <summary>
        /// Returns the handle that previously had focus, or zero if none or if the call fails.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr SetFocus(IntPtr hWnd);

        /// <summary>
        /// True when hWnd is a child or any deeper descendant of hWndParent, not only a direct
        /// child.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool IsChild(IntPtr hWndParent, IntPtr hWnd);

        /// <summary>
        /// Fills the RECT in screen coordinates; on failure the error is read via
        /// Marshal.GetLastWin32Error.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool GetWindowRect(IntPtr hWnd, ref RECT lpRect);

        /// <summary>
        /// Passing IntPtr.Zero unlocks; only one window in the system can be locked at a time, so a
        /// second lock fails while one is held.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool LockWindowUpdate(IntPtr hWndLock);

        /// <summary>
        /// The callback runs synchronously for every child and descendant; the walk stops early
        /// when the callback reports false.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern int EnumChildWindows(IntPtr hWndParent, EnumWindowsProc lpEnumFunc, IntPtr lParam);

        /// <summary>
        /// lpszWindow is an IntPtr so IntPtr.Zero can be passed to match any window title; a zero
        /// hWndChildAfter starts the search at the first child.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Unicode, EntryPoint = "FindWindowExW", SetLastError = true)]
        public static extern IntPtr FindWindowEx(IntPtr hWndParent, IntPtr hWndChildAfter, string lpszClass, IntPtr lpszWindow);

        /// <summary>
        /// The caller must set cbSize and fMask in SCROLLINFO before the call, since they decide
        /// which fields get filled.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool GetScrollInfo(IntPtr hwnd, int fnBar, ref SCROLLINFO lpsi);

        /// <summary>
        /// uFlags chooses which of position, size and z-order are applied; the others are ignored.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int X, int Y, int cx, int cy, uint uFlags);
    }
}

namespace PropertySystem
{
    internal static partial class NativeMethods
    {
        /// <summary>
        /// The two objects are marshalled as VARIANTs; the result is negative, zero or positive in
        /// the usual comparison order.
        /// </summary>
        [DllImport("propsys.dll", CharSet = CharSet.Unicode)]
        public static extern int VariantCompare(ref object var1, ref object var2);
    }
}

namespace WindowsThemes
{
    internal static partial class NativeMethods
    {
        /// <summary>
        /// Returns an HRESULT instead of throwing, so failure shows only in the return value.
        /// </summary>
        [DllImport("uxtheme.dll", CharSet = CharSet.Unicode)]
        public static extern int SetWindowTheme(IntPtr hWnd, string pszSubAppName, string pszSubIdList);
    }
}
