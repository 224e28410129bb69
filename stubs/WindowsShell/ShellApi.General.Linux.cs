// Linux stand-in for the Windows user32, kernel32, gdi32, ole32, shlwapi, propsys, mpr and msvcrt functions of
// ShellApi.NativeMethods in ShellApi.Win32.cs that are not about the shell namespace: SendMessageW,
// FindFirstFileW/FindNextFileW/FindClose (over System.IO), CopyMemory, GetLocalTime, GetLongPathNameW, GlobalAlloc,
// SetLastError, DeleteObject, CoCreateInstance, CreateBindCtx, CreateStreamOnHGlobal, PathMatchSpecW,
// StrCmpLogicalW, SHAutoComplete, SHCreateThreadRef, SHSetThreadRef, IUnknown_SetSite, StrFormatByteSizeEx,
// PSGetPropertyDescription, PropVariantToVariant, WNetGetConnectionW and _fpreset, done in managed code.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using FILETIME = System.Runtime.InteropServices.ComTypes.FILETIME;

namespace RenneBex
{
    public static partial class ShellApi
    {
        internal static partial class NativeMethods
        {
            private const int ERROR_FILE_NOT_FOUND = 2;
            private const int ERROR_PATH_NOT_FOUND = 3;
            private const int ERROR_ACCESS_DENIED = 5;
            private const int ERROR_INVALID_HANDLE = 6;
            private const int ERROR_NO_MORE_FILES = 18;
            private const int ERROR_BAD_DEVICE = 1200;
            private const int HRESULT_ERROR_INSUFFICIENT_BUFFER = unchecked((int)0x8007007A);
            private const int E_NOTIMPL = unchecked((int)0x80004001);
            private const int E_NOINTERFACE = unchecked((int)0x80004002);
            private const int E_INVALIDARG = unchecked((int)0x80070057);
            private const int REGDB_E_CLASSNOTREG = unchecked((int)0x80040154);
            private const int DISP_E_TYPEMISMATCH = unchecked((int)0x80020005);
            private const uint GMEM_ZEROINIT = 0x0040;
            private const long FileTimeEpochTicks = 504911232000000000; // 1601-01-01 UTC

            /// <summary>Mono keeps the code that Marshal.GetLastWin32Error reads behind this internal setter.</summary>
            private static readonly MethodInfo s_SetLastWin32Error = typeof(Marshal).GetMethod("SetLastWin32Error", BindingFlags.Static | BindingFlags.NonPublic);

            /// <summary>Open find handles with the entries still to be returned.</summary>
            private static readonly Dictionary<IntPtr, Queue<WIN32_FIND_DATA>> s_Finds = new Dictionary<IntPtr, Queue<WIN32_FIND_DATA>>();
            private static long s_LastFind;

            /// <summary>Sizes of the blocks handed out by GlobalAlloc.</summary>
            private static readonly Dictionary<IntPtr, int> s_GlobalSizes = new Dictionary<IntPtr, int>();

            [ThreadStatic]
            private static object s_ThreadRef;

            [ComImport, Guid("FC4801A3-2BA9-11CF-A229-00AA003D7352"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
            private interface IObjectWithSite
            {
                [PreserveSig]
                int SetSite([MarshalAs(UnmanagedType.IUnknown)] object pUnkSite);

                [PreserveSig]
                int GetSite(ref Guid riid, out IntPtr ppvSite);
            }

            // Messages to native list views and headers: Mono's managed ListView has no native window procedure to answer them.
            public static IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam)
            {
                return IntPtr.Zero;
            }

            public static IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, ref HDITEM lParam)
            {
                return IntPtr.Zero;
            }

            public static IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, ref LVITEM lParam)
            {
                return IntPtr.Zero;
            }

            /// <summary>
            /// Finds the entries of a folder whose names match the last part of lpFileName (Windows wildcards, case
            /// ignored; without wildcards the one named entry). As on Windows "." and ".." come first for folders
            /// below the root.
            /// </summary>
            public static IntPtr FindFirstFileW(string lpFileName, out WIN32_FIND_DATA lpFindFileData)
            {
                lpFindFileData = new WIN32_FIND_DATA();
                string path = lpFileName.StartsWith(@"\\?\", StringComparison.Ordinal) ? lpFileName.Substring(4) : lpFileName;
                int slash = path.LastIndexOf(Path.DirectorySeparatorChar);
                string folder = slash < 0 ? "." : path.Substring(0, Math.Max(slash, 1));
                string pattern = path.Substring(slash + 1);
                if (!Directory.Exists(folder))
                {
                    SetLastError(ERROR_PATH_NOT_FOUND);
                    return new IntPtr(-1);
                }
                Queue<WIN32_FIND_DATA> found = new Queue<WIN32_FIND_DATA>();
                try
                {
                    DirectoryInfo directory = new DirectoryInfo(folder);
                    if (pattern.IndexOfAny(new[] { '*', '?' }) < 0)
                    {
                        string entry = Path.Combine(folder, pattern);
                        if (pattern.Length > 0 && Directory.Exists(entry))
                            AddFindData(found, pattern, new DirectoryInfo(entry));
                        else if (pattern.Length > 0 && File.Exists(entry))
                            AddFindData(found, pattern, new FileInfo(entry));
                    }
                    else
                    {
                        if (directory.Parent != null && MatchesMask(".", pattern))
                            AddFindData(found, ".", directory);
                        if (directory.Parent != null && MatchesMask("..", pattern))
                            AddFindData(found, "..", directory.Parent);
                        foreach (FileSystemInfo info in directory.GetFileSystemInfos())
                        {
                            if (MatchesMask(info.Name, pattern))
                                AddFindData(found, info.Name, info);
                        }
                    }
                }
                catch (UnauthorizedAccessException)
                {
                    SetLastError(ERROR_ACCESS_DENIED);
                    return new IntPtr(-1);
                }
                if (found.Count == 0)
                {
                    SetLastError(ERROR_FILE_NOT_FOUND);
                    return new IntPtr(-1);
                }
                lpFindFileData = found.Dequeue();
                IntPtr handle = new IntPtr(Interlocked.Increment(ref s_LastFind));
                lock (s_Finds)
                    s_Finds.Add(handle, found);
                return handle;
            }

            /// <summary>Adds the entry, unless it vanished before its data could be read.</summary>
            private static void AddFindData(Queue<WIN32_FIND_DATA> found, string name, FileSystemInfo info)
            {
                WIN32_FIND_DATA data = new WIN32_FIND_DATA();
                try
                {
                    FileInfo file = info as FileInfo;
                    long size = file != null ? file.Length : 0;
                    data.dwFileAttributes = info.Attributes;
                    data.ftCreationTime = ToFileTime(info.CreationTimeUtc);
                    data.ftLastAccessTime = ToFileTime(info.LastAccessTimeUtc);
                    data.ftLastWriteTime = ToFileTime(info.LastWriteTimeUtc);
                    data.nFileSizeHigh = (uint)(size >> 32);
                    data.nFileSizeLow = (uint)size;
                }
                catch (IOException)
                {
                    return;
                }
                data.cFileName = name;
                data.cAlternateFileName = string.Empty;
                found.Enqueue(data);
            }

            private static FILETIME ToFileTime(DateTime utc)
            {
                long time = Math.Max(0, utc.Ticks - FileTimeEpochTicks);
                return new FILETIME { dwLowDateTime = unchecked((int)time), dwHighDateTime = (int)(time >> 32) };
            }

            public static bool FindNextFileW(IntPtr hFindFile, out WIN32_FIND_DATA lpFindFileData)
            {
                lpFindFileData = new WIN32_FIND_DATA();
                Queue<WIN32_FIND_DATA> found;
                lock (s_Finds)
                {
                    if (!s_Finds.TryGetValue(hFindFile, out found))
                    {
                        SetLastError(ERROR_INVALID_HANDLE);
                        return false;
                    }
                }
                if (found.Count == 0)
                {
                    SetLastError(ERROR_NO_MORE_FILES);
                    return false;
                }
                lpFindFileData = found.Dequeue();
                return true;
            }

            public static bool FindClose(IntPtr hFindFile)
            {
                lock (s_Finds)
                {
                    if (s_Finds.Remove(hFindFile))
                        return true;
                }
                SetLastError(ERROR_INVALID_HANDLE);
                return false;
            }

            /// <summary>Copies length bytes; the blocks may overlap.</summary>
            public static unsafe void CopyMemory(IntPtr destination, IntPtr source, int length)
            {
                Buffer.MemoryCopy((void*)source, (void*)destination, length, length);
            }

            public static void GetLocalTime(out Com.SYSTEMTIME lpSystemTime)
            {
                DateTime now = DateTime.Now;
                lpSystemTime = new Com.SYSTEMTIME
                {
                    wYear = (ushort)now.Year,
                    wMonth = (ushort)now.Month,
                    wDayOfWeek = (ushort)now.DayOfWeek,
                    wDay = (ushort)now.Day,
                    wHour = (ushort)now.Hour,
                    wMinute = (ushort)now.Minute,
                    wSecond = (ushort)now.Second,
                    wMilliseconds = (ushort)now.Millisecond
                };
            }

            /// <summary>
            /// There are no short (8.3) names here: the long path of an existing file or folder is the path itself.
            /// Returns its length, the buffer size needed when cchBuffer is too small, or 0 when it does not exist.
            /// </summary>
            public static uint GetLongPathName(string lpszShortPath, StringBuilder lpszLongPath, uint cchBuffer)
            {
                if (!File.Exists(lpszShortPath) && !Directory.Exists(lpszShortPath))
                {
                    SetLastError(ERROR_FILE_NOT_FOUND);
                    return 0;
                }
                if (lpszShortPath.Length >= cchBuffer)
                    return (uint)lpszShortPath.Length + 1;
                lpszLongPath.Length = 0;
                lpszLongPath.Append(lpszShortPath);
                return (uint)lpszShortPath.Length;
            }

            /// <summary>A block of unmanaged memory (zeroed with GMEM_ZEROINIT); its size is kept for CreateStreamOnHGlobal.</summary>
            public static IntPtr GlobalAlloc(uint uFlags, UIntPtr dwBytes)
            {
                int size = checked((int)dwBytes.ToUInt64());
                IntPtr memory = Marshal.AllocHGlobal(Math.Max(size, 1));
                if ((uFlags & GMEM_ZEROINIT) != 0)
                    Marshal.Copy(new byte[size], 0, memory, size);
                lock (s_GlobalSizes)
                    s_GlobalSizes.Add(memory, size);
                return memory;
            }

            public static void SetLastError(int dwErrCode)
            {
                if (s_SetLastWin32Error != null)
                    s_SetLastWin32Error.Invoke(null, new object[] { dwErrCode });
            }

            public static bool DeleteObject(IntPtr hObject)
            {
                return hObject != IntPtr.Zero;
            }

            /// <summary>No COM classes are registered here.</summary>
            public static int CoCreateInstance(Guid rclsid, IntPtr pUnkOuter, uint dwClsContext, Guid riid, out object ppv)
            {
                ppv = null;
                return REGDB_E_CLASSNOTREG;
            }

            /// <summary>There are no monikers here to bind, so no bind context is made.</summary>
            public static int CreateBindCtx(int reserved, out IBindCtx ppbc)
            {
                ppbc = null;
                return E_NOTIMPL;
            }

            /// <summary>
            /// A stream in memory holding the current content of the block (empty for IntPtr.Zero). With
            /// fDeleteOnRelease the stream owns the block, which is freed once its content is taken over.
            /// </summary>
            public static int CreateStreamOnHGlobal(IntPtr hGlobal, bool fDeleteOnRelease, out IStream ppstm)
            {
                ppstm = null;
                MemoryStream stream = new MemoryStream();
                if (hGlobal != IntPtr.Zero)
                {
                    int size;
                    lock (s_GlobalSizes)
                    {
                        if (!s_GlobalSizes.TryGetValue(hGlobal, out size))
                            return E_INVALIDARG;
                        if (fDeleteOnRelease)
                            s_GlobalSizes.Remove(hGlobal);
                    }
                    byte[] content = new byte[size];
                    Marshal.Copy(hGlobal, content, 0, size);
                    stream.Write(content, 0, size);
                    stream.Position = 0;
                    if (fDeleteOnRelease)
                        Marshal.FreeHGlobal(hGlobal);
                }
                ppstm = new StreamWrapper(stream);
                return 0;
            }

            /// <summary>
            /// True when the name matches one of the ';'-separated masks (leading blanks of a mask ignored;
            /// '*' any run of characters, '?' one character, case ignored); "*.*" matches every name.
            /// </summary>
            public static bool PathMatchSpec(string pszFile, string pszSpec)
            {
                if (pszFile == null || pszSpec == null)
                    return false;
                if (pszSpec == "*.*")
                    return true;
                foreach (string mask in pszSpec.Split(';'))
                {
                    if (MatchesMask(pszFile, mask.TrimStart(' ')))
                        return true;
                }
                return false;
            }

            private static bool MatchesMask(string name, string mask)
            {
                int n = 0, m = 0, starMask = -1, starName = 0;
                while (n < name.Length)
                {
                    if (m < mask.Length && mask[m] == '*')
                    {
                        starMask = m++;
                        starName = n;
                    }
                    else if (m < mask.Length && (mask[m] == '?' || char.ToUpperInvariant(mask[m]) == char.ToUpperInvariant(name[n])))
                    {
                        m++;
                        n++;
                    }
                    else if (starMask >= 0)
                    {
                        // Let the last '*' take one more character and retry.
                        m = starMask + 1;
                        n = ++starName;
                    }
                    else
                        return false;
                }
                while (m < mask.Length && mask[m] == '*')
                    m++;
                return m == mask.Length;
            }

            /// <summary>
            /// Compares like Explorer sorts names: runs of digits by their numeric value ("file2" before "file10"),
            /// everything else in culture order with case ignored.
            /// </summary>
            public static int StrCmpLogicalW(string psz1, string psz2)
            {
                string a = psz1 ?? string.Empty, b = psz2 ?? string.Empty;
                int i = 0, j = 0;
                while (i < a.Length && j < b.Length)
                {
                    int endA = RunEnd(a, i), endB = RunEnd(b, j);
                    int result;
                    if (IsDigit(a[i]) && IsDigit(b[j]))
                    {
                        int startA = i, startB = j;
                        while (startA < endA - 1 && a[startA] == '0')
                            startA++;
                        while (startB < endB - 1 && b[startB] == '0')
                            startB++;
                        result = endA - startA != endB - startB
                            ? (endA - startA).CompareTo(endB - startB)
                            : string.CompareOrdinal(a, startA, b, startB, endA - startA);
                    }
                    else
                        result = string.Compare(a, i, b, j, Math.Max(endA - i, endB - j), CultureInfo.CurrentCulture, CompareOptions.IgnoreCase);
                    if (result != 0)
                        return Math.Sign(result);
                    i = endA;
                    j = endB;
                }
                return (a.Length - i).CompareTo(b.Length - j);
            }

            private static bool IsDigit(char c)
            {
                return c >= '0' && c <= '9';
            }

            /// <summary>The end of the run of digits or of other characters that starts at index.</summary>
            private static int RunEnd(string text, int index)
            {
                bool digits = IsDigit(text[index]);
                while (index < text.Length && IsDigit(text[index]) == digits)
                    index++;
                return index;
            }

            /// <summary>Turns on the WinForms autocompletion of the text box from the sources the flags name.</summary>
            public static int SHAutoComplete(IntPtr hwndEdit, SHACF dwFlags)
            {
                TextBox edit = Control.FromHandle(hwndEdit) as TextBox;
                if (edit == null)
                    return E_INVALIDARG;
                // SHACF_DEFAULT stands for the file system and all URL sources.
                bool files = dwFlags == SHACF.SHACF_DEFAULT || (dwFlags & (SHACF.SHACF_FILESYSTEM | SHACF.SHACF_FILESYS_ONLY | SHACF.SHACF_FILESYS_DIRS)) != 0;
                bool urls = dwFlags == SHACF.SHACF_DEFAULT || (dwFlags & (SHACF.SHACF_URLHISTORY | SHACF.SHACF_URLMRU)) != 0;
                edit.AutoCompleteSource = files && urls ? AutoCompleteSource.AllSystemSources
                    : urls ? AutoCompleteSource.AllUrl
                    : (dwFlags & SHACF.SHACF_FILESYS_DIRS) != 0 ? AutoCompleteSource.FileSystemDirectories
                    : AutoCompleteSource.FileSystem;
                // Suggestions are on and appending is off unless the flags force otherwise.
                bool suggest = (dwFlags & SHACF.SHACF_AUTOSUGGEST_FORCE_OFF) == 0;
                bool append = (dwFlags & SHACF.SHACF_AUTOAPPEND_FORCE_ON) != 0;
                edit.AutoCompleteMode = suggest && append ? AutoCompleteMode.SuggestAppend
                    : suggest ? AutoCompleteMode.Suggest
                    : append ? AutoCompleteMode.Append
                    : AutoCompleteMode.None;
                return 0;
            }

            /// <summary>A thread reference object; the count starts at 1.</summary>
            public static int SHCreateThreadRef(ref int pcRef, out object ppunk)
            {
                pcRef = 1;
                ppunk = new object();
                return 0;
            }

            /// <summary>Keeps the object as the reference of the current thread.</summary>
            public static int SHSetThreadRef(object punk)
            {
                s_ThreadRef = punk;
                return 0;
            }

            /// <summary>Hands the site to an object that takes one (IObjectWithSite).</summary>
            public static int IUnknown_SetSite(object punk, object punkSite)
            {
                if (punk == null)
                    return E_INVALIDARG;
                IObjectWithSite withSite = punk as IObjectWithSite;
                return withSite != null ? withSite.SetSite(punkSite) : E_NOINTERFACE;
            }

            /// <summary>
            /// A size as "123 bytes" below 1 KB, else with three significant digits in the largest unit that keeps
            /// the value below 1000: "1.50 KB", "15.0 MB", "150 GB", "0.97 MB". SFBS_FLAGS_TRUNCATE_UNDISPLAYED_DECIMAL_DIGITS
            /// cuts the hidden digits off, otherwise they are rounded.
            /// </summary>
            private static int StrFormatByteSizeEx(ulong ull, int flags, StringBuilder pszBuf, uint cchBuf)
            {
                string text;
                if (ull < 1024)
                    text = ull.ToString(CultureInfo.CurrentCulture) + " bytes";
                else
                {
                    string[] units = { "KB", "MB", "GB", "TB", "PB", "EB" };
                    bool truncate = (flags & SFBS_FLAGS_TRUNCATE_UNDISPLAYED_DECIMAL_DIGITS) != 0;
                    decimal value = ull / 1024m;
                    int unit = 0;
                    decimal shown = ThreeDigits(value, truncate);
                    while (shown >= 1000 && unit < units.Length - 1)
                    {
                        value /= 1024;
                        unit++;
                        shown = ThreeDigits(value, truncate);
                    }
                    text = shown.ToString(shown < 10 ? "0.00" : shown < 100 ? "0.0" : "0", CultureInfo.CurrentCulture) + " " + units[unit];
                }
                if (text.Length >= cchBuf)
                    return HRESULT_ERROR_INSUFFICIENT_BUFFER;
                pszBuf.Length = 0;
                pszBuf.Append(text);
                return 0;
            }

            private static decimal ThreeDigits(decimal value, bool truncate)
            {
                int decimals = value < 10 ? 2 : value < 100 ? 1 : 0;
                decimal scale = decimals == 2 ? 100 : decimals == 1 ? 10 : 1;
                return truncate ? Math.Truncate(value * scale) / scale : Math.Round(value, decimals, MidpointRounding.AwayFromZero);
            }

            /// <summary>Every key has a description that formats its values for display.</summary>
            public static int PSGetPropertyDescription(ref SHCOLUMNID propkey, ref Guid riid, out IPropertyDescription ppv)
            {
                ppv = new LinuxShell.PropertyDescription(propkey);
                return 0;
            }

            /// <summary>
            /// The value of the PROPVARIANT as an automation value: numbers and booleans as they are, VT_DATE and
            /// VT_FILETIME (UTC) as DateTime, VT_CY as decimal, strings as string, string vectors as string[],
            /// VT_EMPTY as null and VT_NULL as DBNull.
            /// </summary>
            public static unsafe int PropVariantToVariant(ref PropVariant pPropVar, out object pVar)
            {
                pVar = null;
                fixed (PropVariant* variant = &pPropVar)
                {
                    byte* data = (byte*)variant + 8;
                    switch ((VarEnum)variant->vt)
                    {
                        case VarEnum.VT_EMPTY: break;
                        case VarEnum.VT_NULL: pVar = DBNull.Value; break;
                        case VarEnum.VT_I1: pVar = *(sbyte*)data; break;
                        case VarEnum.VT_UI1: pVar = *data; break;
                        case VarEnum.VT_I2: pVar = *(short*)data; break;
                        case VarEnum.VT_UI2: pVar = *(ushort*)data; break;
                        case VarEnum.VT_I4: case VarEnum.VT_INT: case VarEnum.VT_ERROR: pVar = *(int*)data; break;
                        case VarEnum.VT_UI4: case VarEnum.VT_UINT: pVar = *(uint*)data; break;
                        case VarEnum.VT_I8: pVar = *(long*)data; break;
                        case VarEnum.VT_UI8: pVar = *(ulong*)data; break;
                        case VarEnum.VT_R4: pVar = *(float*)data; break;
                        case VarEnum.VT_R8: pVar = *(double*)data; break;
                        case VarEnum.VT_BOOL: pVar = *(short*)data != 0; break;
                        case VarEnum.VT_CY: pVar = decimal.FromOACurrency(*(long*)data); break;
                        case VarEnum.VT_DATE: pVar = DateTime.FromOADate(*(double*)data); break;
                        case VarEnum.VT_FILETIME: pVar = DateTime.FromFileTimeUtc(*(long*)data); break;
                        case VarEnum.VT_BSTR: case VarEnum.VT_LPWSTR: pVar = Marshal.PtrToStringUni(*(IntPtr*)data); break;
                        case VarEnum.VT_LPSTR: pVar = Marshal.PtrToStringAnsi(*(IntPtr*)data); break;
                        case VarEnum.VT_VECTOR | VarEnum.VT_BSTR:
                        case VarEnum.VT_VECTOR | VarEnum.VT_LPWSTR:
                            // CALPWSTR: the count, then (pointer-aligned) the pointer to the string pointers.
                            string[] values = new string[*(uint*)data];
                            IntPtr* items = *(IntPtr**)(data + IntPtr.Size);
                            for (int i = 0; i < values.Length; i++)
                                values[i] = Marshal.PtrToStringUni(items[i]);
                            pVar = values;
                            break;
                        default:
                            return DISP_E_TYPEMISMATCH;
                    }
                }
                return 0;
            }

            /// <summary>There are no drive letters redirected to network shares here.</summary>
            public static int WNetGetConnection(string lpLocalName, StringBuilder lpRemoteName, ref int lpnLength)
            {
                return ERROR_BAD_DEVICE;
            }

            /// <summary>Managed code leaves no changed floating point state behind to reset.</summary>
            public static int _fpreset()
            {
                return 0;
            }
        }
    }
}
