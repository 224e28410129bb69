using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Text;

namespace RenneBex
{
    /// <summary>
    /// Reads and creates shell shortcuts (.lnk files) through the shell's shortcut object.
    /// </summary>
    internal static class ShellLinkHelper
    {
        private const uint CLSCTX_INPROC_SERVER = 0x1;
        private const int STGM_READ = 0x0;

        /// <summary>The path the shortcut points to; empty when it points to no file system object.</summary>
        internal static string GetLinkTarget(string pLinkPath)
        {
            IShellLinkW link = CreateShellLink();
            try
            {
                ((IPersistFile)link).Load(pLinkPath, STGM_READ);
                StringBuilder target = new StringBuilder(ShellApi.MAX_NTFSPATH);
                ExceptionHandler.HandleHResult(link.GetPath(target, target.Capacity, IntPtr.Zero, 0), ExceptionHandlingType.Throw);
                return target.ToString();
            }
            finally
            {
                if (Marshal.IsComObject(link))
                    Marshal.ReleaseComObject(link);
            }
        }

        /// <summary>Creates (or overwrites) the shortcut file pLinkPath pointing to pTarget.</summary>
        internal static void CreateShellShortcut(string pTarget, string pLinkPath)
        {
            IShellLinkW link = CreateShellLink();
            try
            {
                ExceptionHandler.HandleHResult(link.SetPath(pTarget), ExceptionHandlingType.Throw);
                ((IPersistFile)link).Save(pLinkPath, true);
            }
            finally
            {
                if (Marshal.IsComObject(link))
                    Marshal.ReleaseComObject(link);
            }
        }

        private static IShellLinkW CreateShellLink()
        {
            object link;
            ExceptionHandler.HandleHResult(ShellApi.NativeMethods.CoCreateInstance(ShellLinkGuids.CLSID_ShellLink, IntPtr.Zero, CLSCTX_INPROC_SERVER, typeof(IShellLinkW).GUID, out link), ExceptionHandlingType.Throw);
            return (IShellLinkW)link;
        }
    }
}
