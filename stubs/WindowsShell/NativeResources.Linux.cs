// Linux stand-in for the Windows kernel32/user32 functions of NativeResources.Win32.cs (LoadLibraryEx,
// FreeLibrary, LoadString, LoadImage): there are no Windows DLLs with resource tables here, so no module
// loads and the callers fall back to the library's own strings.
using System;
using System.Text;

namespace RenneBex
{
    internal static partial class NativeResources
    {
        private const int ERROR_MOD_NOT_FOUND = 126;

        private static IntPtr LoadLibraryEx(string lpFileName, IntPtr hFile, uint dwFlags)
        {
            ShellApi.NativeMethods.SetLastError(ERROR_MOD_NOT_FOUND);
            return IntPtr.Zero;
        }

        private static bool FreeLibrary(IntPtr hModule)
        {
            return false;
        }

        private static int LoadString(IntPtr hInstance, uint uID, StringBuilder lpBuffer, int nBufferMax)
        {
            return 0;
        }

        private static IntPtr LoadImage(IntPtr hinst, IntPtr lpszName, uint uType, int cxDesired, int cyDesired, uint fuLoad)
        {
            return IntPtr.Zero;
        }
    }
}
