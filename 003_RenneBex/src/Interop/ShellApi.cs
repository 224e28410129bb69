using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Text;
using FILETIME = System.Runtime.InteropServices.ComTypes.FILETIME;

namespace RenneBex
{
    /// <summary>
    /// Shell helpers, interface and class ids and the shell32/shlwapi/kernel32 declarations
    /// (<see cref="NativeMethods"/>) the library uses.
    /// </summary>
    public static partial class ShellApi
    {
        /// <summary>Longest path the Unicode file functions accept.</summary>
        public const int MAX_NTFSPATH = 32767;

        private const int STRRET_WSTR = 0;
        private const uint CLSCTX_INPROC_SERVER = 0x1;
        private const int STGM_READ = 0x0;

        public static Guid IID_IDataObject = new Guid("0000010E-0000-0000-C000-000000000046");
        public static Guid IID_IExtractImage = new Guid("BB2E617C-0920-11D1-9A0B-00C04FC2D6C1");
        public static Guid IID_IShellView = new Guid("000214E3-0000-0000-C000-000000000046");
        public static Guid IID_IColumnManager = new Guid("D8EC27BB-3F3B-4042-B10A-4ACFD924D453");
        public static Guid IID_IContextMenu = new Guid("000214E4-0000-0000-C000-000000000046");
        public static Guid IID_IDropTarget = new Guid("00000122-0000-0000-C000-000000000046");
        public static Guid IID_IPreviewHandler = new Guid("8895B1C6-B41F-4C1C-A562-0D564250836F");
        public static Guid IID_IPropertyDescription = new Guid("6F79D558-3E96-4549-A1D1-7D75D2288814");
        public static Guid IID_IQueryInfo = new Guid("00021500-0000-0000-C000-000000000046");
        public static Guid IID_IQueryParser = new Guid("2EBDEE67-3505-43F8-9946-EA44ABC8E5B0");
        public static Guid IID_IShellDetails = new Guid("000214EC-0000-0000-C000-000000000046");
        public static Guid IID_IShellFolder = new Guid("000214E6-0000-0000-C000-000000000046");
        public static Guid IID_IShellItemArray = new Guid("B63EA76D-1F85-456F-A19C-48159EFA858B");
        public static Guid IID_IShellItemImageFactory = new Guid("BCC18B79-BA16-442F-80C4-8A59C30C463B");

        public static Guid CLSID_DragDropHelper = new Guid("4657278A-411B-11D2-839A-00C04FD918D0");
        public static Guid CLSID_IQueryParserManager = new Guid("5088B39A-29B4-4D9D-8245-4EE289222F66");
        public static Guid CLSID_SearchFolderItemFactory = new Guid("14010E02-BBBD-41F0-88E3-EDA371216584");

        /// <summary>Bind handler id of the item's content stream.</summary>
        public static Guid BHID_Stream = new Guid("1CEBB3AB-7C10-499A-A417-92CA16C4CB83");

        /// <summary>Bind handler id of the item's shell folder (BHID_SFObject).</summary>
        public const string SID_BHID_SFObject = "{3981E224-F559-11D3-8E3A-00C04F6837D5}";

        /// <summary>IID of IShellFolder, as asked for from the BHID_SFObject handler.</summary>
        public const string SID_IShellFolder = "{000214E6-0000-0000-C000-000000000046}";

        /// <summary>Class id of the "All Tasks" control panel view.</summary>
        public const string FolderClassId_AllTasks = "{ED7BA470-8E54-465E-825C-99712043E01C}";

        /// <summary>Class id of the navigation pane's Favorites folder.</summary>
        public const string FolderClassId_Favorites = "{323CA680-C24D-4099-B94D-446DD2D7249E}";

        /// <summary>Class id of the Quick Access folder.</summary>
        public const string FolderClassId_QuickAccess = "{679F85CB-0220-4080-B29B-5540CC05AAB6}";

        /// <summary>The KNOWNFOLDERID of each special folder that has one.</summary>
        public static readonly Dictionary<ShellFolder, Guid> KnownFolders = new Dictionary<ShellFolder, Guid>
        {
            [ShellFolder.Internet] = new Guid("4D9F7874-4E0C-4904-967B-40B0D20C3E4B"),
            [ShellFolder.Controls] = new Guid("82A74AEB-AEB4-465C-A014-D097EE346D63"),
            [ShellFolder.Printers] = new Guid("76FC4E2D-D6AD-4519-A663-37BD56068185"),
            [ShellFolder.Personal] = new Guid("FDD39AD0-238F-46AF-ADB4-6C85480369C7"),
            [ShellFolder.Recent] = new Guid("AE50C081-EBD2-438A-8655-8A092E34987A"),
            [ShellFolder.BitBucket] = new Guid("B7534046-3ECB-4C18-BE4E-64CD4CB7D6AC"),
            [ShellFolder.MyMusic] = new Guid("4BD8D571-6D19-48D3-BE97-422220080E43"),
            [ShellFolder.MyVideo] = new Guid("18989B1D-99B5-455B-841C-AB7C74E4DDFC"),
            [ShellFolder.DesktopDirectory] = new Guid("B4BFCC3A-DB2C-424C-B029-7FE99A87C641"),
            [ShellFolder.Drives] = new Guid("0AC0837C-BBF8-452A-850D-79D08E667CA7"),
            [ShellFolder.Network] = new Guid("D20BEEC4-5CA8-4905-AE3B-BF251EA09B53"),
            [ShellFolder.NetHood] = new Guid("C5ABBF53-E17F-4121-8900-86626FC2C973"),
            [ShellFolder.MyPictures] = new Guid("33E28130-4E1E-4676-835A-98395C3BC3BB"),
            [ShellFolder.User] = new Guid("5E6C858F-0E22-4760-9AFE-EA3317B67173"),
            [ShellFolder.Connections] = new Guid("6F0CD92B-2E97-45D1-88FF-B0D186B8DEDD"),
            [ShellFolder.Libraries] = new Guid("1B3EA5DC-B587-4786-B4EF-BD1DC332AEAE"),
            [ShellFolder.DocumentsLibrary] = new Guid("7B0DB17D-9CD2-4A93-9733-46CC89022E7C"),
            [ShellFolder.MusicLibrary] = new Guid("2112AB0A-C86A-4FFE-A368-0DE96E47012E"),
            [ShellFolder.PicturesLibrary] = new Guid("A990AE9F-A03B-4E80-94BC-9912D7504104"),
            [ShellFolder.VideosLibrary] = new Guid("491E922F-5643-4AF4-A7EB-4E7A138D8174"),
            [ShellFolder.OneDrive] = new Guid("A52BBA46-E9E1-435F-B3D9-28DAA648C0F6"),
        };

        /// <summary>The shell namespace root.</summary>
        public static IShellFolder Desktop
        {
            get
            {
                IShellFolder desktop;
                Marshal.ThrowExceptionForHR(NativeMethods.SHGetDesktopFolder(out desktop));
                return desktop;
            }
        }

        /// <summary>True for a success HRESULT (S_OK, S_FALSE, ...).</summary>
        public static bool Succeeded(int hresult)
        {
            return hresult >= 0;
        }

        /// <summary>True for a failure HRESULT.</summary>
        public static bool Failed(int hresult)
        {
            return hresult < 0;
        }

        /// <summary>The system's message text for a Win32 error code or an HRESULT.</summary>
        public static string GetErrorMessageText(int errorCode)
        {
            return new Win32Exception(errorCode).Message;
        }

        /// <summary>Converts a FILETIME (UTC) to a local DateTime.</summary>
        public static DateTime FiletimeToDateTime(FILETIME fileTime)
        {
            return DateTime.FromFileTime(((long)fileTime.dwHighDateTime << 32) | (uint)fileTime.dwLowDateTime);
        }

        /// <summary>Resets the floating point unit, which some shell extensions leave changed.</summary>
        public static void FixFPU()
        {
            NativeMethods._fpreset();
        }

        /// <summary>A string of shell32.dll's string table in the user's language.</summary>
        public static string GetShell32ResourceString(RES_ID_SHELL32 id)
        {
            return NativeResources.GetResourceString((uint)id, "shell32.dll", string.Empty);
        }

        /// <summary>
        /// The server part of the item's parsing name when the item is on the network
        /// (\\server\share...), otherwise an empty string.
        /// </summary>
        public static string GetDomainFromIdList(IShellFolder folder, ItemIdList itemIdList)
        {
            if (folder == null || ItemIdList.IsNullOrInvalid(itemIdList))
                return string.Empty;
            STRRET name;
            if (Failed(folder.GetDisplayNameOf(itemIdList.LastPart().Win32Ptr, SHGNO.SHGDN_FORPARSING, out name)))
                return string.Empty;
            StringBuilder text = new StringBuilder(MAX_NTFSPATH);
            if (Failed(NativeMethods.StrRetToBuf(ref name, itemIdList.LastPart().Win32Ptr, text, (uint)text.Capacity)))
                return string.Empty;
            string path = text.ToString();
            if (!path.StartsWith(@"\\", StringComparison.Ordinal))
                return string.Empty;
            int end = path.IndexOf('\\', 2);
            return end < 0 ? path.Substring(2) : path.Substring(2, end - 2);
        }

        /// <summary>The id list a shortcut file points to, or null when it is no shortcut or has none.</summary>
        public static ItemIdList GetLinkTargetIdList(string linkPath)
        {
            object link;
            if (Failed(NativeMethods.CoCreateInstance(ShellLinkGuids.CLSID_ShellLink, IntPtr.Zero, CLSCTX_INPROC_SERVER, typeof(IShellLinkW).GUID, out link)))
                return null;
            try
            {
                ((IPersistFile)link).Load(linkPath, STGM_READ);
                IntPtr pidl;
                if (Failed(((IShellLinkW)link).GetIDList(out pidl)) || pidl == IntPtr.Zero)
                    return null;
                return new ItemIdList(pidl);
            }
            finally
            {
                if (Marshal.IsComObject(link))
                    Marshal.ReleaseComObject(link);
            }
        }

        /// <summary>Window messages (WM_*).</summary>
        public enum WM : uint
        {
            KILLFOCUS = 0x0008,
            DRAWITEM = 0x002B,
            MEASUREITEM = 0x002C,
            NOTIFY = 0x004E,
            CONTEXTMENU = 0x007B,
            KEYDOWN = 0x0100,
            KEYUP = 0x0101,
            CHAR = 0x0102,
            SYSKEYDOWN = 0x0104,
            SYSKEYUP = 0x0105,
            INITMENUPOPUP = 0x0117,
            MENUCHAR = 0x0120,
            MOUSEMOVE = 0x0200,
            LBUTTONDOWN = 0x0201,
            LBUTTONUP = 0x0202,
            LBUTTONDBLCLK = 0x0203,
        }

        /// <summary>GlobalAlloc flags (GMEM_*).</summary>
        [Flags]
        public enum GMEM : uint
        {
            FIXED = 0x0000,
            MOVEABLE = 0x0002,
            ZEROINIT = 0x0040,
            DISCARDABLE = 0x0100,
        }

        internal static partial class NativeMethods
        {
            private const int SFBS_FLAGS_ROUND_TO_NEAREST_DISPLAYED_DIGIT = 0x1;
            private const int SFBS_FLAGS_TRUNCATE_UNDISPLAYED_DECIMAL_DIGITS = 0x2;

            /// <summary>Low 16 bits.</summary>
            public static int LoWord(int value)
            {
                return value & 0xFFFF;
            }

            public static int LoWord(IntPtr value)
            {
                return LoWord(unchecked((int)value.ToInt64()));
            }

            /// <summary>Bits 16 to 31.</summary>
            public static int HiWord(int value)
            {
                return (value >> 16) & 0xFFFF;
            }

            public static int HiWord(IntPtr value)
            {
                return HiWord(unchecked((int)value.ToInt64()));
            }

            /// <summary>
            /// A size in bytes as the shell shows it ("1.45 MB"); truncate cuts off the digits
            /// that are not shown instead of rounding them.
            /// </summary>
            public static string FormatByteSize(long size, bool truncate)
            {
                StringBuilder text = new StringBuilder(64);
                int flags = truncate ? SFBS_FLAGS_TRUNCATE_UNDISPLAYED_DECIMAL_DIGITS : SFBS_FLAGS_ROUND_TO_NEAREST_DISPLAYED_DIGIT;
                Marshal.ThrowExceptionForHR(StrFormatByteSizeEx((ulong)size, flags, text, (uint)text.Capacity));
                return text.ToString();
            }
        }
    }

    /// <summary>List view messages (LVM_*), Unicode forms.</summary>
    public static class LVM
    {
        public const int LVM_FIRST = 0x1000;
        public const int SETIMAGELIST = LVM_FIRST + 3;
        public const int GETITEMCOUNT = LVM_FIRST + 4;
        public const int SCROLL = LVM_FIRST + 20;
        public const int EDITLABELA = LVM_FIRST + 23;
        public const int GETEDITCONTROL = LVM_FIRST + 24;
        public const int GETHEADER = LVM_FIRST + 31;
        public const int SETTEXTCOLOR = LVM_FIRST + 36;
        public const int SETITEMSTATE = LVM_FIRST + 43;
        public const int GETITEMSTATE = LVM_FIRST + 44;
        public const int SETCOLUMNORDERARRAY = LVM_FIRST + 58;
        public const int GETCOLUMNORDERARRAY = LVM_FIRST + 59;
        public const int CANCELEDITLABEL = LVM_FIRST + 179;

        public const int LVM_GETITEMCOUNT = GETITEMCOUNT;
        public const int LVM_SCROLL = SCROLL;
        public const int LVM_GETHEADER = GETHEADER;
        public const int LVM_SETITEMSTATE = SETITEMSTATE;
        public const int LVM_GETITEMSTATE = GETITEMSTATE;
        public const int LVM_SETCOLUMNORDERARRAY = SETCOLUMNORDERARRAY;
        public const int LVM_GETCOLUMNORDERARRAY = GETCOLUMNORDERARRAY;

        public const int GetItemCount = GETITEMCOUNT;
        public const int GetHeader = GETHEADER;
        public const int SetItemState = SETITEMSTATE;
        public const int GetItemState = GETITEMSTATE;
    }

    /// <summary>Header control messages (HDM_*), Unicode forms.</summary>
    public static class HDM
    {
        public const int HDM_FIRST = 0x1200;
        public const int HDM_GETITEM = HDM_FIRST + 11;
        public const int HDM_SETITEM = HDM_FIRST + 12;
        public const int GetItem = HDM_GETITEM;
        public const int SetItem = HDM_SETITEM;
    }

    /// <summary>Tree view messages (TVM_*), Unicode forms.</summary>
    public static class TVM
    {
        public const int TV_FIRST = 0x1100;
        public const int SETIMAGELIST = TV_FIRST + 9;
        public const int SELECTITEM = TV_FIRST + 11;
        public const int SETITEM = TV_FIRST + 63;
    }

    /// <summary>Tree view messages used by the tree view's label editing.</summary>
    public static class TREEVIEW
    {
        public const int TVM_GETEDITCONTROL = TVM.TV_FIRST + 15;
    }

    /// <summary>List view extended style message and bit.</summary>
    public static class NativeListView
    {
        public const int LVM_SETEXTENDEDLISTVIEWSTYLE = LVM.LVM_FIRST + 54;
        public const int LVS_EX_DOUBLEBUFFER = 0x00010000;
    }

    /// <summary>Common control notification codes (NM_*).</summary>
    public static class NativeConstants
    {
        public const int NM_RCLICK = -5;
    }

    /// <summary>Window messages.</summary>
    public enum WindowMsgs
    {
        WM_SETTEXT = 0x000C,
    }

    /// <summary>Image list helpers.</summary>
    internal static partial class NativeImageList
    {
        /// <summary>The INDEXTOOVERLAYMASK macro: the overlay index moved into the state's overlay bits.</summary>
        public static int INDEXTOOVERLAYMASK(int index)
        {
            return index << 8;
        }
    }

    /// <summary>Declarations of user32, uxtheme and kernel32 the controls call unqualified.</summary>
    internal static partial class NativeMethods
    {
        /// <summary>Draws the theme background into the given rectangle.</summary>
        public static int DrawThemeBackground(IntPtr hTheme, IntPtr hdc, int iPartId, int iStateId, RECT rect)
        {
            return DrawThemeBackground(hTheme, hdc, iPartId, iStateId, ref rect, IntPtr.Zero);
        }

        /// <inheritdoc cref="ShellApi.NativeMethods.FormatByteSize"/>
        public static string FormatByteSize(long size, bool truncate)
        {
            return ShellApi.NativeMethods.FormatByteSize(size, truncate);
        }
    }

    /// <summary>Names of shell items.</summary>
    internal static partial class ProcessData
    {
        /// <summary>The desktop-absolute parsing name of the item id list, or an empty string.</summary>
        public static string GetNameFromPidl(IntPtr pidl)
        {
            IntPtr name;
            if (ShellApi.Failed(SHGetNameFromIDList(pidl, SIGDN.SIGDN_DESKTOPABSOLUTEPARSING, out name)) || name == IntPtr.Zero)
                return string.Empty;
            try
            {
                return Marshal.PtrToStringUni(name);
            }
            finally
            {
                Marshal.FreeCoTaskMem(name);
            }
        }
    }
}

namespace WindowNative
{
    using System;

    /// <summary>user32 window functions.</summary>
    internal static partial class NativeMethods
    {
        /// <summary>Callback of EnumChildWindows; returns false to stop the enumeration.</summary>
        public delegate bool EnumWindowsProc(IntPtr hWnd, IntPtr lParam);
    }
}

namespace WindowsThemes
{
    using System;
    using System.Windows.Forms.VisualStyles;

    /// <summary>uxtheme window theme.</summary>
    internal static partial class NativeMethods
    {
        /// <summary>Sets the window's theme (e.g. "explorer"), only while visual styles are active.</summary>
        public static void SetWindowThemeChecked(IntPtr hWnd, string subAppName, string subIdList)
        {
            if (VisualStyleRenderer.IsSupported)
                SetWindowTheme(hWnd, subAppName, subIdList);
        }
    }
}
