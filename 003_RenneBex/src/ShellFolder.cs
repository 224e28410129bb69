namespace RenneBex
{
    /// <summary>
    /// Special folders of the shell namespace. The folders Windows knows by a CSIDL carry the CSIDL
    /// value; the library's own values are negative (folders reached only through a known folder id
    /// or a shell class id) or above the CSIDL range (values that name no folder).
    /// </summary>
    public enum ShellFolder
    {
        // CSIDL values
        Desktop = 0x0000,
        DesktopRoot = Desktop,
        DesktopFolder = Desktop,
        SF_DESKTOP = Desktop,
        CSIDL_DESKTOPEXPANDED = Desktop,
        Internet = 0x0001,
        Controls = 0x0003,
        ControlPanel = Controls,
        Printers = 0x0004,
        Personal = 0x0005,
        MyDocuments = Personal,
        Documents = Personal,
        Recent = 0x0008,
        BitBucket = 0x000a,
        Bitbucket = BitBucket,
        RecycleBinFolder = BitBucket,
        CSIDL_BITBUCKET = BitBucket,
        MyMusic = 0x000d,
        MyVideo = 0x000e,
        DesktopDirectory = 0x0010,
        Drives = 0x0011,
        MyComputer = Drives,
        Computer = Drives,
        SF_MYCOMPUTER = Drives,
        Network = 0x0012,
        NetworkExplorerFolder = Network,
        SF_NETWORK = Network,
        CSIDL_NETWORK = Network,
        NetHood = 0x0013,
        Nethood = NetHood,
        CSIDL_NETHOOD = NetHood,
        MyPictures = 0x0027,
        User = 0x0028,
        Connections = 0x0031,
        NetworkConnections = Connections,
        ComputersNearMe = 0x003d,

        // Folders without a CSIDL. Links (-1) is listed in user order, not sorted.
        Links = -1,
        QuickAccess = -2,
        Libraries = -3,
        SF_LIBRARIES = Libraries,
        DocumentsLibrary = -4,
        MusicLibrary = -5,
        PicturesLibrary = -6,
        VideosLibrary = -7,
        OneDrive = -8,
        SF_OneDrive = OneDrive,
        ControlPanelFolders = -9,
        ControlPanelSubFolder = -10,
        FolderView = -11,
        TreeRoot = -12,
        CustomDestination = -13,
        /// <summary>Any special folder: an id list lies in it when it lies in one of them.</summary>
        SpecialFoldersMask = -14,

        // Values that name no special folder.
        /// <summary>An ordinary file system folder.</summary>
        FileSystemFolder = -20,
        None = FileSystemFolder,
        NotSpecial = FileSystemFolder,
        /// <summary>A valid id list that is no recognised folder.</summary>
        Unknown = -21,
        /// <summary>An invalid id list.</summary>
        Invalid = -22,
        Empty = -23,
        FileSystem = 252,
        Path = 254,
        SF_PATH = Path,
        Custom = 255,
        CustomSpecialFolder = Custom
    }

    /// <summary>
    /// ShellFolder values that say what kind of object a ShellBrowser's active object is.
    /// </summary>
    public static class ShellSpecialObject
    {
        /// <summary>An ordinary file system object.</summary>
        public const ShellFolder None = ShellFolder.None;
        /// <summary>An object that is no recognised folder.</summary>
        public const ShellFolder UNDEF = ShellFolder.Unknown;
        /// <summary>No valid object.</summary>
        public const ShellFolder MON = ShellFolder.Invalid;
    }
}
