// Linux stand-in for the Windows kernel32/user32 functions of NativeResources.Win32.cs (LoadLibraryEx,
// FreeLibrary, LoadString, LoadImage): there are no Windows DLLs with resource tables here. shell32.dll stands
// as a module whose string table holds only the title of the parent folder column ("In Folder", which the
// list's search results show); for every other module and string the callers fall back to their own.
using System;
using System.Text;

namespace RenneBex
{
    internal static partial class NativeResources
    {
        private const int ERROR_MOD_NOT_FOUND = 126;

        private static readonly IntPtr s_Shell32 = new IntPtr(0x32);

        private static IntPtr LoadLibraryEx(string lpFileName, IntPtr hFile, uint dwFlags)
        {
            if (string.Equals(lpFileName, "shell32.dll", StringComparison.OrdinalIgnoreCase))
                return s_Shell32;
            ShellApi.NativeMethods.SetLastError(ERROR_MOD_NOT_FOUND);
            return IntPtr.Zero;
        }

        private static bool FreeLibrary(IntPtr hModule)
        {
            return false;
        }

        private static int LoadString(IntPtr hInstance, uint uID, StringBuilder lpBuffer, int nBufferMax)
        {
            if (hInstance == s_Shell32 && uID == (uint)RES_ID_SHELL32.IDS_COLUMN_NAME)
            {
                lpBuffer.Append("In Folder");
                return lpBuffer.Length;
            }
            return 0;
        }

        private static IntPtr LoadImage(IntPtr hinst, IntPtr lpszName, uint uType, int cxDesired, int cyDesired, uint fuLoad)
        {
            return IntPtr.Zero;
        }
    }
}
