using System;
using System.Drawing;
using System.Text;

namespace RenneBex
{
    /// <summary>
    /// Strings and bitmaps from the resources of system DLLs, so the controls show the texts
    /// Windows shows in the user's language.
    /// </summary>
    internal static partial class NativeResources
    {
        /// <summary>Ids of strings in the string table of shell32.dll.</summary>
        internal enum RES_ID_SHELL32 : uint
        {
            ControlPanel_Vista = 30397,
            NetPlaces = 4161,
            IDS_COLUMN_NAME = 8976,
            IDS_FOLDER_EMPTY_GENERIC = 6331,
            IDS_SEARCH = 34121,
            SearchResultsIn = 9245,
            Computer_Vista = 16888,
            Computer_Pre_Vista = 30320,
            Network2 = 32012
        }

        private const uint LOAD_LIBRARY_AS_DATAFILE = 0x00000002;
        private const uint IMAGE_BITMAP = 0;
        private const uint LR_CREATEDIBSECTION = 0x00002000;

        /// <summary>The string of shell32.dll, or an empty string.</summary>
        internal static string GetShell32ResourceString(RES_ID_SHELL32 id)
        {
            return GetResourceString((uint)id, "shell32.dll", string.Empty);
        }

        internal static string GetResourceString(int id, string dll, string fallback)
        {
            return GetResourceString((uint)id, dll, fallback);
        }

        internal static string GetResourceString(uint id, string dll, string fallback)
        {
            return GetResourceString(id, 0u, dll, fallback);
        }

        /// <summary>
        /// The string of the DLL's string table, or the fallback when the DLL or the string is
        /// missing. loadFlags are added to the LoadLibraryEx flags the DLL is loaded with.
        /// </summary>
        internal static string GetResourceString(uint id, uint loadFlags, string dll, string fallback)
        {
            IntPtr module = LoadLibraryEx(dll, IntPtr.Zero, LOAD_LIBRARY_AS_DATAFILE | loadFlags);
            if (module == IntPtr.Zero)
                return fallback;
            try
            {
                StringBuilder text = new StringBuilder(1024);
                return LoadString(module, id, text, text.Capacity) > 0 ? text.ToString() : fallback;
            }
            finally
            {
                FreeLibrary(module);
            }
        }

        /// <summary>Loads a bitmap resource of the DLL; false when it is missing.</summary>
        internal static bool GetResourceBitmap(out Bitmap bitmap, string dll, int id)
        {
            bitmap = null;
            IntPtr module = LoadLibraryEx(dll, IntPtr.Zero, LOAD_LIBRARY_AS_DATAFILE);
            if (module == IntPtr.Zero)
                return false;
            try
            {
                IntPtr hBitmap = LoadImage(module, new IntPtr(id), IMAGE_BITMAP, 0, 0, LR_CREATEDIBSECTION);
                if (hBitmap == IntPtr.Zero)
                    return false;
                try
                {
                    bitmap = Image.FromHbitmap(hBitmap);
                }
                finally
                {
                    ShellApi.NativeMethods.DeleteObject(hBitmap);
                }
                return true;
            }
            finally
            {
                FreeLibrary(module);
            }
        }
    }
}
