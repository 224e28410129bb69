/*
 * Declares the COM interface that reads and writes .lnk shortcuts, and the class id of the shell
 * object that implements it. As with any IUnknown-based import, the member order defines the
 * vtable slots. PreserveSig hands back raw HRESULTs, which callers must test themselves.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace RenneBex
{
    /// <summary>IShellLinkW: reads and writes shell shortcuts (.lnk).</summary>
    [ComImport, Guid("000214F9-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IShellLinkW
    {
        /// <summary>
        /// Getters that fill a StringBuilder take cch as its size in characters. The native side
        /// may write up to cch characters including the terminator, so the builder's capacity must
        /// be at least cch. pfd is a raw pointer, so the caller supplies memory laid out as
        /// WIN32_FIND_DATA.
        /// </summary>
        [PreserveSig] int GetPath([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszFile, int cch, IntPtr pfd, uint fFlags);
        [PreserveSig] int GetIDList(out IntPtr ppidl);
        [PreserveSig] int SetIDList(IntPtr pidl);
        [PreserveSig] int GetDescription([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszName, int cch);
        [PreserveSig] int SetDescription([MarshalAs(UnmanagedType.LPWStr)] string pszName);
        [PreserveSig] int GetWorkingDirectory([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszDir, int cch);
        [PreserveSig] int SetWorkingDirectory([MarshalAs(UnmanagedType.LPWStr)] string pszDir);
        [PreserveSig] int GetArguments([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszArgs, int cch);
        [PreserveSig] int SetArguments([MarshalAs(UnmanagedType.LPWStr)] string pszArgs);
        [PreserveSig] int GetHotkey(out short pwHotkey);
        [PreserveSig] int SetHotkey(short wHotkey);
        [PreserveSig] int GetShowCmd(out int piShowCmd);
        [PreserveSig] int SetShowCmd(int iShowCmd);
        [PreserveSig] int GetIconLocation([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszIconPath, int cch, out int piIcon);
        [PreserveSig] int SetIconLocation([MarshalAs(UnmanagedType.LPWStr)] string pszIconPath, int iIcon);
        [PreserveSig] int SetRelativePath([MarshalAs(UnmanagedType.LPWStr)] string pszPathRel, uint dwReserved);
        [PreserveSig] int Resolve(IntPtr hwnd, uint fFlags);
        [PreserveSig] int SetPath([MarshalAs(UnmanagedType.LPWStr)] string pszFile);
    }

    internal static class ShellLinkGuids
    {
        /// <summary>CLSID_ShellLink, the shell's shortcut object.</summary>
        internal static readonly Guid CLSID_ShellLink = new Guid("00021401-0000-0000-C000-000000000046");
    }
}
