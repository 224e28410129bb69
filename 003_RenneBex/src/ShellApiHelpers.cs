using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace RenneBex
{
    /// <summary>
    /// Shell operations that tell the shell about their outcome.
    /// </summary>
    internal static partial class ShellApiHelpers
    {
        private const int ERROR_SUCCESS = 0;
        private const int ERROR_FILE_EXISTS = 80;
        private const int ERROR_ALREADY_EXISTS = 183;
        private const uint CLSCTX_INPROC_SERVER = 0x1;
        private const uint STGM_READ = 0x0;
        private const int DSFT_DETECT = 1;

        /// <summary>
        /// Creates the folder and any missing parent folders through the shell, which notifies
        /// its views. False when it already exists; a Win32Exception when it cannot be created.
        /// </summary>
        internal static bool CreateDirectory(string path)
        {
            int error = SHCreateDirectoryEx(IntPtr.Zero, path, IntPtr.Zero);
            if (error == ERROR_SUCCESS)
                return true;
            if (error == ERROR_ALREADY_EXISTS || error == ERROR_FILE_EXISTS)
                return false;
            throw new Win32Exception(error);
        }

        /// <summary>
        /// The file system path of the library's default save folder; null when the id list is no
        /// library, before Windows 7, or when the shell fails.
        /// </summary>
        internal static string GetDefaultSavePathFromLibrary(ItemIdList itemIdList)
        {
            if (!OSVersion.IsWindows7OrLater || ItemIdList.IsNullOrInvalid(itemIdList) || itemIdList.NativeShellItem == null)
                return null;
            object instance;
            if (!ShellApi.Succeeded(ShellApi.NativeMethods.CoCreateInstance(ShellLibraryGuids.CLSID_ShellLibrary, IntPtr.Zero, CLSCTX_INPROC_SERVER, typeof(IShellLibrary).GUID, out instance)))
                return null;
            IShellLibrary library = (IShellLibrary)instance;
            try
            {
                Guid iid = typeof(IShellItemNative).GUID;
                IShellItemNative folder;
                IntPtr path;
                if (!ShellApi.Succeeded(library.LoadLibraryFromItem(itemIdList.NativeShellItem, STGM_READ))
                    || !ShellApi.Succeeded(library.GetDefaultSaveFolder(DSFT_DETECT, ref iid, out folder))
                    || !ShellApi.Succeeded(folder.GetDisplayName(SIGDN.SIGDN_FILESYSPATH, out path)))
                    return null;
                try
                {
                    return Marshal.PtrToStringUni(path);
                }
                finally
                {
                    Marshal.FreeCoTaskMem(path);
                }
            }
            finally
            {
                if (Marshal.IsComObject(library))
                    Marshal.ReleaseComObject(library);
            }
        }
    }
}
