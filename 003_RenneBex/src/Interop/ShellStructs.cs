/*
 * Mirrors Win32, common control and shell structures that are passed by value or by pointer to
 * native calls and window messages. Sequential or explicit layout keeps the native field order, so
 * fields cannot be reordered, added or removed without breaking every native reader. Pointer-sized
 * native fields are IntPtr, which lets one definition fit both 32-bit and 64-bit processes. The
 * CharSet of each struct sizes its inline ByValTStr buffers: a 260-entry buffer takes 520 bytes
 * under Unicode and 260 bytes under Ansi.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using FILETIME = System.Runtime.InteropServices.ComTypes.FILETIME;

namespace RenneBex
{
    /// <summary>Win32 RECT (left, top, right, bottom).</summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct RECT
    {
        public int left;
        public int top;
        public int right;
        public int bottom;

        public RECT(int left, int top, int right, int bottom)
        {
            this.left = left;
            this.top = top;
            this.right = right;
            this.bottom = bottom;
        }

        /// <summary>
        /// Converts from width and height to edges: Rectangle(10, 20, 30, 40) becomes left 10, top
        /// 20, right 40, bottom 60.
        /// </summary>
        public RECT(Rectangle rectangle)
            : this(rectangle.Left, rectangle.Top, rectangle.Right, rectangle.Bottom)
        {
        }

        /// <summary>
        /// Reverses the constructor above: FromLTRB derives width 30 and height 40 from edges 10,
        /// 20, 40, 60, so a round trip keeps the rectangle.
        /// </summary>
        public static explicit operator Rectangle(RECT rect)
        {
            return Rectangle.FromLTRB(rect.left, rect.top, rect.right, rect.bottom);
        }
    }

    /// <summary>Win32 POINTL.</summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct POINTL
    {
        public int X;
        public int Y;

        public POINTL(int x, int y)
        {
            X = x;
            Y = y;
        }
    }

    /// <summary>Win32 SIZE.</summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct SIZE
    {
        public int cx;
        public int cy;

        public SIZE(int cx, int cy)
        {
            this.cx = cx;
            this.cy = cy;
        }
    }

    /// <summary>WIN32_FIND_DATAW.</summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct WIN32_FIND_DATA
    {
        public System.IO.FileAttributes dwFileAttributes;
        public FILETIME ftCreationTime;
        public FILETIME ftLastAccessTime;
        public FILETIME ftLastWriteTime;
        /// <summary>
        /// The 64-bit size is split into two halves: size = ((ulong)nFileSizeHigh &lt;&lt; 32) |
        /// nFileSizeLow. For example, high 1 and low 5 mean 4294967301 bytes.
        /// </summary>
        public uint nFileSizeHigh;
        public uint nFileSizeLow;
        public uint dwReserved0;
        public uint dwReserved1;
        /// <summary>
        /// This is an inline buffer of 260 characters, not a pointer, so it counts toward the
        /// struct's size; under CharSet.Unicode it takes 520 bytes.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        public string cFileName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 14)]
        public string cAlternateFileName;
    }

    /// <summary>NMHDR, the header of every WM_NOTIFY message.</summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct NMHDR
    {
        public IntPtr hwndFrom;
        /// <summary>
        /// idFrom is pointer-sized in native code, so it is declared as IntPtr to keep code at the
        /// right offset in a 64-bit process.
        /// </summary>
        public IntPtr idFrom;
        public int code;
    }

    /// <summary>FOLDERSETTINGS.</summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct FolderSettings
    {
        public FolderViewMode ViewMode;
        public FolderFlags FolderFlags;
    }

    /// <summary>HDITEMW.</summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct HDITEM
    {
        /// <summary>
        /// mask chooses which of the following fields the header control reads or fills; fields
        /// outside the mask are ignored.
        /// </summary>
        public HDIFLAGS mask;
        public int cxy;
        public IntPtr pszText;
        public IntPtr hbm;
        public int cchTextMax;
        public HDIFLAGS fmt;
        public IntPtr lParam;
        public int iImage;
        public int iOrder;
        public uint type;
        public IntPtr pvFilter;
        public uint state;
    }

    /// <summary>LVITEMW.</summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct LVITEM
    {
        /// <summary>
        /// mask selects which fields are valid. iSubItem 0 addresses the item itself, and higher
        /// values address its columns.
        /// </summary>
        public uint mask;
        public int iItem;
        public int iSubItem;
        public uint state;
        public uint stateMask;
        public IntPtr pszText;
        public int cchTextMax;
        public int iImage;
        public IntPtr lParam;
        public int iIndent;
        public int iGroupId;
        public uint cColumns;
        public IntPtr puColumns;
        public IntPtr piColFmt;
        public int iGroup;
    }

    /// <summary>CMINVOKECOMMANDINFOEX.</summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct CMINVOKECOMMANDINFOEX
    {
        /// <summary>
        /// cbSize must hold the struct's marshaled size before the call. lpVerb and lpVerbW are
        /// IntPtr because each can carry either a pointer to a verb string or a small integer
        /// command offset.
        /// </summary>
        public int cbSize;
        public uint fMask;
        public IntPtr hwnd;
        public IntPtr lpVerb;
        /// <summary>
        /// The ANSI and wide copies of each string sit side by side. The per-field MarshalAs
        /// overrides the struct's CharSet, so these fields marshal as one-byte strings and the W
        /// fields as two-byte strings.
        /// </summary>
        [MarshalAs(UnmanagedType.LPStr)]
        public string lpParameters;
        [MarshalAs(UnmanagedType.LPStr)]
        public string lpDirectory;
        public int nShow;
        public uint dwHotKey;
        public IntPtr hIcon;
        [MarshalAs(UnmanagedType.LPStr)]
        public string lpTitle;
        public IntPtr lpVerbW;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string lpParametersW;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string lpDirectoryW;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string lpTitleW;
        public Point ptInvoke;
    }

    /// <summary>CM_COLUMNINFO of IColumnManager.</summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct CM_COLUMNINFO
    {
        /// <summary>
        /// wszName is an inline buffer of 80 characters, and dwMask tells which of the other fields
        /// are meant to be read or written.
        /// </summary>
        public uint cbSize;
        public uint dwMask;
        public uint dwState;
        public int uWidth;
        public uint uDefaultWidth;
        public uint uIdealWidth;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
        public string wszName;
    }

    /// <summary>FILEDESCRIPTORA (clipboard format FileGroupDescriptor).</summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct FILEDESCRIPTORA
    {
        /// <summary>
        /// The Ansi charset makes cFileName 260 single-byte characters, unlike the 260 two-byte
        /// characters of the W variant below.
        /// </summary>
        public uint dwFlags;
        public Guid clsid;
        public SIZE sizel;
        public POINTL pointl;
        public uint dwFileAttributes;
        public FILETIME ftCreationTime;
        public FILETIME ftLastAccessTime;
        public FILETIME ftLastWriteTime;
        public uint nFileSizeHigh;
        public uint nFileSizeLow;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        public string cFileName;
    }

    /// <summary>FILEDESCRIPTORW (clipboard format FileGroupDescriptorW).</summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct FILEDESCRIPTORW
    {
        public uint dwFlags;
        public Guid clsid;
        public SIZE sizel;
        public POINTL pointl;
        public uint dwFileAttributes;
        public FILETIME ftCreationTime;
        public FILETIME ftLastAccessTime;
        public FILETIME ftLastWriteTime;
        public uint nFileSizeHigh;
        public uint nFileSizeLow;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        public string cFileName;
    }

    /// <summary>FILEGROUPDESCRIPTORA: the count, followed by cItems FILEDESCRIPTORA.</summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct FILEGROUPDESCRIPTORA
    {
        /// <summary>
        /// Only the first descriptor is declared. When cItems is greater than one, descriptor i
        /// sits at the offset of fgd plus i times the marshaled size of one descriptor, and it must
        /// be read from raw memory. The same layout holds for the wide group below.
        /// </summary>
        public uint cItems;
        public FILEDESCRIPTORA fgd;
    }

    /// <summary>FILEGROUPDESCRIPTORW: the count, followed by cItems FILEDESCRIPTORW.</summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct FILEGROUPDESCRIPTORW
    {
        public uint cItems;
        public FILEDESCRIPTORW fgd;
    }

    /// <summary>LVHITTESTINFO (LVM_SUBITEMHITTEST).</summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct LVHITTESTINFO
    {
        public Point pt;
        public uint flags;
        public int iItem;
        public int iSubItem;
        public int iGroup;
    }

    /// <summary>NMMOUSE.</summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct NMMOUSE
    {
        public NMHDR hdr;
        public IntPtr dwItemSpec;
        public IntPtr dwItemData;
        public Point pt;
        public IntPtr dwHitInfo;
    }

    /// <summary>NMCUSTOMDRAW.</summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct NMCUSTOMDRAW
    {
        public NMHDR hdr;
        /// <summary>
        /// dwDrawStage names the paint phase the notification reports, so a handler has to branch
        /// on it before using the other fields.
        /// </summary>
        public int dwDrawStage;
        public IntPtr hdc;
        public RECT rc;
        public IntPtr dwItemSpec;
        public uint uItemState;
        public IntPtr lItemlParam;
    }

    /// <summary>NMTBCUSTOMDRAW (toolbar custom draw).</summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct NMTBCUSTOMDRAW
    {
        /// <summary>
        /// Because NMCUSTOMDRAW comes first, one pointer can be read either as the general
        /// custom-draw data or as this toolbar extension.
        /// </summary>
        public NMCUSTOMDRAW nmcd;
        public IntPtr hbrMonoDither;
        public IntPtr hbrLines;
        public IntPtr hpenLines;
        public int clrText;
        public int clrMark;
        public int clrTextHighlight;
        public int clrBtnFace;
        public int clrBtnHighlight;
        public int clrHighlightHotTrack;
        public RECT rcText;
        public int nStringBkMode;
        public int nHLStringBkMode;
        public int iListGap;
    }

    /// <summary>NMTBHOTITEM (TBN_HOTITEMCHANGE).</summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct NMTBHOTITEM
    {
        public NMHDR hdr;
        public int idOld;
        public int idNew;
        public Win32ToolBar.HICF dwFlags;
    }

    /// <summary>TBBUTTON; the reserved bytes after fsStyle are the alignment padding of dwData.</summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct TBBUTTON
    {
        /// <summary>
        /// Sequential layout pads after fsStyle to align dwData. The first fields take 4 + 4 + 1 +
        /// 1 = 10 bytes, so dwData starts at offset 12 in a 32-bit process and at offset 16 in a
        /// 64-bit one.
        /// </summary>
        public int iBitmap;
        public int idCommand;
        public byte fsState;
        public byte fsStyle;
        public IntPtr dwData;
        public IntPtr iString;
    }

    /// <summary>NMTOOLBARW.</summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct NMTOOLBAR
    {
        public NMHDR hdr;
        public int iItem;
        public TBBUTTON tbButton;
        public int cchText;
        public IntPtr pszText;
        public RECT rcButton;
    }

    /// <summary>SORTCOLUMN (PROPERTYKEY and SORTDIRECTION).</summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct NativeSortColumn
    {
        /// <summary>
        /// The column id comes first, followed by the direction as a 4-byte int, the size of the
        /// native enum.
        /// </summary>
        public SHCOLUMNID ShellColumnId;
        public int SortDirection;
    }

    /// <summary>SCROLLINFO.</summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct SCROLLINFO
    {
        /// <summary>
        /// cbSize must be set to the marshaled size, and fMask selects which range, page and
        /// position fields take part.
        /// </summary>
        public uint cbSize;
        public uint fMask;
        public int nMin;
        public int nMax;
        public uint nPage;
        public int nPos;
        public int nTrackPos;
    }

    /// <summary>SHFILEINFOW.</summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct SHFILEINFO
    {
        public IntPtr hIcon;
        public int iIcon;
        public uint dwAttributes;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        public string szDisplayName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
        public string szTypeName;
    }

    /// <summary>STRRET: the kind of string, followed by a union of a wide string pointer, an offset into
    /// the item id and a 260 byte ANSI buffer.</summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct STRRET
    {
        /// <summary>
        /// uType selects which member of the union holds the string, so it must be checked before
        /// data is read.
        /// </summary>
        public uint uType;
        public STRRET_UNION data;
    }

    /// <summary>The union part of STRRET (pOleStr, uOffset, cStr[260]).</summary>
    [StructLayout(LayoutKind.Explicit, Size = 260)]
    public struct STRRET_UNION
    {
        /// <summary>
        /// pOleStr and uOffset share offset 0. The fixed Size of 260 reserves room for the ANSI
        /// cStr buffer, which has no field of its own and must be read from the struct's raw bytes.
        /// </summary>
        [FieldOffset(0)]
        public IntPtr pOleStr;
        [FieldOffset(0)]
        public uint uOffset;
    }

    /// <summary>SHELLDETAILS.</summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct ShellDetails
    {
        public int fmt;
        public int cxChar;
        public STRRET str;
    }

    /// <summary>TBBUTTONINFOW.</summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct TBBUTTONINFO
    {
        /// <summary>
        /// cbSize must be set to the marshaled size, and dwMask limits which fields the toolbar
        /// reads or writes. cx is 16-bit, matching the native WORD.
        /// </summary>
        public int cbSize;
        public Win32ToolBarButton.TBIF dwMask;
        public int idCommand;
        public int iImage;
        public byte fsState;
        public byte fsStyle;
        public short cx;
        public IntPtr lParam;
        public IntPtr pszText;
        public int cchText;
    }

    /// <summary>TVITEMW.</summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct TVITEM
    {
        /// <summary>
        /// mask selects the valid fields, and stateMask tells which bits of state count; state bits
        /// whose mask bit is clear are ignored.
        /// </summary>
        public TVIF mask;
        public IntPtr hItem;
        public int state;
        public TVIS stateMask;
        public IntPtr pszText;
        public int cchTextMax;
        public int iImage;
        public int iSelectedImage;
        public int cChildren;
        public IntPtr lParam;
    }

    /// <summary>TVITEMEXW.</summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct TVITEMEX
    {
        /// <summary>
        /// The first ten fields repeat TVITEM in the same order, so code that reads only that
        /// prefix works with either struct; the extension fields follow them.
        /// </summary>
        public TVIF mask;
        public IntPtr hItem;
        public int state;
        public TVIS stateMask;
        public IntPtr pszText;
        public int cchTextMax;
        public int iImage;
        public int iSelectedImage;
        public int cChildren;
        public IntPtr lParam;
        public int iIntegral;
        public uint uStateEx;
        public IntPtr hwnd;
        public int iExpandedImage;
        public int iReserved;
    }
}

namespace RenneBex.Com
{
    /// <summary>Win32 SYSTEMTIME.</summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct SYSTEMTIME
    {
        /// <summary>
        /// Eight 16-bit fields, 16 bytes in all. wMonth runs from 1 to 12, and wDayOfWeek runs from
        /// 0 to 6 starting on Sunday.
        /// </summary>
        public ushort wYear;
        public ushort wMonth;
        public ushort wDayOfWeek;
        public ushort wDay;
        public ushort wHour;
        public ushort wMinute;
        public ushort wSecond;
        public ushort wMilliseconds;
    }
}
