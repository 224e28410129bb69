// Linux stand-in for the Windows user32, propsys and uxtheme functions of GlobalHolders.Win32.cs
// (SendMessageW, GetFocus, SetFocus, IsChild, GetWindowRect, LockWindowUpdate, EnumChildWindows,
// FindWindowExW, GetScrollInfo, SetWindowPos, VariantCompare, SetWindowTheme), done in managed code
// on the WinForms controls behind the window handles (Control.FromHandle).
using System;
using System.Drawing;
using System.Globalization;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using RenneBex;

namespace WindowNative
{
    internal static partial class NativeMethods
    {
        private const uint SWP_NOSIZE = 0x0001;
        private const uint SWP_NOMOVE = 0x0002;

        private static IntPtr s_LockedWindow;

        // Mono keeps a control's own inner children (a list view's header, item area and scroll bars) out of
        // the public Controls; these are its child windows too.
        private static readonly MethodInfo s_GetAllControls = typeof(Control.ControlCollection).GetMethod("GetAllControls", BindingFlags.Instance | BindingFlags.NonPublic);

        // Messages to native controls: Mono's managed controls have no native window procedure to answer them.
        public static IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam)
        {
            return IntPtr.Zero;
        }

        public static IntPtr SendMessage(HandleRef hWnd, int msg, IntPtr wParam, IntPtr lParam)
        {
            return IntPtr.Zero;
        }

        public static IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, string lParam)
        {
            return IntPtr.Zero;
        }

        public static IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, int[] lParam)
        {
            return IntPtr.Zero;
        }

        public static IntPtr SendMessage(IntPtr hWnd, int msg, int wParam, int lParam)
        {
            return IntPtr.Zero;
        }

        public static IntPtr SendMessage(IntPtr hWnd, int msg, int wParam, ref TBBUTTONINFO lParam)
        {
            return IntPtr.Zero;
        }

        public static IntPtr SendMessage(IntPtr hWnd, int msg, int wParam, ref RECT lParam)
        {
            return IntPtr.Zero;
        }

        public static IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, ref HDITEM lParam)
        {
            return IntPtr.Zero;
        }

        public static IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, ref LVITEM lParam)
        {
            return IntPtr.Zero;
        }

        /// <summary>The control that has the keyboard focus in one of the open forms, or IntPtr.Zero.</summary>
        public static IntPtr GetFocus()
        {
            foreach (Form form in Application.OpenForms)
            {
                Control focused = FindFocused(form);
                if (focused != null)
                    return focused.Handle;
            }
            return IntPtr.Zero;
        }

        private static Control FindFocused(Control control)
        {
            if (control.Focused)
                return control;
            if (!control.ContainsFocus)
                return null;
            foreach (Control child in control.Controls)
            {
                Control focused = FindFocused(child);
                if (focused != null)
                    return focused;
            }
            return null;
        }

        /// <summary>Focuses the control of the handle; returns the handle that had the focus before.</summary>
        public static IntPtr SetFocus(IntPtr hWnd)
        {
            IntPtr previous = GetFocus();
            Control control = Control.FromHandle(hWnd);
            if (control == null)
                return IntPtr.Zero;
            control.Focus();
            return previous;
        }

        /// <summary>True when hWnd is a child or a deeper descendant of hWndParent.</summary>
        public static bool IsChild(IntPtr hWndParent, IntPtr hWnd)
        {
            Control control = Control.FromHandle(hWnd);
            for (Control parent = control != null ? control.Parent : null; parent != null; parent = parent.Parent)
            {
                if (parent.Handle == hWndParent)
                    return true;
            }
            return false;
        }

        /// <summary>The bounds of the control in screen coordinates.</summary>
        public static bool GetWindowRect(IntPtr hWnd, ref RECT lpRect)
        {
            Control control = Control.FromHandle(hWnd);
            if (control == null)
                return false;
            Rectangle bounds = control.Parent == null ? control.Bounds : control.Parent.RectangleToScreen(control.Bounds);
            lpRect = new RECT(bounds.Left, bounds.Top, bounds.Right, bounds.Bottom);
            return true;
        }

        /// <summary>Only one window can be locked at a time; drawing is not held back here.</summary>
        public static bool LockWindowUpdate(IntPtr hWndLock)
        {
            if (hWndLock != IntPtr.Zero && s_LockedWindow != IntPtr.Zero)
                return false;
            s_LockedWindow = hWndLock;
            return true;
        }

        /// <summary>Calls lpEnumFunc for every descendant control (Mono's inner ones first), depth first, until it returns false.</summary>
        public static int EnumChildWindows(IntPtr hWndParent, EnumWindowsProc lpEnumFunc, IntPtr lParam)
        {
            Control parent = Control.FromHandle(hWndParent);
            return parent != null && EnumChildren(parent, lpEnumFunc, lParam) ? 1 : 0;
        }

        private static bool EnumChildren(Control parent, EnumWindowsProc lpEnumFunc, IntPtr lParam)
        {
            foreach (Control child in (Control[])s_GetAllControls.Invoke(parent.Controls, null))
            {
                if (!lpEnumFunc(child.Handle, lParam) || !EnumChildren(child, lpEnumFunc, lParam))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// The next direct child after hWndChildAfter. Mono's windows have no Win32 class names, so a search by
        /// class name finds nothing.
        /// </summary>
        public static IntPtr FindWindowEx(IntPtr hWndParent, IntPtr hWndChildAfter, string lpszClass, IntPtr lpszWindow)
        {
            Control parent = Control.FromHandle(hWndParent);
            if (parent == null || lpszClass != null || lpszWindow != IntPtr.Zero)
                return IntPtr.Zero;
            bool after = hWndChildAfter == IntPtr.Zero;
            foreach (Control child in parent.Controls)
            {
                if (after)
                    return child.Handle;
                after = child.Handle == hWndChildAfter;
            }
            return IntPtr.Zero;
        }

        /// <summary>Mono's controls keep their scroll bars to themselves: there is no native scroll bar to read.</summary>
        public static bool GetScrollInfo(IntPtr hwnd, int fnBar, ref SCROLLINFO lpsi)
        {
            return false;
        }

        /// <summary>Moves and sizes the control (client coordinates of its parent) unless SWP_NOMOVE / SWP_NOSIZE.</summary>
        public static bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int X, int Y, int cx, int cy, uint uFlags)
        {
            Control control = Control.FromHandle(hWnd);
            if (control == null)
                return false;
            BoundsSpecified specified = ((uFlags & SWP_NOMOVE) == 0 ? BoundsSpecified.Location : BoundsSpecified.None)
                | ((uFlags & SWP_NOSIZE) == 0 ? BoundsSpecified.Size : BoundsSpecified.None);
            control.SetBounds(X, Y, cx, cy, specified);
            return true;
        }
    }
}

namespace PropertySystem
{
    internal static partial class NativeMethods
    {
        /// <summary>
        /// Compares two property values: empty (null) before any value, numbers by value, strings in logical
        /// order (digits by value, case ignored), dates and other comparable values of one type by CompareTo,
        /// arrays element by element; anything else by its text.
        /// </summary>
        public static int VariantCompare(ref object var1, ref object var2)
        {
            return Compare(var1, var2);
        }

        private static int Compare(object value1, object value2)
        {
            if (IsEmpty(value1) || IsEmpty(value2))
                return IsEmpty(value1) == IsEmpty(value2) ? 0 : IsEmpty(value1) ? -1 : 1;
            Array array1 = value1 as Array, array2 = value2 as Array;
            if (array1 != null && array2 != null)
            {
                for (int i = 0; i < array1.Length && i < array2.Length; i++)
                {
                    int result = Compare(array1.GetValue(i), array2.GetValue(i));
                    if (result != 0)
                        return result;
                }
                return array1.Length.CompareTo(array2.Length);
            }
            if (IsNumber(value1) && IsNumber(value2))
                return value1 is double || value1 is float || value2 is double || value2 is float
                    ? Convert.ToDouble(value1, CultureInfo.InvariantCulture).CompareTo(Convert.ToDouble(value2, CultureInfo.InvariantCulture))
                    : Convert.ToDecimal(value1, CultureInfo.InvariantCulture).CompareTo(Convert.ToDecimal(value2, CultureInfo.InvariantCulture));
            if (value1.GetType() == value2.GetType() && !(value1 is string) && value1 is IComparable)
                return Math.Sign(((IComparable)value1).CompareTo(value2));
            return ShellApi.NativeMethods.StrCmpLogicalW(Convert.ToString(value1, CultureInfo.CurrentCulture), Convert.ToString(value2, CultureInfo.CurrentCulture));
        }

        private static bool IsEmpty(object value)
        {
            return value == null || value is DBNull;
        }

        private static bool IsNumber(object value)
        {
            switch (Type.GetTypeCode(value.GetType()))
            {
                case TypeCode.SByte: case TypeCode.Byte: case TypeCode.Int16: case TypeCode.UInt16:
                case TypeCode.Int32: case TypeCode.UInt32: case TypeCode.Int64: case TypeCode.UInt64:
                case TypeCode.Single: case TypeCode.Double: case TypeCode.Decimal:
                    return true;
                default:
                    return false;
            }
        }
    }
}

namespace WindowsThemes
{
    internal static partial class NativeMethods
    {
        /// <summary>Mono's controls draw without uxtheme themes: the theme name has nothing to apply to.</summary>
        public static int SetWindowTheme(IntPtr hWnd, string pszSubAppName, string pszSubIdList)
        {
            return 0;
        }
    }
}
