/*
 * Turns shell property values into display strings and looks up the shell's type name for a file
 * extension or for folders. GetFileType asks SHGetFileInfo about a made-up path, so no real file
 * is needed, and caches each successful answer in a static dictionary; the folder type name is
 * cached in its own field. VariantToString picks a formatting path by column: timestamps go
 * through GetDateTime, the property system formats most columns on Vista or later, and older
 * systems use byte-size formatting, GetFileType, joining of string arrays or plain ToString.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using RenneBex.Com;

namespace RenneBex
{
    /// <summary>
    /// Contains methods and routines to assist in working with the Windows Property System.
    /// </summary>
	public static class PropertySystemHelper
    {
        /// <summary>
        /// Keys are extensions with a leading dot, upper-cased invariantly, so "txt", ".txt" and
        /// ".TXT" share one entry; failed lookups are never stored.
        /// </summary>
        private static Dictionary<string, string> fileTypes = new Dictionary<string, string>();
        private static string cachedFolderType;
        private static string folderType
        {
            get
            {
                // Null means not asked yet; a failed call stores string.Empty, so it is not
                // retried.
                if (cachedFolderType == null)
                {
                    SHFILEINFO fi = new SHFILEINFO();
                    // SHGFI_USEFILEATTRIBUTES makes the shell answer from the name and the
                    // Directory attribute alone, so "test" need not exist.
                    IntPtr hImgSmall = ShellApi.NativeMethods.SHGetFileInfo("test", FileAttributes.Directory, ref fi, Marshal.SizeOf(fi.GetType()), SHGFI.SHGFI_TYPENAME | SHGFI.SHGFI_USEFILEATTRIBUTES);
                    if (!hImgSmall.Equals(IntPtr.Zero))
                        cachedFolderType = fi.szTypeName;
                    else
                        cachedFolderType = string.Empty;
                }
                return cachedFolderType;
            }
        }

        /// <summary>
        /// Returns the shell property system's file type for the given file extension.
        /// </summary>
        public static string GetFileType(string pExtension, bool pIsFolder)
        {
            if (pIsFolder)
                return folderType;

            // For example "txt" becomes ".txt", cached under ".TXT".
            if (!pExtension.StartsWith(".", StringComparison.Ordinal))
                pExtension = "." + pExtension;

            if (fileTypes.ContainsKey(pExtension.ToUpperInvariant()))
                return fileTypes[pExtension.ToUpperInvariant()];
            
            if (pExtension == null)
                throw new ArgumentNullException("pExtension");

            // Only the extension matters here, because the call below uses
            // SHGFI_USEFILEATTRIBUTES; e.g. "<system dir>\test.txt".
            IComparable file = System.Environment.SystemDirectory + "\\test" + pExtension;
            SHFILEINFO fi = new SHFILEINFO();
            IntPtr hImgSmall = ShellApi.NativeMethods.SHGetFileInfo(file as string, FileAttributes.Normal, ref fi, Marshal.SizeOf(fi.GetType()), SHGFI.SHGFI_TYPENAME | SHGFI.SHGFI_USEFILEATTRIBUTES);
            // Returns empty without caching, so the next call for this extension asks the shell
            // again.
            if (hImgSmall.Equals(IntPtr.Zero))
                return string.Empty;

            fileTypes.Add(pExtension.ToUpperInvariant(), fi.szTypeName);

            return fi.szTypeName;
        }

        public static string VariantToString(object pVariant, SHCOLUMNID pColumnType)
        {
            if (pVariant == null)
                return string.Empty;

            // The three time columns are handled first, on any OS version.
            if (pColumnType.Equals(SHCOLUMNID.ShellColumnAccessTime)
                || pColumnType.Equals(SHCOLUMNID.ShellColumnCreateTime)
                || pColumnType.Equals(SHCOLUMNID.ShellColumnWriteTime)
               )
            {
                return GetDateTime(pVariant);
            }

            // On Vista or later every remaining column goes to the property system, so the
            // branches below run only on earlier Windows; the size column goes there on any
            // version.
            if (OSVersion.IsVistaOrLater || pColumnType.Equals(SHCOLUMNID.ShellColumnSize))
            {
                return GetFormattedPropertyDescription(pVariant, pColumnType);
            }

            if (pColumnType.Equals(SHCOLUMNID.ShellColumnVolumeFreeSize))
            {
                // The two volume columns differ only in the flag passed to FormatByteSize.
                return ShellApi.NativeMethods.FormatByteSize(GetFileSize(pVariant), true);
            }

            if (pColumnType.Equals(SHCOLUMNID.ShellColumnVolumeFullCapacity))
            {
                return ShellApi.NativeMethods.FormatByteSize(GetFileSize(pVariant), false);
            }

            if (pColumnType.Equals(SHCOLUMNID.ShellColumnElementType))
            {
                return GetFileType(pVariant.ToString(), false);
            }

            // An array like {"a", "b"} gives "a; b"; an empty array gives "".
            string[] values = pVariant as string[];
            if (values is string[])
            {
                string value = string.Empty;
                for (int i = 0; i < values.Length; i++)
                {
                    if (i > 0)
                        value += "; ";
                    value += values[i];
                }
                return value;
            }

            return pVariant.ToString();
        }

        static string GetFormattedPropertyDescription(object variant, SHCOLUMNID pColumnType)
        {
            string pcsz = null;

            Guid piidProperty = ShellApi.IID_IPropertyDescription;
            IPropertyDescription propertyDescription = null;

            /* HRESULT */
            int hresult = ShellApi.NativeMethods.PSGetPropertyDescription(ref pColumnType, ref piidProperty, out propertyDescription);
            // Both failure points in this method fall back to the value's ToString.
            if (!ShellApi.Succeeded(hresult))
                return variant.ToString();

            PropertyDescriptionFormatOptions pdfFlags = PropertyDescriptionFormatOptions.None;
            // The size column is formatted with AlwaysKB; every other column uses no flags.
            if (pColumnType.Equals(SHCOLUMNID.ShellColumnSize))
                pdfFlags = PropertyDescriptionFormatOptions.AlwaysKB;

            pcsz = string.Empty;
            hresult = propertyDescription.FormatForDisplay(ref variant, pdfFlags, out pcsz);
            if (!ShellApi.Succeeded(hresult))
                return variant.ToString();

            return pcsz;
        }

        static string GetDateTime(object dt)
        {
            if (dt is DateTime)
                return DateTime.SpecifyKind((DateTime)dt, DateTimeKind.Utc).ToLocalTime().ToString();

            // Non-DateTime values, such as a boxed string, yield an empty string.
            return string.Empty;
        }

        static long GetFileSize(object fileLengthString)
        {
            long fileSize;
            bool success = long.TryParse(fileLengthString.ToString(), out fileSize);
            // Text that does not parse as a long, such as "", yields 0.
            return (success ? fileSize : 0);
        }
    }
}
