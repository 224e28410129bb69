/*
 * Declares the flag and code enums the library passes to and reads from shell32, comctl32 and
 * user32 calls, each member holding the native constant of its name. The [Flags] enums are
 * combined with | and tested by masking; the plain enums are single codes compared by equality.
 * Several enums give one value two names, and for such a value Enum.ToString may return either
 * name, so code should compare values, not text. Some enums mix independent bits with small
 * multi-bit fields, noted below, whose values must be read by masking rather than by HasFlag.
 */
using System;

namespace RenneBex
{
    /// <summary>
    /// Shell change notification events (SHCNE_*). The library's own events use bits above the
    /// 32 bits of SHCNE_ALLEVENTS/SHCNE_INTERRUPT, so they never collide with a shell event.
    /// </summary>
    [Flags]
    public enum NotificationEvents : long
    {
        /// <summary>
        /// The single-event bits run from 0x1 to 0x40000, one per kind of change; the composite
        /// masks below are unions of them.
        /// </summary>
        SHCNE_RENAMEITEM = 0x00000001,
        SHCNE_CREATE = 0x00000002,
        SHCNE_DELETE = 0x00000004,
        SHCNE_MKDIR = 0x00000008,
        SHCNE_RMDIR = 0x00000010,
        SHCNE_MEDIAINSERTED = 0x00000020,
        SHCNE_MEDIAREMOVED = 0x00000040,
        SHCNE_DRIVEREMOVED = 0x00000080,
        SHCNE_DRIVEADD = 0x00000100,
        SHCNE_NETSHARE = 0x00000200,
        SHCNE_NETUNSHARE = 0x00000400,
        SHCNE_ATTRIBUTES = 0x00000800,
        SHCNE_UPDATEDIR = 0x00001000,
        SHCNE_UPDATEITEM = 0x00002000,
        SHCNE_SERVERDISCONNECT = 0x00004000,
        SHCNE_UPDATEIMAGE = 0x00008000,
        SHCNE_DRIVEADDGUI = 0x00010000,
        SHCNE_RENAMEFOLDER = 0x00020000,
        SHCNE_FREESPACE = 0x00040000,
        SHCNE_EXTENDED_EVENT = 0x04000000,
        SHCNE_ASSOCCHANGED = 0x08000000,
        /// <summary>
        /// DISKEVENTS is RENAMEITEM|CREATE|DELETE|MKDIR|RMDIR (0x1F) plus ATTRIBUTES 0x800,
        /// UPDATEDIR 0x1000, UPDATEITEM 0x2000 and RENAMEFOLDER 0x20000.
        /// </summary>
        SHCNE_DISKEVENTS = 0x0002381F,
        /// <summary>
        /// GLOBALEVENTS is MEDIAINSERTED|MEDIAREMOVED|DRIVEREMOVED|DRIVEADD (0x1E0), UPDATEIMAGE
        /// 0x8000, DRIVEADDGUI|FREESPACE (0x50000) and EXTENDED_EVENT|ASSOCCHANGED (0x0C000000). It
        /// shares no bit with DISKEVENTS.
        /// </summary>
        SHCNE_GLOBALEVENTS = 0x0C0581E0,
        /// <summary>
        /// ALLEVENTS sets each of the low 31 bits, and INTERRUPT is bit 31, so together they give
        /// 0xFFFFFFFF. In this long enum 0x80000000 stays positive rather than sign-extending, so
        /// the library's bits from 2^32 up stay clear.
        /// </summary>
        SHCNE_ALLEVENTS = 0x7FFFFFFF,
        SHCNE_INTERRUPT = 0x80000000,

        /// <summary>
        /// The PascalCase names are aliases of the SHCNE_ values, and some kinds have two of them
        /// (MkDir and MakeDirectory are both 0x8). A switch may therefore list only one name per
        /// value, because duplicate case constants do not compile.
        /// </summary>
        RenameItem = SHCNE_RENAMEITEM,
        CreateItem = SHCNE_CREATE,
        DeleteItem = SHCNE_DELETE,
        MkDir = SHCNE_MKDIR,
        MakeDirectory = SHCNE_MKDIR,
        RmDir = SHCNE_RMDIR,
        RemoveDirectory = SHCNE_RMDIR,
        MediaInserted = SHCNE_MEDIAINSERTED,
        MediaRemoved = SHCNE_MEDIAREMOVED,
        DriveRemoved = SHCNE_DRIVEREMOVED,
        DriveAdd = SHCNE_DRIVEADD,
        DriveAdded = SHCNE_DRIVEADD,
        NetShare = SHCNE_NETSHARE,
        NetUnShare = SHCNE_NETUNSHARE,
        NetUnshare = SHCNE_NETUNSHARE,
        UpdateDir = SHCNE_UPDATEDIR,
        UpdateItem = SHCNE_UPDATEITEM,
        DriveAddGui = SHCNE_DRIVEADDGUI,
        DriveAddedGui = SHCNE_DRIVEADDGUI,
        RenameFolder = SHCNE_RENAMEFOLDER,
        FolderRenamed = SHCNE_RENAMEFOLDER,
        FreeSpace = SHCNE_FREESPACE,

        /// <summary>
        /// The library's own events take one bit each from 0x100000000 to 0x4000000000. A value
        /// cast to a 32-bit int loses them: ItemAdded | CreateItem cast to int keeps only 0x2.
        /// </summary>
        ItemAdded = 0x100000000,
        ItemReleased = 0x200000000,
        ItemFound = 0x400000000,
        EnumerationFinished = 0x800000000,
        PairCallback = 0x1000000000,
        PairCreatedCallback = 0x2000000000,
        ShellFolderCallback = 0x4000000000,
    }

    /// <summary>SFGAO_* item attributes.</summary>
    [Flags]
    public enum SFGAOF : uint
    {
        /// <summary>
        /// Attribute bits of a shell item; each is independent and they are combined with | and
        /// tested with &amp;.
        /// </summary>
        SFGAO_CANCOPY = 0x00000001,
        SFGAO_CANMOVE = 0x00000002,
        SFGAO_CANLINK = 0x00000004,
        SFGAO_STORAGE = 0x00000008,
        SFGAO_CANRENAME = 0x00000010,
        SFGAO_CANDELETE = 0x00000020,
        SFGAO_HASPROPSHEET = 0x00000040,
        SFGAO_DROPTARGET = 0x00000100,
        SFGAO_ENCRYPTED = 0x00002000,
        SFGAO_ISSLOW = 0x00004000,
        SFGAO_GHOSTED = 0x00008000,
        SFGAO_LINK = 0x00010000,
        SFGAO_SHARE = 0x00020000,
        SFGAO_READONLY = 0x00040000,
        SFGAO_HIDDEN = 0x00080000,
        SFGAO_NONENUMERATED = 0x00100000,
        SFGAO_NEWCONTENT = 0x00200000,
        SFGAO_STREAM = 0x00400000,
        SFGAO_STORAGEANCESTOR = 0x00800000,
        SFGAO_VALIDATE = 0x01000000,
        SFGAO_REMOVABLE = 0x02000000,
        SFGAO_COMPRESSED = 0x04000000,
        SFGAO_BROWSABLE = 0x08000000,
        SFGAO_FILESYSANCESTOR = 0x10000000,
        SFGAO_FOLDER = 0x20000000,
        SFGAO_FILESYSTEM = 0x40000000,
        /// <summary>
        /// SFGAO_HASSUBFOLDER is bit 31, which is why the base type is uint; an int enum could not
        /// hold it without unchecked.
        /// </summary>
        SFGAO_HASSUBFOLDER = 0x80000000,

        /// <summary>
        /// Aliases: GHOSTED, HIDDEN, LINK and Link share the values of their SFGAO_ names, and Link
        /// and LINK differ only by case.
        /// </summary>
        GHOSTED = SFGAO_GHOSTED,
        HIDDEN = SFGAO_HIDDEN,
        LINK = SFGAO_LINK,
        Link = SFGAO_LINK,
    }

    /// <summary>List view item states (LVIS_*).</summary>
    [Flags]
    public enum LVIS : uint
    {
        /// <summary>
        /// FOCUSED to DROPHILITED are single bits, while the two masks below cover 4-bit fields.
        /// </summary>
        FOCUSED = 0x0001,
        SELECTED = 0x0002,
        CUT = 0x0004,
        DROPHILITED = 0x0008,
        /// <summary>
        /// OVERLAYMASK covers bits 8 to 11, where NativeImageList.INDEXTOOVERLAYMASK puts the
        /// overlay index: index 2 &lt;&lt; 8 = 0x200, inside 0x0F00, so the field holds indices 0
        /// to 15.
        /// </summary>
        OVERLAYMASK = 0x0F00,
        /// <summary>
        /// STATEIMAGEMASK covers bits 12 to 15, the state image index; read it as (state &amp;
        /// STATEIMAGEMASK) &gt;&gt; 12.
        /// </summary>
        STATEIMAGEMASK = 0xF000,
        LVIS_SELECTED = SELECTED,
    }

    /// <summary>SetErrorMode flags (SEM_*).</summary>
    [Flags]
    public enum ErrorModes : uint
    {
        /// <summary>
        /// Normal is zero and sets no SEM_ bit, leaving the system's default error handling.
        /// </summary>
        Normal = 0,
        /// <summary>
        /// With this bit the system shows no critical-error box and returns the error to the caller
        /// instead, e.g. for a drive without media.
        /// </summary>
        SEM_FAILCRITICALERRORS = 0x0001,
        SEM_NOGPFAULTERRORBOX = 0x0002,
        SEM_NOALIGNMENTFAULTEXCEPT = 0x0004,
        SEM_NOOPENFILEERRORBOX = 0x8000,
        FailCriticalErrors = SEM_FAILCRITICALERRORS,
    }

    /// <summary>ICommDlgBrowser::OnStateChange codes (CDBOSC_*).</summary>
    public enum CDBOSC : uint
    {
        /// <summary>
        /// Sequential codes, not bits: OnStateChange passes one of them, so compare by equality.
        /// </summary>
        SETFOCUS = 0,
        KILLFOCUS = 1,
        SELCHANGE = 2,
        RENAME = 3,
        STATECHANGE = 4,
    }

    /// <summary>IContextMenu::QueryContextMenu flags (CMF_*).</summary>
    [Flags]
    public enum CMF : uint
    {
        /// <summary>
        /// CMF_NORMAL is zero, the case with no option set; the other bits are independent options
        /// passed together to QueryContextMenu.
        /// </summary>
        CMF_NORMAL = 0x00000000,
        CMF_DEFAULTONLY = 0x00000001,
        CMF_VERBSONLY = 0x00000002,
        CMF_EXPLORE = 0x00000004,
        CMF_NOVERBS = 0x00000008,
        CMF_CANRENAME = 0x00000010,
        CMF_NODEFAULT = 0x00000020,
        CMF_INCLUDESTATIC = 0x00000040,
        CMF_ITEMMENU = 0x00000080,
        CMF_EXTENDEDVERBS = 0x00000100,
        CMF_DISABLEDVERBS = 0x00000200,
        CMF_ASYNCVERBSTATE = 0x00000400,
        CMF_OPTIMIZEFORINVOKE = 0x00000800,
        CMF_SYNCCASCADEMENU = 0x00001000,
        CMF_DONOTPICKDEFAULT = 0x00002000,
        /// <summary>
        /// CMF_RESERVED masks the upper 16 bits; the caller's options all lie below 0x10000.
        /// </summary>
        CMF_RESERVED = 0xFFFF0000,
    }

    /// <summary>IContextMenu::GetCommandString flags (GCS_*).</summary>
    [Flags]
    public enum GCS : uint
    {
        /// <summary>
        /// The ANSI forms count 0, 1 and 2, and each Unicode form adds the UNICODE bit 0x4: VERBW =
        /// 0|4, HELPTEXTW = 1|4 = 5, VALIDATEW = 2|4 = 6. Because VERBA is zero, HasFlag(VERBA) is
        /// true for every value, so a request is told apart by equality.
        /// </summary>
        VERBA = 0x00000000,
        HELPTEXTA = 0x00000001,
        VALIDATEA = 0x00000002,
        /// <summary>
        /// UNICODE and VERBW are the same value 0x4.
        /// </summary>
        UNICODE = 0x00000004,
        VERBW = 0x00000004,
        HELPTEXTW = 0x00000005,
        VALIDATEW = 0x00000006,
        /// <summary>
        /// VERBICONW is 0x10 | UNICODE = 0x14.
        /// </summary>
        VERBICONW = 0x00000014,
    }

    /// <summary>Folder view flags (FOLDERFLAGS, FWF_*).</summary>
    [Flags]
    public enum FolderFlags : uint
    {
        /// <summary>
        /// Independent view bits: a bit is turned on with | and off with &amp; ~bit, and None is
        /// zero.
        /// </summary>
        None = 0x00000000,
        AutoArrange = 0x00000001,
        AbbreviatedNames = 0x00000002,
        SnapToGrid = 0x00000004,
        OwnerData = 0x00000008,
        BestFitWindow = 0x00000010,
        Desktop = 0x00000020,
        SingleSelection = 0x00000040,
        NoSubfolders = 0x00000080,
        Transparent = 0x00000100,
        NoClientEdge = 0x00000200,
        NoScroll = 0x00000400,
        AlignLeft = 0x00000800,
        NoIcons = 0x00001000,
        ShowSelectionAlways = 0x00002000,
        NoVisible = 0x00004000,
        SingleClickActivate = 0x00008000,
        NoWebView = 0x00010000,
        HideFilenames = 0x00020000,
        CheckSelect = 0x00040000,
        NoEnumRefresh = 0x00080000,
        NoGrouping = 0x00100000,
        FullRowSelect = 0x00200000,
        NoFilters = 0x00400000,
        NoColumnHeader = 0x00800000,
        NoHeaderInAllViews = 0x01000000,
        ExtendedTiles = 0x02000000,
        TriCheckSelect = 0x04000000,
        AutoCheckSelect = 0x08000000,
        NoBrowserViewState = 0x10000000,
        SubsetGroups = 0x20000000,
        UseSearchFolder = 0x40000000,
        /// <summary>
        /// AllowRtlReading is bit 31, which needs the uint base type.
        /// </summary>
        AllowRtlReading = 0x80000000,
    }

    /// <summary>Header item mask (HDI_*) and format (HDF_*) bits.</summary>
    [Flags]
    public enum HDIFLAGS
    {
        /// <summary>
        /// The HDI_ bits mark which HDITEM fields are valid, and the HDF_ bits below are format
        /// bits. The two groups reuse values (HDI_WIDTH and HDF_RIGHT are both 1), so a value from
        /// one group belongs only in its own field.
        /// </summary>
        HDI_WIDTH = 0x0001,
        HDI_TEXT = 0x0002,
        HDI_FORMAT = 0x0004,
        HDI_LPARAM = 0x0008,
        HDI_BITMAP = 0x0010,
        HDI_IMAGE = 0x0020,
        HDI_ORDER = 0x0080,

        /// <summary>
        /// HDF_LEFT is zero, so left alignment is the absence of HDF_RIGHT and HDF_CENTER; (format
        /// &amp; 0x3) gives 0, 1 or 2.
        /// </summary>
        HDF_LEFT = 0x0000,
        HDF_RIGHT = 0x0001,
        HDF_CENTER = 0x0002,
        /// <summary>
        /// SORTDOWN and SORTUP are separate bits that draw the sort arrow, so changing direction
        /// clears one and sets the other.
        /// </summary>
        HDF_SORTDOWN = 0x0200,
        HDF_SORTUP = 0x0400,
        HDF_BITMAP_ON_RIGHT = 0x1000,
        HDF_BITMAP = 0x2000,
        HDF_STRING = 0x4000,
    }

    /// <summary>IShellFolder2::GetDefaultColumnState flags (SHCOLSTATE_*).</summary>
    [Flags]
    public enum SHCOLSTATE : uint
    {
        /// <summary>
        /// The low nibble (TYPEMASK 0xF) is a type field holding 1, 2 or 3, not bits. TYPE_DATE 3
        /// contains the bit of TYPE_STR 1, so HasFlag(TYPE_STR) is also true for a date column;
        /// read the type as (state &amp; SHCOLSTATE_TYPEMASK) and compare. DEFAULT is zero.
        /// </summary>
        SHCOLSTATE_DEFAULT = 0x00000000,
        SHCOLSTATE_TYPE_STR = 0x00000001,
        SHCOLSTATE_TYPE_INT = 0x00000002,
        SHCOLSTATE_TYPE_DATE = 0x00000003,
        SHCOLSTATE_TYPEMASK = 0x0000000F,
        /// <summary>
        /// From 0x10 upward each value is an independent option bit of the column.
        /// </summary>
        SHCOLSTATE_ONBYDEFAULT = 0x00000010,
        SHCOLSTATE_SLOW = 0x00000020,
        SHCOLSTATE_EXTENDED = 0x00000040,
        SHCOLSTATE_SECONDARYUI = 0x00000080,
        SHCOLSTATE_HIDDEN = 0x00000100,
        SHCOLSTATE_PREFER_VARCMP = 0x00000200,
        SHCOLSTATE_PREFER_FMTCMP = 0x00000400,
        SHCOLSTATE_NOSORTBYFOLDERNESS = 0x00000800,
        SHCOLSTATE_VIEWONLY = 0x00010000,
        SHCOLSTATE_BATCHREAD = 0x00020000,
        SHCOLSTATE_NO_GROUPBY = 0x00040000,
        SHCOLSTATE_FIXED_WIDTH = 0x00001000,
        SHCOLSTATE_NODPISCALE = 0x00002000,
        SHCOLSTATE_FIXED_RATIO = 0x00004000,
    }

    /// <summary>IShellFolder::EnumObjects flags (SHCONTF_*).</summary>
    [Flags]
    public enum SHCONTF : uint
    {
        /// <summary>
        /// FOLDERS | NONFOLDERS (0x60) asks for both folders and other items; hidden items come
        /// only with INCLUDEHIDDEN 0x80, and super-hidden ones only with INCLUDESUPERHIDDEN.
        /// </summary>
        SHCONTF_CHECKING_FOR_CHILDREN = 0x00010,
        SHCONTF_FOLDERS = 0x00020,
        SHCONTF_NONFOLDERS = 0x00040,
        SHCONTF_INCLUDEHIDDEN = 0x00080,
        SHCONTF_INIT_ON_FIRST_NEXT = 0x00100,
        SHCONTF_NETPRINTERSRCH = 0x00200,
        SHCONTF_SHAREABLE = 0x00400,
        SHCONTF_STORAGE = 0x00800,
        SHCONTF_NAVIGATION_ENUM = 0x01000,
        SHCONTF_FASTITEMS = 0x02000,
        SHCONTF_FLATLIST = 0x04000,
        SHCONTF_ENABLE_ASYNC = 0x08000,
        SHCONTF_INCLUDESUPERHIDDEN = 0x10000,
        /// <summary>
        /// ENABLE_ASYNC is an alias of SHCONTF_ENABLE_ASYNC.
        /// </summary>
        ENABLE_ASYNC = SHCONTF_ENABLE_ASYNC,
    }

    /// <summary>IShellItemImageFactory::GetImage flags (SIIGBF_*).</summary>
    [Flags]
    public enum SIIGBF
    {
        /// <summary>
        /// RESIZETOFIT is zero, so it is what a request with no other bit gets; ICONONLY and
        /// THUMBNAILONLY each restrict the result to one kind of image.
        /// </summary>
        SIIGBF_RESIZETOFIT = 0x00,
        SIIGBF_BIGGERSIZEOK = 0x01,
        SIIGBF_MEMORYONLY = 0x02,
        SIIGBF_ICONONLY = 0x04,
        SIIGBF_THUMBNAILONLY = 0x08,
        SIIGBF_INCACHEONLY = 0x10,
    }

    /// <summary>IShellView::GetItemObject sources (SVGIO_*).</summary>
    public enum SVGIO : uint
    {
        /// <summary>
        /// The low nibble (TYPE_MASK) selects the source as a value from 0 to 3, while
        /// FLAG_VIEWORDER is a separate bit 31. For example SELECTION | FLAG_VIEWORDER =
        /// 0x80000001, and (value &amp; TYPE_MASK) = 1 recovers SELECTION. C# allows | on this enum
        /// even without [Flags].
        /// </summary>
        SVGIO_BACKGROUND = 0x00000000,
        SVGIO_SELECTION = 0x00000001,
        SVGIO_ALLVIEW = 0x00000002,
        SVGIO_CHECKED = 0x00000003,
        SVGIO_TYPE_MASK = 0x0000000F,
        SVGIO_FLAG_VIEWORDER = 0x80000000,
        /// <summary>
        /// Aliases of SVGIO_SELECTION and SVGIO_ALLVIEW.
        /// </summary>
        SELECTION = SVGIO_SELECTION,
        ALLVIEW = SVGIO_ALLVIEW,
    }

    /// <summary>IShellView::SelectItem flags (SVSI_*).</summary>
    [Flags]
    public enum SVSI : uint
    {
        /// <summary>
        /// Deselect is zero, meaning no select bit is set.
        /// </summary>
        Deselect = 0x00000000,
        Select = 0x00000001,
        /// <summary>
        /// Edit 0x3 contains Select 0x1 plus 0x2, so editing a label also selects the item, and
        /// HasFlag(Select) is true for Edit.
        /// </summary>
        Edit = 0x00000003,
        DESELECTOTHERS = 0x00000004,
        DeselectOthers = DESELECTOTHERS,
        Ensurevisible = 0x00000008,
        Focused = 0x00000010,
        TranslatePt = 0x00000020,
        SelectionMark = 0x00000040,
        PositionItem = 0x00000080,
        Check = 0x00000100,
        Check2 = 0x00000200,
        /// <summary>
        /// KeyboardSelect 0x401 is Select plus 0x400, so it also contains the Select bit.
        /// </summary>
        KeyboardSelect = 0x00000401,
        NoTakeFocus = 0x40000000,
    }

    /// <summary>ICommDlgBrowser2::GetViewFlags values (CDB2GVF_*).</summary>
    [Flags]
    public enum CDB2GVF : uint
    {
        /// <summary>
        /// Independent bits, combined with | as the result of GetViewFlags.
        /// </summary>
        SHOWALLFILES = 0x00000001,
        ISFILESAVE = 0x00000002,
        ALLOWPREVIEWPANE = 0x00000004,
        NOSELECTVERB = 0x00000008,
        NOINCLUDEITEM = 0x00000010,
        ISFOLDERPICKER = 0x00000020,
        ADDSHIELD = 0x00000040,
    }

    /// <summary>IColumnManager enumeration flags (CM_ENUM_*).</summary>
    [Flags]
    public enum CM_ENUM_FLAGS : uint
    {
        /// <summary>
        /// CM_ENUM_ALL asks for every column the view knows, and CM_ENUM_VISIBLE only for the shown
        /// ones.
        /// </summary>
        CM_ENUM_ALL = 0x00000001,
        CM_ENUM_VISIBLE = 0x00000002,
    }

    /// <summary>CM_COLUMNINFO.dwMask bits (CM_MASK_*).</summary>
    [Flags]
    public enum CM_MASK : uint
    {
        /// <summary>
        /// These bits mark which CM_COLUMNINFO fields a get or set call fills or reads.
        /// </summary>
        CM_MASK_WIDTH = 0x00000001,
        CM_MASK_DEFAULTWIDTH = 0x00000002,
        CM_MASK_IDEALWIDTH = 0x00000004,
        CM_MASK_NAME = 0x00000008,
        CM_MASK_STATE = 0x00000010,
    }

    /// <summary>Special folder ids (CSIDL_*).</summary>
    public enum CSIDL
    {
        /// <summary>
        /// Folder ids, not bits: compare by equality, because combining two ids with | gives
        /// another id, not a set.
        /// </summary>
        CSIDL_DESKTOP = 0x0000,
        CSIDL_INTERNET = 0x0001,
        CSIDL_PROGRAMS = 0x0002,
        CSIDL_CONTROLS = 0x0003,
        CSIDL_PRINTERS = 0x0004,
        CSIDL_PERSONAL = 0x0005,
        CSIDL_FAVORITES = 0x0006,
        CSIDL_STARTUP = 0x0007,
        CSIDL_RECENT = 0x0008,
        CSIDL_SENDTO = 0x0009,
        CSIDL_BITBUCKET = 0x000a,
        CSIDL_STARTMENU = 0x000b,
        CSIDL_MYMUSIC = 0x000d,
        CSIDL_MYVIDEO = 0x000e,
        CSIDL_DESKTOPDIRECTORY = 0x0010,
        CSIDL_DRIVES = 0x0011,
        CSIDL_NETWORK = 0x0012,
        CSIDL_NETHOOD = 0x0013,
        CSIDL_FONTS = 0x0014,
        CSIDL_TEMPLATES = 0x0015,
        CSIDL_APPDATA = 0x001a,
        CSIDL_LOCAL_APPDATA = 0x001c,
        CSIDL_WINDOWS = 0x0024,
        CSIDL_SYSTEM = 0x0025,
        CSIDL_PROGRAM_FILES = 0x0026,
        CSIDL_MYPICTURES = 0x0027,
        CSIDL_PROFILE = 0x0028,
        CSIDL_CONNECTIONS = 0x0031,
    }

    /// <summary>IExtractImage::GetLocation flags (IEIFLAG_*).</summary>
    [Flags]
    public enum EIEIFLAG
    {
        /// <summary>
        /// Independent option bits for an IExtractImage request, combined with |.
        /// </summary>
        IEIFLAG_ASYNC = 0x0001,
        IEIFLAG_CACHE = 0x0002,
        IEIFLAG_ASPECT = 0x0004,
        IEIFLAG_OFFLINE = 0x0008,
        IEIFLAG_GLEAM = 0x0010,
        IEIFLAG_SCREEN = 0x0020,
        IEIFLAG_ORIGSIZE = 0x0040,
        IEIFLAG_NOSTAMP = 0x0080,
        IEIFLAG_NOBORDER = 0x0100,
        IEIFLAG_QUALITY = 0x0200,
        IEIFLAG_REFRESH = 0x0400,
    }

    /// <summary>IExtractImage priorities (IEI_PRIORITY_*).</summary>
    public enum EIEIPRIORITY : uint
    {
        /// <summary>
        /// Priorities are values, not bits: MIN 0, NORMAL = ITSAT_DEFAULT_PRIORITY = 0x10000000,
        /// and MAX 0x7FFFFFFF, the largest positive 32-bit value, so each fits both an int and a
        /// uint.
        /// </summary>
        IEI_PRIORITY_MIN = 0x00000000,
        ITSAT_DEFAULT_PRIORITY = 0x10000000,
        IEI_PRIORITY_NORMAL = ITSAT_DEFAULT_PRIORITY,
        IEI_PRIORITY_MAX = 0x7FFFFFFF,
    }

    /// <summary>EXPLORER_BROWSER_OPTIONS (EBO_*).</summary>
    [Flags]
    public enum ExplorerBrowserOptions
    {
        /// <summary>
        /// Option bits of the explorer browser; None leaves all of them off.
        /// </summary>
        None = 0x00000000,
        NavigateOnce = 0x00000001,
        ShowFrames = 0x00000002,
        AlwaysNavigate = 0x00000004,
        NoTravelLog = 0x00000008,
        NoWrapperWindow = 0x00000010,
        HtmlSharepointView = 0x00000020,
        NoBorder = 0x00000040,
        NoPersistViewState = 0x00000080,
    }

    /// <summary>KNOWN_FOLDER_FLAG (KF_FLAG_*).</summary>
    [Flags]
    public enum KnownFolderFlags : uint
    {
        /// <summary>
        /// KF_FLAG_DEFAULT is zero, and the options are combined with |; KF_FLAG_CREATE creates the
        /// folder when it does not exist.
        /// </summary>
        KF_FLAG_DEFAULT = 0x00000000,
        KF_FLAG_SIMPLE_IDLIST = 0x00000100,
        KF_FLAG_NOT_PARENT_RELATIVE = 0x00000200,
        KF_FLAG_DEFAULT_PATH = 0x00000400,
        KF_FLAG_INIT = 0x00000800,
        KF_FLAG_NO_ALIAS = 0x00001000,
        KF_FLAG_DONT_UNEXPAND = 0x00002000,
        KF_FLAG_DONT_VERIFY = 0x00004000,
        KF_FLAG_CREATE = 0x00008000,
        KF_FLAG_NO_APPCONTAINER_REDIRECTION = 0x00010000,
        /// <summary>
        /// KF_FLAG_ALIAS_ONLY is bit 31, which needs the uint base type.
        /// </summary>
        KF_FLAG_ALIAS_ONLY = 0x80000000,
    }

    /// <summary>List view notification codes (LVN_*), as found in NMHDR.code.</summary>
    public enum LVN
    {
        /// <summary>
        /// These codes arrive in NMHDR.code, a UINT that reads as these negatives when taken as
        /// int. Counting down from -100, ITEMCHANGED is -101. A list view sends the A (-105, -106)
        /// or W (-175, -176) label edit codes according to its character set, so both pairs are
        /// declared.
        /// </summary>
        ITEMCHANGING = -100,
        ITEMCHANGED = -101,
        INSERTITEM = -102,
        DELETEITEM = -103,
        DELETEALLITEMS = -104,
        BEGINLABELEDITA = -105,
        ENDLABELEDITA = -106,
        COLUMNCLICK = -108,
        BEGINDRAG = -109,
        BEGINRDRAG = -111,
        BEGINLABELEDITW = -175,
        ENDLABELEDITW = -176,
    }

    /// <summary>PROPDESC_FORMAT_FLAGS (PDFF_*).</summary>
    [Flags]
    public enum PropertyDescriptionFormatOptions
    {
        /// <summary>
        /// PDFF bits are combined with |, and None (zero) gives the default formatting.
        /// </summary>
        None = 0x00000000,
        PrefixName = 0x00000001,
        FileName = 0x00000002,
        AlwaysKB = 0x00000004,
        RightToLeft = 0x00000008,
        ShortTime = 0x00000010,
        LongTime = 0x00000020,
        HideTime = 0x00000040,
        ShortDate = 0x00000080,
        LongDate = 0x00000100,
        HideDate = 0x00000200,
        RelativeDate = 0x00000400,
        UseEditInvitation = 0x00000800,
        ReadOnly = 0x00001000,
        NoAutoReadingOrder = 0x00002000,
    }

    /// <summary>IQueryInfo::GetInfoTip flags (QITIPF_*).</summary>
    [Flags]
    public enum QITIPF
    {
        /// <summary>
        /// QITIPF_DEFAULT is zero; the other values are independent bits.
        /// </summary>
        QITIPF_DEFAULT = 0x00000000,
        QITIPF_USENAME = 0x00000001,
        QITIPF_LINKNOTARGET = 0x00000002,
        QITIPF_LINKUSETARGET = 0x00000004,
        QITIPF_USESLOWTIP = 0x00000008,
        QITIPF_SINGLELINE = 0x00000010,
    }

    /// <summary>SHAutoComplete flags (SHACF_*).</summary>
    [Flags]
    public enum SHACF : uint
    {
        /// <summary>
        /// SHACF_DEFAULT is zero; the FORCE_ON and FORCE_OFF pairs override the user's setting for
        /// suggest and for append.
        /// </summary>
        SHACF_DEFAULT = 0x00000000,
        SHACF_FILESYSTEM = 0x00000001,
        SHACF_URLHISTORY = 0x00000002,
        SHACF_URLMRU = 0x00000004,
        SHACF_USETAB = 0x00000008,
        SHACF_FILESYS_ONLY = 0x00000010,
        SHACF_FILESYS_DIRS = 0x00000020,
        SHACF_VIRTUAL_NAMESPACE = 0x00000040,
        SHACF_AUTOSUGGEST_FORCE_ON = 0x10000000,
        SHACF_AUTOSUGGEST_FORCE_OFF = 0x20000000,
        SHACF_AUTOAPPEND_FORCE_ON = 0x40000000,
        /// <summary>
        /// SHACF_AUTOAPPEND_FORCE_OFF is bit 31, which needs the uint base type.
        /// </summary>
        SHACF_AUTOAPPEND_FORCE_OFF = 0x80000000,
    }

    /// <summary>SHGetFileInfo flags (SHGFI_*).</summary>
    [Flags]
    public enum SHGFI : uint
    {
        /// <summary>
        /// SHGFI_LARGEICON is zero, so the large icon is what comes back when SHGFI_SMALLICON (0x1)
        /// is not set, and HasFlag(LARGEICON) is true for every value.
        /// </summary>
        SHGFI_LARGEICON = 0x000000000,
        SHGFI_SMALLICON = 0x000000001,
        SHGFI_OPENICON = 0x000000002,
        SHGFI_SHELLICONSIZE = 0x000000004,
        /// <summary>
        /// With SHGFI_PIDL the path argument is an item id list pointer instead of a string.
        /// </summary>
        SHGFI_PIDL = 0x000000008,
        SHGFI_USEFILEATTRIBUTES = 0x000000010,
        SHGFI_ADDOVERLAYS = 0x000000020,
        SHGFI_OVERLAYINDEX = 0x000000040,
        SHGFI_ICON = 0x000000100,
        SHGFI_DISPLAYNAME = 0x000000200,
        SHGFI_TYPENAME = 0x000000400,
        SHGFI_ATTRIBUTES = 0x000000800,
        SHGFI_ICONLOCATION = 0x000001000,
        SHGFI_EXETYPE = 0x000002000,
        /// <summary>
        /// SHGFI_SYSICONINDEX returns an index into the system image list.
        /// </summary>
        SHGFI_SYSICONINDEX = 0x000004000,
        SHGFI_LINKOVERLAY = 0x000008000,
        SHGFI_SELECTED = 0x000010000,
        SHGFI_ATTR_SPECIFIED = 0x000020000,
    }

    /// <summary>SHGDNF display name flags (SHGDN_*).</summary>
    [Flags]
    public enum SHGNO : uint
    {
        /// <summary>
        /// SHGDN_NORMAL (0) gives a name relative to the desktop and INFOLDER (1) one relative to
        /// the parent. FORPARSING 0x8000 is the form ShellApi.GetDomainFromIdList asks for, and
        /// INFOLDER | FORPARSING = 0x8001.
        /// </summary>
        SHGDN_NORMAL = 0x0000,
        SHGDN_INFOLDER = 0x0001,
        SHGDN_FOREDITING = 0x1000,
        SHGDN_FORADDRESSBAR = 0x4000,
        SHGDN_FORPARSING = 0x8000,
    }

    /// <summary>IShellItem::GetDisplayName forms (SIGDN_*).</summary>
    public enum SIGDN
    {
        /// <summary>
        /// SIGDN values are ids, not bits, but the low 16 bits of each equal an SHGDN combination:
        /// PARENTRELATIVEPARSING 0x80018001 ends in 0x8001 (INFOLDER|FORPARSING), and
        /// DESKTOPABSOLUTEPARSING 0x80028000 ends in 0x8000 (FORPARSING).
        /// </summary>
        SIGDN_NORMALDISPLAY = 0x00000000,
        /// <summary>
        /// unchecked((int)...) is needed because these values exceed int.MaxValue; the cast keeps
        /// the bit pattern as a negative int.
        /// </summary>
        SIGDN_PARENTRELATIVEPARSING = unchecked((int)0x80018001),
        SIGDN_DESKTOPABSOLUTEPARSING = unchecked((int)0x80028000),
        SIGDN_PARENTRELATIVEEDITING = unchecked((int)0x80031001),
        SIGDN_DESKTOPABSOLUTEEDITING = unchecked((int)0x8004C000),
        SIGDN_FILESYSPATH = unchecked((int)0x80058000),
        SIGDN_URL = unchecked((int)0x80068000),
        SIGDN_PARENTRELATIVEFORADDRESSBAR = unchecked((int)0x8007C001),
        SIGDN_PARENTRELATIVE = unchecked((int)0x80080001),
        SIGDN_PARENTRELATIVEFORUI = unchecked((int)0x80094001),
    }

    /// <summary>Storage access modes (STGM_*).</summary>
    [Flags]
    public enum STGM : uint
    {
        /// <summary>
        /// Access (bits 0 to 1: READ 0, WRITE 1, READWRITE 2) and share mode (bits 4 to 6) are
        /// fields, not bits. SHARE_DENY_READ 0x30 equals SHARE_EXCLUSIVE 0x10 | SHARE_DENY_WRITE
        /// 0x20, so HasFlag(SHARE_EXCLUSIVE) is true for DENY_READ; compare (value &amp; 0x70)
        /// instead. READ being zero makes HasFlag(STGM_READ) always true.
        /// </summary>
        STGM_READ = 0x00000000,
        STGM_WRITE = 0x00000001,
        STGM_READWRITE = 0x00000002,
        STGM_SHARE_DENY_NONE = 0x00000040,
        STGM_SHARE_DENY_READ = 0x00000030,
        STGM_SHARE_DENY_WRITE = 0x00000020,
        STGM_SHARE_EXCLUSIVE = 0x00000010,
        /// <summary>
        /// STGM_CREATE is a separate bit outside both fields.
        /// </summary>
        STGM_CREATE = 0x00001000,
    }

    /// <summary>IShellView3::CreateViewWindow3 flags (SV3CVW3_*).</summary>
    [Flags]
    public enum SV3CVW3_FLAGS : uint
    {
        /// <summary>
        /// DEFAULT is zero; FORCEVIEWMODE and FORCEFOLDERFLAGS make the given view mode or folder
        /// flags take precedence over saved view state.
        /// </summary>
        DEFAULT = 0x00000000,
        NONINTERACTIVE = 0x00000001,
        FORCEVIEWMODE = 0x00000002,
        FORCEFOLDERFLAGS = 0x00000004,
    }

    /// <summary>SetWindowPos flags (SWP_*).</summary>
    [Flags]
    public enum SWP : uint
    {
        /// <summary>
        /// NOSIZE | NOMOVE (0x3) with NOZORDER keeps the window where it is, so the call only
        /// applies its other bits, such as FRAMECHANGED or SHOWWINDOW.
        /// </summary>
        NOSIZE = 0x0001,
        NOMOVE = 0x0002,
        NOZORDER = 0x0004,
        NOREDRAW = 0x0008,
        NOACTIVATE = 0x0010,
        FRAMECHANGED = 0x0020,
        /// <summary>
        /// SHOWWINDOW and HIDEWINDOW are opposite requests, each its own bit.
        /// </summary>
        SHOWWINDOW = 0x0040,
        HIDEWINDOW = 0x0080,
        NOOWNERZORDER = 0x0200,
    }

    /// <summary>TVM_SELECTITEM / TVM_GETNEXTITEM codes (TVGN_*).</summary>
    public enum TVGN
    {
        /// <summary>
        /// Codes, not bits: one of them goes as wParam of TVM.SELECTITEM, with the item in lParam.
        /// CARET (9) selects the item, and DROPHILITE (8) only highlights it as a drop target.
        /// </summary>
        ROOT = 0x0000,
        NEXT = 0x0001,
        PREVIOUS = 0x0002,
        PARENT = 0x0003,
        CHILD = 0x0004,
        FIRSTVISIBLE = 0x0005,
        NEXTVISIBLE = 0x0006,
        PREVIOUSVISIBLE = 0x0007,
        DROPHILITE = 0x0008,
        CARET = 0x0009,
        LASTVISIBLE = 0x000A,
    }

    /// <summary>TVITEM.mask bits (TVIF_*).</summary>
    [Flags]
    public enum TVIF : uint
    {
        /// <summary>
        /// These bits mark which TVITEM fields TVM.SETITEM uses, and a field whose bit is clear is
        /// ignored; e.g. TEXT | IMAGE | SELECTEDIMAGE = 0x23.
        /// </summary>
        TEXT = 0x0001,
        IMAGE = 0x0002,
        PARAM = 0x0004,
        STATE = 0x0008,
        HANDLE = 0x0010,
        SELECTEDIMAGE = 0x0020,
        CHILDREN = 0x0040,
        INTEGRAL = 0x0080,
        STATEEX = 0x0100,
        EXPANDEDIMAGE = 0x0200,
    }

    /// <summary>Tree view item states (TVIS_*).</summary>
    [Flags]
    public enum TVIS : uint
    {
        SELECTED = 0x0002,
        CUT = 0x0004,
        DROPHILITED = 0x0008,
        BOLD = 0x0010,
        EXPANDED = 0x0020,
        EXPANDEDONCE = 0x0040,
        EXPANDPARTIAL = 0x0080,
        /// <summary>
        /// OVERLAYMASK is the same bits 8 to 11 as LVIS.OVERLAYMASK and is filled by
        /// INDEXTOOVERLAYMASK.
        /// </summary>
        OVERLAYMASK = 0x0F00,
        STATEIMAGEMASK = 0xF000,
        /// <summary>
        /// USERMASK and STATEIMAGEMASK are two names for the same bits 0xF000.
        /// </summary>
        USERMASK = 0xF000,
    }

    /// <summary>Result codes of WNetGetConnection (winerror.h ERROR_*).</summary>
    public enum WNetGetConnectionResultCodes
    {
        /// <summary>
        /// These are ordinary Win32 error codes listed out of numeric order, so
        /// ShellApi.GetErrorMessageText can turn any of them into the system's text. NO_ERROR (0)
        /// is success.
        /// </summary>
        NO_ERROR = 0,
        ERROR_NOT_SUPPORTED = 50,
        ERROR_BAD_DEVICE = 1200,
        ERROR_CONNECTION_UNAVAIL = 1201,
        ERROR_DEVICE_ALREADY_REMEMBERED = 1202,
        ERROR_NO_NET_OR_BAD_PATH = 1203,
        ERROR_EXTENDED_ERROR = 1208,
        /// <summary>
        /// ERROR_MORE_DATA means the buffer passed was too small, and the needed length comes back
        /// in the length argument.
        /// </summary>
        ERROR_MORE_DATA = 234,
        ERROR_NOT_CONNECTED = 2250,
        ERROR_NO_NETWORK = 1222,
    }
}
