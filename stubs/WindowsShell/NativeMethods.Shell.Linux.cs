// Linux stand-in for the Windows shell32 functions of VistaControl and ProcessData in NativeMethods.Win32.cs
// (SHCreateItemFromIDList, SHCreateShellItemArrayFromShellItem, SHGetNameFromIDList), over the managed shell
// namespace of RenneBex.LinuxShell.
using System;
using System.Runtime.InteropServices;
using RenneBex.Com.Search;
using RenneBex.LinuxShell;

namespace RenneBex
{
    internal static partial class VistaControl
    {
        /// <summary>The shell item of the id list; it is IShellItem, IShellItem2 and IShellItemImageFactory.</summary>
        public static int SHCreateItemFromIDList(IntPtr pidl, Guid riid, out IShellItemNative ppv)
        {
            ppv = pidl == IntPtr.Zero ? null : new ShellItemObject(Pidl.Read(pidl));
            return ppv == null ? ShellItems.E_INVALIDARG : ShellItems.S_OK;
        }

        public static int SHCreateShellItemArrayFromShellItem(IShellItemNative psi, ref Guid riid, out IShellItemArray ppv)
        {
            ppv = psi == null ? null : new ShellItemArray(psi);
            return ppv == null ? ShellItems.E_INVALIDARG : ShellItems.S_OK;
        }
    }

    internal static partial class ProcessData
    {
        private static int SHGetNameFromIDList(IntPtr pidl, SIGDN sigdnName, out IntPtr ppszName)
        {
            string name = pidl == IntPtr.Zero ? null : ShellItems.Name(Pidl.Read(pidl), sigdnName);
            ppszName = name == null ? IntPtr.Zero : Marshal.StringToCoTaskMemUni(name);
            return name == null ? ShellItems.E_INVALIDARG : ShellItems.S_OK;
        }
    }
}
