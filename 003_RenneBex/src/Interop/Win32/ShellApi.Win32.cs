/*
 * Gathers the Win32, COM and shell imports ShellApi relies on, grouped by exporting library.
 * Results pass between them as raw handles and pointers. A PIDL from SHParseDisplayName,
 * ILCreateFromPathW, SHGetSpecialFolderLocation or SHGetKnownFolderIDList can be walked with
 * ILGetNext or copied with ILClone, and the caller owns and must free each one. The COM and
 * several shell calls return HRESULTs instead of throwing. Imports marked SetLastError leave their
 * error for Marshal.GetLastWin32Error.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Text;

namespace RenneBex
{
    public static partial class ShellApi
    {
        internal static partial class NativeMethods
        {
            // user32
            [DllImport("user32.dll", CharSet = CharSet.Unicode, EntryPoint = "SendMessageW")]
            public static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

            /// <summary>
            /// HDITEM goes by ref; the header control reads its mask to decide which fields to read
            /// or fill.
            /// </summary>
            [DllImport("user32.dll", CharSet = CharSet.Unicode, EntryPoint = "SendMessageW")]
            public static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, ref HDITEM lParam);

            /// <summary>
            /// LVITEM goes by ref; mask, iItem and iSubItem must be set before the call, and the
            /// list view writes requested fields back.
            /// </summary>
            [DllImport("user32.dll", CharSet = CharSet.Unicode, EntryPoint = "SendMessageW")]
            public static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, ref LVITEM lParam);

            // kernel32
            [DllImport("kernel32.dll", CharSet = CharSet.Unicode, ExactSpelling = true, SetLastError = true)]
            public static extern IntPtr FindFirstFileW(string lpFileName, out WIN32_FIND_DATA lpFindFileData);

            /// <summary>
            /// Returns false when enumeration ends; loop until then and close the handle
            /// afterwards.
            /// </summary>
            [DllImport("kernel32.dll", CharSet = CharSet.Unicode, ExactSpelling = true, SetLastError = true)]
            [return: MarshalAs(UnmanagedType.Bool)]
            public static extern bool FindNextFileW(IntPtr hFindFile, out WIN32_FIND_DATA lpFindFileData);

            /// <summary>
            /// Closes a handle from FindFirstFileW exactly once, even if enumeration stops early;
            /// FindFirstFileW signals failure with INVALID_HANDLE_VALUE, not zero, and that value
            /// must not be passed here.
            /// </summary>
            [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
            [return: MarshalAs(UnmanagedType.Bool)]
            public static extern bool FindClose(IntPtr hFindFile);

            /// <summary>
            /// RtlMoveMemory copies length bytes and handles overlapping source and destination
            /// ranges.
            /// </summary>
            [DllImport("kernel32.dll", CharSet = CharSet.Unicode, EntryPoint = "RtlMoveMemory")]
            public static extern void CopyMemory(IntPtr destination, IntPtr source, int length);

            /// <summary>
            /// Fills the struct with the current local date and time; there is no error result to
            /// check.
            /// </summary>
            [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
            public static extern void GetLocalTime(out Com.SYSTEMTIME lpSystemTime);

            /// <summary>
            /// Returns characters copied without the terminator, or the required size with the
            /// terminator if the buffer is short. For example, a 25-character long path with
            /// cchBuffer 10 returns 26, so the caller grows the buffer and retries; zero means
            /// failure.
            /// </summary>
            [DllImport("kernel32.dll", CharSet = CharSet.Unicode, EntryPoint = "GetLongPathNameW", SetLastError = true)]
            public static extern uint GetLongPathName(string lpszShortPath, StringBuilder lpszLongPath, uint cchBuffer);

            /// <summary>
            /// Returns zero on failure; the memory belongs to the caller until freed or handed to a
            /// stream created with fDeleteOnRelease set.
            /// </summary>
            [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
            public static extern IntPtr GlobalAlloc(uint uFlags, UIntPtr dwBytes);

            [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
            public static extern void SetLastError(int dwErrCode);

            // gdi32
            [DllImport("gdi32.dll", CharSet = CharSet.Unicode)]
            [return: MarshalAs(UnmanagedType.Bool)]
            public static extern bool DeleteObject(IntPtr hObject);

            // ole32
            [DllImport("ole32.dll", CharSet = CharSet.Unicode)]
            public static extern int CoCreateInstance([MarshalAs(UnmanagedType.LPStruct)] Guid rclsid, IntPtr pUnkOuter, uint dwClsContext,
                [MarshalAs(UnmanagedType.LPStruct)] Guid riid, [MarshalAs(UnmanagedType.Interface)] out object ppv);

            /// <summary>
            /// reserved must be zero.
            /// </summary>
            [DllImport("ole32.dll", CharSet = CharSet.Unicode)]
            public static extern int CreateBindCtx(int reserved, out IBindCtx ppbc);

            /// <summary>
            /// With fDeleteOnRelease true, releasing the stream frees hGlobal; passing zero for
            /// hGlobal makes the stream allocate its own memory.
            /// </summary>
            [DllImport("ole32.dll", CharSet = CharSet.Unicode)]
            public static extern int CreateStreamOnHGlobal(IntPtr hGlobal, [MarshalAs(UnmanagedType.Bool)] bool fDeleteOnRelease, out IStream ppstm);

            // shell32
            [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
            public static extern int SHGetDesktopFolder(out IShellFolder ppshf);

            /// <summary>
            /// The returned PIDL is allocated for the caller, who frees it with the COM task
            /// allocator.
            /// </summary>
            [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
            public static extern int SHGetSpecialFolderLocation(IntPtr hwndOwner, CSIDL nFolder, out IntPtr ppidl);

            /// <summary>
            /// Returns the next item in the list, or zero when pidl is already the last one.
            /// </summary>
            [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
            public static extern IntPtr ILGetNext(IntPtr pidl);

            /// <summary>
            /// The copy is a separate allocation and must be freed independently of its source.
            /// </summary>
            [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
            public static extern IntPtr ILClone(IntPtr pidl);

            /// <summary>
            /// Returns zero for a path it cannot resolve; a non-zero result is owned by the caller.
            /// </summary>
            [DllImport("shell32.dll", CharSet = CharSet.Unicode, ExactSpelling = true)]
            public static extern IntPtr ILCreateFromPathW(string pszPath);

            /// <summary>
            /// The meaning of the return value depends on uFlags: with a system icon index request
            /// it is an image list handle, otherwise non-zero means success; cbFileInfo must be the
            /// size of SHFILEINFO.
            /// </summary>
            [DllImport("shell32.dll", CharSet = CharSet.Unicode, EntryPoint = "SHGetFileInfoW")]
            public static extern IntPtr SHGetFileInfo(string pszPath, FileAttributes dwFileAttributes, ref SHFILEINFO psfi, int cbFileInfo, SHGFI uFlags);

            /// <summary>
            /// punk is a raw IUnknown pointer; the output PIDL belongs to the caller.
            /// </summary>
            [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
            public static extern int SHGetIDListFromObject(IntPtr punk, out IntPtr ppidl);

            /// <summary>
            /// A zero hToken requests the folder for the current user.
            /// </summary>
            [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
            public static extern int SHGetKnownFolderIDList([MarshalAs(UnmanagedType.LPStruct)] Guid rfid, uint dwFlags, IntPtr hToken, out IntPtr ppidl);

            /// <summary>
            /// sfgaoIn selects which attributes to query, and psfgaoOut returns their values; pbc
            /// may be zero.
            /// </summary>
            [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
            public static extern int SHParseDisplayName(string pszName, IntPtr pbc, out IntPtr ppidl, uint sfgaoIn, out uint psfgaoOut);

            // shlwapi
            [DllImport("shlwapi.dll", CharSet = CharSet.Unicode, EntryPoint = "PathMatchSpecW")]
            [return: MarshalAs(UnmanagedType.Bool)]
            public static extern bool PathMatchSpec(string pszFile, string pszSpec);

            /// <summary>
            /// Compares runs of digits by numeric value, so file2 sorts before file10, unlike an
            /// ordinal comparison.
            /// </summary>
            [DllImport("shlwapi.dll", CharSet = CharSet.Unicode, ExactSpelling = true)]
            public static extern int StrCmpLogicalW(string psz1, string psz2);

            /// <summary>
            /// Attaches autocompletion to an edit control; dwFlags chooses the sources, such as
            /// file system or URLs.
            /// </summary>
            [DllImport("shlwapi.dll", CharSet = CharSet.Unicode)]
            public static extern int SHAutoComplete(IntPtr hwndEdit, SHACF dwFlags);

            /// <summary>
            /// Creates a COM object whose reference count is kept in the integer pcRef refers to.
            /// </summary>
            [DllImport("shlwapi.dll", CharSet = CharSet.Unicode)]
            public static extern int SHCreateThreadRef(ref int pcRef, [MarshalAs(UnmanagedType.IUnknown)] out object ppunk);

            /// <summary>
            /// Stores punk as the calling thread's reference object, which shell components can
            /// AddRef to keep the thread running.
            /// </summary>
            [DllImport("shlwapi.dll", CharSet = CharSet.Unicode)]
            public static extern int SHSetThreadRef([MarshalAs(UnmanagedType.IUnknown)] object punk);

            /// <summary>
            /// Calls SetSite on punk when it supports a site; a null punkSite drops the previous
            /// site.
            /// </summary>
            [DllImport("shlwapi.dll", CharSet = CharSet.Unicode)]
            public static extern int IUnknown_SetSite([MarshalAs(UnmanagedType.IUnknown)] object punk, [MarshalAs(UnmanagedType.IUnknown)] object punkSite);

            /// <summary>
            /// Shows about three significant digits, so 1536 bytes becomes 1.50 KB; cchBuf counts
            /// characters, not bytes.
            /// </summary>
            [DllImport("shlwapi.dll", CharSet = CharSet.Unicode)]
            private static extern int StrFormatByteSizeEx(ulong ull, int flags, StringBuilder pszBuf, uint cchBuf);

            /// <summary>
            /// pidl is needed when the STRRET holds an offset into that ID list; a STRRET holding
            /// an allocated string is freed by this call.
            /// </summary>
            [DllImport("shlwapi.dll", CharSet = CharSet.Unicode, EntryPoint = "StrRetToBufW")]
            public static extern int StrRetToBuf(ref STRRET pstr, IntPtr pidl, StringBuilder pszBuf, uint cchBuf);

            // propsys
            [DllImport("propsys.dll", CharSet = CharSet.Unicode)]
            public static extern int PSGetPropertyDescription(ref SHCOLUMNID propkey, ref Guid riid, out IPropertyDescription ppv);

            /// <summary>
            /// Converts to a VARIANT marshalled as a managed object; types with no VARIANT form
            /// return a failing HRESULT.
            /// </summary>
            [DllImport("propsys.dll", CharSet = CharSet.Unicode)]
            public static extern int PropVariantToVariant(ref PropVariant pPropVar, out object pVar);

            // mpr
            [DllImport("mpr.dll", CharSet = CharSet.Unicode, EntryPoint = "WNetGetConnectionW")]
            public static extern int WNetGetConnection(string lpLocalName, StringBuilder lpRemoteName, ref int lpnLength);

            // msvcrt
            [DllImport("msvcrt.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
            public static extern int _fpreset();
        }
    }
}
