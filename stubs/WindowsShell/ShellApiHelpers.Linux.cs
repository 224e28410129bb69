// Linux stand-in for the Windows shell32 function of ShellApiHelpers in ShellApiHelpers.Win32.cs
// (SHCreateDirectoryEx), done with System.IO.
using System;
using System.IO;

namespace RenneBex
{
    internal static partial class ShellApiHelpers
    {
        /// <summary>Creates the folder and its missing parents; returns a Win32 error code as the shell does.</summary>
        private static int SHCreateDirectoryEx(IntPtr hwnd, string pszPath, IntPtr psa)
        {
            if (string.IsNullOrEmpty(pszPath) || !Path.IsPathRooted(pszPath))
                return 161; // ERROR_BAD_PATHNAME
            if (Directory.Exists(pszPath))
                return ERROR_ALREADY_EXISTS;
            if (File.Exists(pszPath))
                return ERROR_FILE_EXISTS;
            try
            {
                Directory.CreateDirectory(pszPath);
                return ERROR_SUCCESS;
            }
            catch (UnauthorizedAccessException)
            {
                return 5; // ERROR_ACCESS_DENIED
            }
            catch (PathTooLongException)
            {
                return 206; // ERROR_FILENAME_EXCED_RANGE
            }
            catch (IOException)
            {
                return 3; // ERROR_PATH_NOT_FOUND
            }
        }
    }
}
