/*
 * Declares the managed views of the Windows shell, OLE and search COM interfaces that the program
 * calls through, plus the FileOpenDialog coclass. A call goes to the native function at the
 * method's vtable position, counted after the three IUnknown slots the runtime supplies, so the
 * order of declarations decides which function runs and the names do not. Nearly every method has
 * PreserveSig and returns the raw HRESULT as an int: 0 is S_OK, 1 is S_FALSE and negative values
 * are failures, and callers must test it. The aliases bind FILETIME and IDataObject to the
 * ComTypes types, so they do not clash with the WinForms IDataObject.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Text;
using FILETIME = System.Runtime.InteropServices.ComTypes.FILETIME;
using System.Windows.Forms;
using RenneBex.Com.Search;
using IDataObject = System.Runtime.InteropServices.ComTypes.IDataObject;

// Shell COM interfaces. Each declares the full vtable in SDK order; slots inherited from a base
// interface other than IUnknown are declared again first, so the C# interfaces do not derive from
// each other.
namespace RenneBex
{
    /// <summary>
    /// Folder interface that turns names into item ID lists (pidls), lists children, binds to
    /// subfolders and gets names, attributes and UI objects for items. Pidls passed in are relative
    /// to this folder unless a method says otherwise.
    /// </summary>
    [ComImport, Guid("000214E6-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IShellFolder
    {
        /// <summary>
        /// On success ppidl is a new ID list that the caller owns and frees with CoTaskMemFree.
        /// pdwAttributes is in and out: pass the attribute bits to query, or 0 to query none.
        /// </summary>
        [PreserveSig]
        int ParseDisplayName(IntPtr hwnd, IntPtr pbc, [MarshalAs(UnmanagedType.LPWStr)] string pszDisplayName,
            out int pchEaten, out IntPtr ppidl, ref int pdwAttributes);
        /// <summary>
        /// Can return S_FALSE with a null enumerator when there is nothing to list, so check
        /// ppenumIDList for null as well as the HRESULT.
        /// </summary>
        [PreserveSig]
        int EnumObjects(IntPtr hwnd, SHCONTF grfFlags, out IEnumIDList ppenumIDList);
        /// <summary>
        /// With LPStruct, the Guid is passed as a pointer (a REFIID), which is the shape the native
        /// method expects. The out parameter is typed as IShellFolder, so riid must ask for that
        /// interface or one whose vtable starts the same way.
        /// </summary>
        [PreserveSig]
        int BindToObject(IntPtr pidl, IntPtr pbc, [MarshalAs(UnmanagedType.LPStruct)] Guid riid, out IShellFolder ppv);
        /// <summary>
        /// Returns a raw interface pointer, so the caller owns one reference and must release it.
        /// </summary>
        [PreserveSig]
        int BindToStorage(IntPtr pidl, IntPtr pbc, [MarshalAs(UnmanagedType.LPStruct)] Guid riid, out IntPtr ppv);
        /// <summary>
        /// The sign of the code part of the HRESULT gives the order: negative means pidl1 sorts
        /// first, 0 means equal. lParam picks the column to compare.
        /// </summary>
        [PreserveSig]
        int CompareIDs(int lParam, IntPtr pidl1, IntPtr pidl2);
        /// <summary>
        /// Returns an IUnknown wrapper; the caller casts it to the interface named by riid, for
        /// example IShellView.
        /// </summary>
        [PreserveSig]
        int CreateViewObject(IntPtr hwndOwner, ref Guid riid, [MarshalAs(UnmanagedType.IUnknown)] out object ppv);
        /// <summary>
        /// cidl must equal apidl.Length, because the folder reads cidl pointers. rgfInOut goes in
        /// as the mask of attributes to test and comes back with only the bits that hold for all
        /// the items.
        /// </summary>
        [PreserveSig]
        int GetAttributesOf(uint cidl, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] IntPtr[] apidl, ref SFGAOF rgfInOut);
        /// <summary>
        /// Used for item-level objects such as IContextMenu2, IExtractImage or IQueryInfo. All the
        /// pidls must be children of this folder.
        /// </summary>
        [PreserveSig]
        int GetUIObjectOf(IntPtr hwndOwner, uint cidl, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] IntPtr[] apidl,
            ref Guid riid, IntPtr rgfReserved, [MarshalAs(UnmanagedType.IUnknown)] out object ppv);
        /// <summary>
        /// Returns a STRRET, which the caller must convert to a string; the variant it holds
        /// depends on the folder.
        /// </summary>
        [PreserveSig]
        int GetDisplayNameOf(IntPtr pidl, SHGNO uFlags, out STRRET pName);
        /// <summary>
        /// On success ppidlOut is the item's new ID list and the caller owns it. The old pidl is no
        /// longer valid.
        /// </summary>
        [PreserveSig]
        int SetNameOf(IntPtr hwnd, IntPtr pidl, [MarshalAs(UnmanagedType.LPWStr)] string pszName, SHGNO uFlags, out IntPtr ppidlOut);
    }

    /// <summary>
    /// Because the ten IShellFolder methods fill slots 3 to 12, GetDefaultSearchGUID lands in slot
    /// 13. Adding or reordering any of the inherited declarations would shift every IShellFolder2
    /// call onto the wrong native function.
    /// </summary>
    [ComImport, Guid("93F2F68C-1D1B-11D3-A30E-00C04F79ABD1"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IShellFolder2
    {
        // IShellFolder
        [PreserveSig]
        int ParseDisplayName(IntPtr hwnd, IntPtr pbc, [MarshalAs(UnmanagedType.LPWStr)] string pszDisplayName,
            out int pchEaten, out IntPtr ppidl, ref int pdwAttributes);
        [PreserveSig]
        int EnumObjects(IntPtr hwnd, SHCONTF grfFlags, out IEnumIDList ppenumIDList);
        [PreserveSig]
        int BindToObject(IntPtr pidl, IntPtr pbc, [MarshalAs(UnmanagedType.LPStruct)] Guid riid, out IShellFolder ppv);
        [PreserveSig]
        int BindToStorage(IntPtr pidl, IntPtr pbc, [MarshalAs(UnmanagedType.LPStruct)] Guid riid, out IntPtr ppv);
        [PreserveSig]
        int CompareIDs(int lParam, IntPtr pidl1, IntPtr pidl2);
        [PreserveSig]
        int CreateViewObject(IntPtr hwndOwner, ref Guid riid, [MarshalAs(UnmanagedType.IUnknown)] out object ppv);
        [PreserveSig]
        int GetAttributesOf(uint cidl, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] IntPtr[] apidl, ref SFGAOF rgfInOut);
        [PreserveSig]
        int GetUIObjectOf(IntPtr hwndOwner, uint cidl, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] IntPtr[] apidl,
            ref Guid riid, IntPtr rgfReserved, [MarshalAs(UnmanagedType.IUnknown)] out object ppv);
        [PreserveSig]
        int GetDisplayNameOf(IntPtr pidl, SHGNO uFlags, out STRRET pName);
        [PreserveSig]
        int SetNameOf(IntPtr hwnd, IntPtr pidl, [MarshalAs(UnmanagedType.LPWStr)] string pszName, SHGNO uFlags, out IntPtr ppidlOut);
        // IShellFolder2
        [PreserveSig]
        int GetDefaultSearchGUID(out Guid pguid);
        /// <summary>
        /// Gives a raw IEnumExtraSearch pointer, which the caller must release.
        /// </summary>
        [PreserveSig]
        int EnumSearches(out IntPtr ppenum);
        /// <summary>
        /// dwRes is reserved and passed as 0.
        /// </summary>
        [PreserveSig]
        int GetDefaultColumn(uint dwRes, out uint pSort, out uint pDisplay);
        /// <summary>
        /// iColumn is a zero-based column index. The flags tell the type and default visibility of
        /// the column.
        /// </summary>
        [PreserveSig]
        int GetDefaultColumnState(int iColumn, out SHCOLSTATE pcsFlags);
        /// <summary>
        /// pv is marshaled from a VARIANT into a managed object. Its type depends on the property
        /// named by pscid.
        /// </summary>
        [PreserveSig]
        int GetDetailsEx(IntPtr pidl, ref SHCOLUMNID pscid, out object pv);
        /// <summary>
        /// Passing a null pidl returns the column header rather than an item's value. Calling with
        /// rising iColumn until failure lists all the columns.
        /// </summary>
        [PreserveSig]
        int GetDetailsOf(IntPtr pidl, int iColumn, out ShellDetails psd);
        /// <summary>
        /// Maps a column index to the property key that GetDetailsEx expects.
        /// </summary>
        [PreserveSig]
        int MapColumnToSCID(int iColumn, out SHCOLUMNID pscid);
    }

    /// <summary>
    /// Enumerator of child pidls, obtained from EnumObjects.
    /// </summary>
    [ComImport, Guid("000214F2-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IEnumIDList
    {
        /// <summary>
        /// The single out IntPtr holds one pidl, so celt must be 1. It returns 0 with one pidl,
        /// which the caller owns and frees, and 1 (S_FALSE) when the list is done. Loop until the
        /// result is not 0.
        /// </summary>
        [PreserveSig]
        int Next(int celt, out IntPtr rgelt, out ulong pceltFetched);
        /// <summary>
        /// Returns S_FALSE if fewer than celt items were left to skip.
        /// </summary>
        [PreserveSig]
        int Skip(int celt);
        [PreserveSig]
        int Reset();
        /// <summary>
        /// The clone keeps its own position, independent of this enumerator.
        /// </summary>
        [PreserveSig]
        int Clone(out IEnumIDList ppenum);
    }

    /// <summary>
    /// Base window interface of shell views and browsers.
    /// </summary>
    [ComImport, Guid("00000114-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IOleWindow
    {
        /// <summary>
        /// phwnd receives the window handle of the object; it is not owned by the caller.
        /// </summary>
        [PreserveSig]
        int GetWindow(out IntPtr phwnd);
        [PreserveSig]
        int ContextSensitiveHelp(bool fEnterMode);
    }

    /// <summary>
    /// Folder view hosted by a browser; the browser object passed to CreateViewWindow is the one
    /// the view calls back.
    /// </summary>
    [ComImport, Guid("000214E3-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IShellView
    {
        // IOleWindow
        [PreserveSig]
        int GetWindow(out IntPtr phwnd);
        /// <summary>
        /// The two IOleWindow slots come first, so TranslateAccelerator is slot 5.
        /// </summary>
        [PreserveSig]
        int ContextSensitiveHelp(bool fEnterMode);
        // IShellView
        [PreserveSig]
        int TranslateAccelerator(IntPtr pmsg);
        /// <summary>
        /// fEnable false disables modeless dialogs of the view while a modal one is up; pair each
        /// false with a later true.
        /// </summary>
        [PreserveSig]
        int EnableModeless(bool fEnable);
        /// <summary>
        /// uState takes the SVUIA values that tell whether the view is deactivated, activated
        /// without focus or activated with focus.
        /// </summary>
        [PreserveSig]
        int UIActivate(int uState);
        /// <summary>
        /// Re-reads the folder contents into the view.
        /// </summary>
        [PreserveSig]
        int Refresh();
        /// <summary>
        /// Creates the view window inside prcView; phWnd receives its handle. psvPrevious may be
        /// null when no view was shown before.
        /// </summary>
        [PreserveSig]
        int CreateViewWindow(IShellView psvPrevious, ref FolderSettings pfs, IShellBrowser psb, ref RECT prcView, ref IntPtr phWnd);
        /// <summary>
        /// Call before releasing the view so its window and resources go away.
        /// </summary>
        [PreserveSig]
        int DestroyViewWindow();
        /// <summary>
        /// Fills pfs with the view mode and flags in use, for example to carry them to the next
        /// view.
        /// </summary>
        [PreserveSig]
        int GetCurrentInfo(ref FolderSettings pfs);
        /// <summary>
        /// pfn and lparam are the native callback and context used to add property pages.
        /// </summary>
        [PreserveSig]
        int AddPropertySheetPages(uint dwReserved, IntPtr pfn, IntPtr lparam);
        /// <summary>
        /// Asks the view to persist its state through the browser's GetViewStateStream.
        /// </summary>
        [PreserveSig]
        int SaveViewState();
        /// <summary>
        /// uFlags are SVSI bits such as select, deselect or ensure visible, combined as needed.
        /// </summary>
        [PreserveSig]
        int SelectItem(IntPtr pidlItem, SVSI uFlags);
        /// <summary>
        /// uItem picks which items, such as the selection or all items, and riid the interface, for
        /// example an IDataObject.
        /// </summary>
        [PreserveSig]
        int GetItemObject(SVGIO uItem, ref Guid riid, [MarshalAs(UnmanagedType.IUnknown)] out object ppv);
    }

    /// <summary>
    /// The IOleWindow, IShellView and IShellView2 slots come before CreateViewWindow3 in this
    /// order; the first IShellView3 method is slot 20.
    /// </summary>
    [ComImport, Guid("EC39FA88-F8AF-41C5-8421-38BED28F4673"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IShellView3
    {
        // IOleWindow
        [PreserveSig]
        int GetWindow(out IntPtr phwnd);
        [PreserveSig]
        int ContextSensitiveHelp(bool fEnterMode);
        // IShellView
        [PreserveSig]
        int TranslateAccelerator(IntPtr pmsg);
        [PreserveSig]
        int EnableModeless(bool fEnable);
        [PreserveSig]
        int UIActivate(int uState);
        [PreserveSig]
        int Refresh();
        [PreserveSig]
        int CreateViewWindow(IShellView psvPrevious, ref FolderSettings pfs, IShellBrowser psb, ref RECT prcView, ref IntPtr phWnd);
        [PreserveSig]
        int DestroyViewWindow();
        [PreserveSig]
        int GetCurrentInfo(ref FolderSettings pfs);
        [PreserveSig]
        int AddPropertySheetPages(uint dwReserved, IntPtr pfn, IntPtr lparam);
        [PreserveSig]
        int SaveViewState();
        [PreserveSig]
        int SelectItem(IntPtr pidlItem, SVSI uFlags);
        [PreserveSig]
        int GetItemObject(SVGIO uItem, ref Guid riid, [MarshalAs(UnmanagedType.IUnknown)] out object ppv);
        // IShellView2
        [PreserveSig]
        int GetView(ref Guid pvid, uint uView);
        /// <summary>
        /// lpParams is a pointer to a native parameter block.
        /// </summary>
        [PreserveSig]
        int CreateViewWindow2(IntPtr lpParams);
        /// <summary>
        /// Tells the view that an item has a new ID list after a rename.
        /// </summary>
        [PreserveSig]
        int HandleRename(IntPtr pidlNew);
        /// <summary>
        /// ppt points to a native POINT, or is zero for no position.
        /// </summary>
        [PreserveSig]
        int SelectAndPositionItem(IntPtr pidlItem, SVSI uFlags, IntPtr ppt);
        // IShellView3
        [PreserveSig]
        int CreateViewWindow3(IShellBrowser psbOwner, IShellView psvPrev, SV3CVW3_FLAGS dwViewFlags, FolderFlags dwMask,
            FolderFlags dwFlags, int fvMode, int pvid, ref RECT prcView, out uint phwndView);
    }

    /// <summary>
    /// Browser host interface; a view calls back into it for menus, status text, navigation and
    /// control windows.
    /// </summary>
    [ComImport, Guid("000214E2-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IShellBrowser
    {
        // IOleWindow
        [PreserveSig]
        int GetWindow(out IntPtr phwnd);
        [PreserveSig]
        int ContextSensitiveHelp(bool fEnterMode);
        // IShellBrowser
        [PreserveSig]
        int InsertMenusSB(IntPtr hmenuShared, ref IntPtr lpMenuWidths);
        /// <summary>
        /// holemenuRes and hwndActiveObject come from the OLE menu merge protocol.
        /// </summary>
        [PreserveSig]
        int SetMenuSB(IntPtr hmenuShared, IntPtr holemenuRes, IntPtr hwndActiveObject);
        /// <summary>
        /// Removes the browser menus that InsertMenusSB added to hmenuShared.
        /// </summary>
        [PreserveSig]
        int RemoveMenusSB(IntPtr hmenuShared);
        /// <summary>
        /// The view sends its status bar text here; the string is copied to native memory for the
        /// call only.
        /// </summary>
        [PreserveSig]
        int SetStatusTextSB([MarshalAs(UnmanagedType.LPWStr)] string pszStatusText);
        /// <summary>
        /// Browser side of EnableModeless; a false call must be balanced by a true one.
        /// </summary>
        [PreserveSig]
        int EnableModelessSB(bool fEnable);
        /// <summary>
        /// wID is the command identifier from the accelerator table.
        /// </summary>
        [PreserveSig]
        int TranslateAcceleratorSB(IntPtr pmsg, short wID);
        /// <summary>
        /// wFlags are SBSP bits that choose, for example, absolute versus relative pidl or
        /// navigation back and forward.
        /// </summary>
        [PreserveSig]
        int BrowseObject(IntPtr pidl, uint wFlags);
        /// <summary>
        /// grfMode uses STGM flags; the returned stream is where the view saves its state.
        /// </summary>
        [PreserveSig]
        int GetViewStateStream(uint grfMode, out IStream ppStrm);
        /// <summary>
        /// id is an FCW value naming a control such as the status bar or toolbar.
        /// </summary>
        [PreserveSig]
        int GetControlWindow(uint id, out IntPtr phwnd);
        /// <summary>
        /// Forwards a window message to the control named by id; pret receives its result.
        /// </summary>
        [PreserveSig]
        int SendControlMsg(uint id, uint uMsg, uint wParam, uint lParam, ref long pret);
        /// <summary>
        /// The active view comes back through the ref parameter.
        /// </summary>
        [PreserveSig]
        int QueryActiveShellView(ref IShellView ppshv);
        /// <summary>
        /// The view reports it has gained focus, so the browser can route keyboard input to it.
        /// </summary>
        [PreserveSig]
        int OnViewWindowActive(IShellView pshv);
        /// <summary>
        /// lpButtons points to an array of nButtons native button structures.
        /// </summary>
        [PreserveSig]
        int SetToolbarItems(IntPtr lpButtons, uint nButtons, uint uFlags);
    }

    /// <summary>
    /// Common-dialog callbacks that a view queries from its browser to filter items and handle
    /// default actions.
    /// </summary>
    [ComImport, Guid("000214F1-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ICommDlgBrowser
    {
        /// <summary>
        /// Return S_OK when the browser has handled the double-click or Enter itself, S_FALSE to
        /// let the view run the default verb.
        /// </summary>
        [PreserveSig]
        int OnDefaultCommand(IntPtr ppshv);
        /// <summary>
        /// uChange is a CDBOSC code such as focus gained, focus lost or selection changed.
        /// </summary>
        [PreserveSig]
        int OnStateChange(IntPtr ppshv, uint uChange);
        /// <summary>
        /// Return S_OK to show the item, S_FALSE to hide it; the view calls it once per item while
        /// filling.
        /// </summary>
        [PreserveSig]
        int IncludeObject(IntPtr ppshv, IntPtr pidl);
    }

    /// <summary>
    /// The three ICommDlgBrowser slots come first, so Notify is slot 6.
    /// </summary>
    [ComImport, Guid("10339516-2894-11D2-9039-00C04F8EEB3E"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ICommDlgBrowser2
    {
        // ICommDlgBrowser
        [PreserveSig]
        int OnDefaultCommand(IntPtr ppshv);
        [PreserveSig]
        int OnStateChange(IntPtr ppshv, uint uChange);
        [PreserveSig]
        int IncludeObject(IntPtr ppshv, IntPtr pidl);
        // ICommDlgBrowser2
        [PreserveSig]
        int Notify(IntPtr ppshv, uint dwNotifyType);
        /// <summary>
        /// cchMax is the size of the text buffer in characters.
        /// </summary>
        [PreserveSig]
        int GetDefaultMenuText(IntPtr ppshv, [MarshalAs(UnmanagedType.LPWStr)] string pszText, int cchMax);
        /// <summary>
        /// pdwFlags is in and out: it receives CDB2GVF flags that change which items the view
        /// shows.
        /// </summary>
        [PreserveSig]
        int GetViewFlags(ref uint pdwFlags);
    }

    /// <summary>IContextMenu2; also serves as the menu message handler of the context menu windows.</summary>
    [ComImport, Guid("000214F4-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IContextMenu2
    {
        // IContextMenu
        [PreserveSig]
        int QueryContextMenu(IntPtr hMenu, int indexMenu, int idCmdFirst, int idCmdLast, CMF uFlags);
        /// <summary>
        /// Command ids are offsets from the idCmdFirst passed to QueryContextMenu: with idCmdFirst
        /// 1, a menu pick of id 4 is invoked as verb offset 3. QueryContextMenu returns the number
        /// of ids it used in the code part of its HRESULT.
        /// </summary>
        [PreserveSig]
        int InvokeCommand(ref CMINVOKECOMMANDINFOEX cmi);
        /// <summary>
        /// idcmd is the same offset as for InvokeCommand. The builder must have a capacity of at
        /// least cch characters, for example 260 for a cch of 260, or the returned text can be cut.
        /// </summary>
        [PreserveSig]
        int GetCommandString(int idcmd, GCS uflags, int reserved, [Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder commandstring, int cch);
        // IContextMenu2
        [PreserveSig]
        int HandleMenuMsg(int uMsg, IntPtr wParam, IntPtr lParam);
    }

    /// <summary>
    /// Thumbnail extractor gained through GetUIObjectOf. GetLocation must be called before Extract,
    /// because it sets the size and flags that Extract uses.
    /// </summary>
    [ComImport, Guid("BB2E617C-0920-11D1-9A0B-00C04FC2D6C1"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IExtractImage
    {
        /// <summary>
        /// prgSize is the requested thumbnail size; pdwFlags goes in as IEIFLAG bits and may come
        /// back changed. The path buffer must hold cch characters.
        /// </summary>
        [PreserveSig]
        int GetLocation([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszPathBuffer, int cch, ref int pdwPriority,
            ref SIZE prgSize, int dwRecClrDepth, ref int pdwFlags);
        /// <summary>
        /// On success the caller owns the HBITMAP and must delete it with DeleteObject.
        /// </summary>
        [PreserveSig]
        int Extract(out IntPtr phBmpThumbnail);
    }

    /// <summary>The Windows IShellItem interface.</summary>
    [ComImport, Guid("43826D1E-E718-42EE-BC55-A1E261C37BFE"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IShellItemNative
    {
        /// <summary>
        /// Returns a raw pointer to the riid interface of the handler named by bhid; the caller
        /// must release it.
        /// </summary>
        [PreserveSig]
        int BindToHandler(IntPtr pbc, ref Guid bhid, ref Guid riid, out IntPtr ppv);
        /// <summary>
        /// Fails at the root of the namespace, where there is no parent.
        /// </summary>
        [PreserveSig]
        int GetParent(out IShellItemNative ppsi);
        /// <summary>
        /// The name is CoTaskMem memory that the caller reads with Marshal.PtrToStringUni and frees
        /// with Marshal.FreeCoTaskMem. Here the marshaler does not do it, unlike GetString in
        /// IShellItem2Native.
        /// </summary>
        [PreserveSig]
        int GetDisplayName(SIGDN sigdnName, out IntPtr ppszName);
        /// <summary>
        /// psfgaoAttribs receives only the bits of sfgaoMask that are set; S_FALSE means some of
        /// the masked bits are not set.
        /// </summary>
        [PreserveSig]
        int GetAttributes(SFGAOF sfgaoMask, out SFGAOF psfgaoAttribs);
        /// <summary>
        /// piOrder is 0 when the items are the same; hint is an SICHINT value that chooses how to
        /// compare.
        /// </summary>
        [PreserveSig]
        int Compare(IShellItemNative psi, uint hint, out int piOrder);
    }

    /// <summary>The Windows IShellItem2 interface.</summary>
    [ComImport, Guid("7E9FB0D3-919F-4307-AB2E-9B1860310C93"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IShellItem2Native
    {
        // IShellItem
        [PreserveSig]
        int BindToHandler(IntPtr pbc, ref Guid bhid, ref Guid riid, out IntPtr ppv);
        /// <summary>
        /// The five IShellItem slots come first, so GetPropertyStore is slot 8.
        /// </summary>
        [PreserveSig]
        int GetParent(out IShellItemNative ppsi);
        /// <summary>
        /// Same shape as in IShellItemNative, so the parent comes back as the base item interface.
        /// </summary>
        [PreserveSig]
        int GetDisplayName(SIGDN sigdnName, out IntPtr ppszName);
        /// <summary>
        /// Caller frees the returned name with Marshal.FreeCoTaskMem.
        /// </summary>
        [PreserveSig]
        int GetAttributes(SFGAOF sfgaoMask, out SFGAOF psfgaoAttribs);
        /// <summary>
        /// piOrder is 0 for the same item.
        /// </summary>
        [PreserveSig]
        int Compare(IShellItemNative psi, uint hint, out int piOrder);
        // IShellItem2
        [PreserveSig]
        int GetPropertyStore(int flags, ref Guid riid, out IntPtr ppv);
        /// <summary>
        /// punkCreateObject supplies a class factory that the store uses to build property
        /// handlers.
        /// </summary>
        [PreserveSig]
        int GetPropertyStoreWithCreateObject(int flags, [MarshalAs(UnmanagedType.IUnknown)] object punkCreateObject, ref Guid riid, out IntPtr ppv);
        /// <summary>
        /// rgKeys points to cKeys native property keys.
        /// </summary>
        [PreserveSig]
        int GetPropertyStoreForKeys(IntPtr rgKeys, uint cKeys, int flags, ref Guid riid, out IntPtr ppv);
        /// <summary>
        /// keyType names a property whose value is a property list.
        /// </summary>
        [PreserveSig]
        int GetPropertyDescriptionList(ref SHCOLUMNID keyType, ref Guid riid, out IntPtr ppv);
        /// <summary>
        /// Refreshes cached properties; pbc may be null.
        /// </summary>
        [PreserveSig]
        int Update(IBindCtx pbc);
        /// <summary>
        /// The PROPVARIANT is returned by value into the managed struct; clearing it is the
        /// caller's job.
        /// </summary>
        [PreserveSig]
        int GetProperty(ref SHCOLUMNID key, out PropVariant ppropvar);
        /// <summary>
        /// Reads a CLSID-typed property.
        /// </summary>
        [PreserveSig]
        int GetCLSID(ref SHCOLUMNID key, out Guid pclsid);
        /// <summary>
        /// The result is a ComTypes FILETIME, per the using alias.
        /// </summary>
        [PreserveSig]
        int GetFileTime(ref SHCOLUMNID key, out FILETIME pft);
        /// <summary>
        /// Fails if the property is missing or not convertible to a 32-bit integer.
        /// </summary>
        [PreserveSig]
        int GetInt32(ref SHCOLUMNID key, out int pi);
        /// <summary>
        /// The marshaler copies the returned string and frees its native memory, so no manual free
        /// is needed here.
        /// </summary>
        [PreserveSig]
        int GetString(ref SHCOLUMNID key, [MarshalAs(UnmanagedType.LPWStr)] out string ppsz);
        /// <summary>
        /// Fails if the property is missing or does not fit an unsigned 32-bit value.
        /// </summary>
        [PreserveSig]
        int GetUInt32(ref SHCOLUMNID key, out uint pui);
        /// <summary>
        /// Used for 64-bit values such as sizes.
        /// </summary>
        [PreserveSig]
        int GetUInt64(ref SHCOLUMNID key, out ulong pull);
        /// <summary>
        /// pf is a 32-bit BOOL: any nonzero value is true.
        /// </summary>
        [PreserveSig]
        int GetBool(ref SHCOLUMNID key, out int pf);
    }

    /// <summary>
    /// Image factory of a shell item, giving an icon or thumbnail as a bitmap.
    /// </summary>
    [ComImport, Guid("BCC18B79-BA16-442F-80C4-8A59C30C463B"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IShellItemImageFactory
    {
        /// <summary>
        /// SIZE is passed by value. SIIGBF flags choose icon only, thumbnail only or
        /// bigger-size-OK; the caller owns the returned HBITMAP and deletes it.
        /// </summary>
        [PreserveSig]
        int GetImage(SIZE size, SIIGBF flags, out IntPtr phbm);
    }

    /// <summary>
    /// View interface reached through IShellView.GetItemObject or IExplorerBrowser.GetCurrentView.
    /// </summary>
    [ComImport, Guid("CDE725B0-CCC9-4519-917E-325D72FAB4CE"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IFolderView
    {
        /// <summary>
        /// pViewMode receives an FVM value such as icon, list or details.
        /// </summary>
        [PreserveSig]
        int GetCurrentViewMode(out uint pViewMode);
        /// <summary>
        /// Takes the same FVM values that GetCurrentViewMode returns.
        /// </summary>
        [PreserveSig]
        int SetCurrentViewMode(uint ViewMode);
        /// <summary>
        /// Returns the view's folder as the interface named by riid, for example IShellFolder.
        /// </summary>
        [PreserveSig]
        int GetFolder(ref Guid riid, [MarshalAs(UnmanagedType.IUnknown)] out object ppv);
        /// <summary>
        /// The pidl is relative to the view's folder; the caller owns it and frees it.
        /// </summary>
        [PreserveSig]
        int Item(int iItemIndex, out IntPtr ppidl);
        /// <summary>
        /// uFlags are SVGIO bits, so the same call counts either all items or only selected ones.
        /// </summary>
        [PreserveSig]
        int ItemCount(uint uFlags, out int pcItems);
        /// <summary>
        /// Returns a collection of items picked by SVGIO flags, as the riid interface, for example
        /// IShellItemArray.
        /// </summary>
        [PreserveSig]
        int Items(uint uFlags, ref Guid riid, [MarshalAs(UnmanagedType.IUnknown)] out object ppv);
        /// <summary>
        /// piItem receives the index of the item with the selection mark.
        /// </summary>
        [PreserveSig]
        int GetSelectionMarkedItem(out int piItem);
        /// <summary>
        /// piItem receives the index of the focused item, for use with Item or SelectItem.
        /// </summary>
        [PreserveSig]
        int GetFocusedItem(out int piItem);
        /// <summary>
        /// ppt receives the position of the item in view coordinates.
        /// </summary>
        [PreserveSig]
        int GetItemPosition(IntPtr pidl, out Point ppt);
        /// <summary>
        /// ppt is in and out and receives the spacing between items.
        /// </summary>
        [PreserveSig]
        int GetSpacing(ref Point ppt);
        /// <summary>
        /// Spacing used when the view lays out items itself.
        /// </summary>
        [PreserveSig]
        int GetDefaultSpacing(out Point ppt);
        /// <summary>
        /// Returns S_OK when auto-arrange is on and S_FALSE when it is off, so the success code
        /// itself is the answer.
        /// </summary>
        [PreserveSig]
        int GetAutoArrange();
        /// <summary>
        /// Index-based version of IShellView.SelectItem; the index is the one used by Item and
        /// ItemCount.
        /// </summary>
        [PreserveSig]
        int SelectItem(int iItem, SVSI dwFlags);
        /// <summary>
        /// apidl and apt point to cidl pidls and cidl points; apt may be zero.
        /// </summary>
        [PreserveSig]
        int SelectAndPositionItems(uint cidl, IntPtr apidl, IntPtr apt, SVSI dwFlags);
    }

    /// <summary>
    /// The fourteen IFolderView slots come first, so SetGroupBy is slot 17.
    /// </summary>
    [ComImport, Guid("1AF3A467-214F-4298-908E-06B03E0B39F9"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IFolderView2
    {
        // IFolderView
        [PreserveSig]
        int GetCurrentViewMode(out uint pViewMode);
        /// <summary>
        /// Takes the FVM values that GetCurrentViewMode returns.
        /// </summary>
        [PreserveSig]
        int SetCurrentViewMode(uint ViewMode);
        /// <summary>
        /// Returns the folder as the riid interface.
        /// </summary>
        [PreserveSig]
        int GetFolder(ref Guid riid, [MarshalAs(UnmanagedType.IUnknown)] out object ppv);
        /// <summary>
        /// Caller frees the returned relative pidl.
        /// </summary>
        [PreserveSig]
        int Item(int iItemIndex, out IntPtr ppidl);
        /// <summary>
        /// SVGIO flags decide whether all or only selected items are counted.
        /// </summary>
        [PreserveSig]
        int ItemCount(uint uFlags, out int pcItems);
        /// <summary>
        /// Returns items picked by SVGIO flags as the riid interface.
        /// </summary>
        [PreserveSig]
        int Items(uint uFlags, ref Guid riid, [MarshalAs(UnmanagedType.IUnknown)] out object ppv);
        /// <summary>
        /// Index of the item with the selection mark.
        /// </summary>
        [PreserveSig]
        int GetSelectionMarkedItem(out int piItem);
        /// <summary>
        /// Index of the focused item.
        /// </summary>
        [PreserveSig]
        int GetFocusedItem(out int piItem);
        /// <summary>
        /// Position of the item in view coordinates.
        /// </summary>
        [PreserveSig]
        int GetItemPosition(IntPtr pidl, out Point ppt);
        /// <summary>
        /// ppt is in and out.
        /// </summary>
        [PreserveSig]
        int GetSpacing(ref Point ppt);
        /// <summary>
        /// Spacing used when the view arranges itself.
        /// </summary>
        [PreserveSig]
        int GetDefaultSpacing(out Point ppt);
        /// <summary>
        /// Answer is in the success code: S_OK on, S_FALSE off.
        /// </summary>
        [PreserveSig]
        int GetAutoArrange();
        /// <summary>
        /// Uses the same index as Item and GetItem.
        /// </summary>
        [PreserveSig]
        int SelectItem(int iItem, SVSI dwFlags);
        /// <summary>
        /// apidl and apt are native arrays of cidl entries.
        /// </summary>
        [PreserveSig]
        int SelectAndPositionItems(uint cidl, IntPtr apidl, IntPtr apt, SVSI dwFlags);
        // IFolderView2
        [PreserveSig]
        int SetGroupBy(ref SHCOLUMNID key, bool fAscending);
        /// <summary>
        /// pkey receives the grouping property; pfAscending receives its direction.
        /// </summary>
        [PreserveSig]
        int GetGroupBy(out SHCOLUMNID pkey, out bool pfAscending);
        /// <summary>
        /// propvar points to a native PROPVARIANT.
        /// </summary>
        [PreserveSig]
        int SetViewProperty(IntPtr pidl, ref SHCOLUMNID propkey, IntPtr propvar);
        /// <summary>
        /// ppropvar points to a PROPVARIANT buffer that the view fills.
        /// </summary>
        [PreserveSig]
        int GetViewProperty(IntPtr pidl, ref SHCOLUMNID propkey, IntPtr ppropvar);
        /// <summary>
        /// pszPropList is a property list string such as "prop:System.Size;System.DateModified".
        /// </summary>
        [PreserveSig]
        int SetTileViewProperties(IntPtr pidl, [MarshalAs(UnmanagedType.LPWStr)] string pszPropList);
        /// <summary>
        /// Same list format as SetTileViewProperties, for extended tiles.
        /// </summary>
        [PreserveSig]
        int SetExtendedTileViewProperties(IntPtr pidl, [MarshalAs(UnmanagedType.LPWStr)] string pszPropList);
        /// <summary>
        /// iType selects which view text to set, such as the text shown when the view is empty.
        /// </summary>
        [PreserveSig]
        int SetText(int iType, [MarshalAs(UnmanagedType.LPWStr)] string pwszText);
        /// <summary>
        /// Only the bits set in dwMask are changed to their values in dwFlags.
        /// </summary>
        [PreserveSig]
        int SetCurrentFolderFlags(uint dwMask, uint dwFlags);
        /// <summary>
        /// Receives the FWF bits now in effect.
        /// </summary>
        [PreserveSig]
        int GetCurrentFolderFlags(out uint pdwFlags);
        /// <summary>
        /// Call before GetSortColumns to size its array.
        /// </summary>
        [PreserveSig]
        int GetSortColumnCount(out int pcColumns);
        /// <summary>
        /// cColumns must equal the array length.
        /// </summary>
        [PreserveSig]
        int SetSortColumns([MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] NativeSortColumn[] rgSortColumns, int cColumns);
        /// <summary>
        /// Pass an array allocated by the caller with cColumns entries, for example the count from
        /// GetSortColumnCount.
        /// </summary>
        [PreserveSig]
        int GetSortColumns([Out, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] NativeSortColumn[] rgSortColumns, int cColumns);
        /// <summary>
        /// iItem is a view index; the result is cast to the riid interface, such as IShellItem.
        /// </summary>
        [PreserveSig]
        int GetItem(int iItem, ref Guid riid, [MarshalAs(UnmanagedType.IUnknown)] out object ppv);
        /// <summary>
        /// Starting from iStart, searches forward, or backward when fPrevious is true.
        /// </summary>
        [PreserveSig]
        int GetVisibleItem(int iStart, bool fPrevious, out int piItem);
        /// <summary>
        /// Pass -1 as iStart to get the first selected item, then the last found index to get the
        /// next; the search ends with a failure code.
        /// </summary>
        [PreserveSig]
        int GetSelectedItem(int iStart, out int piItem);
        /// <summary>
        /// With fNoneImpliesFolder true, an empty selection returns the folder itself rather than
        /// failing.
        /// </summary>
        [PreserveSig]
        int GetSelection(bool fNoneImpliesFolder, out IShellItemArray ppsia);
        /// <summary>
        /// Receives the SVSI state bits of one item.
        /// </summary>
        [PreserveSig]
        int GetSelectionState(IntPtr pidl, out uint pdwFlags);
        /// <summary>
        /// The verb is marshaled as an ANSI string, unlike the other strings here, for example
        /// "open".
        /// </summary>
        [PreserveSig]
        int InvokeVerbOnSelection([MarshalAs(UnmanagedType.LPStr)] string pszVerb);
        /// <summary>
        /// uViewMode is an FVM value; iImageSize is the icon size in pixels.
        /// </summary>
        [PreserveSig]
        int SetViewModeAndIconSize(int uViewMode, int iImageSize);
        /// <summary>
        /// Returns the current FVM mode and icon size.
        /// </summary>
        [PreserveSig]
        int GetViewModeAndIconSize(out int puViewMode, out int piImageSize);
        /// <summary>
        /// cVisibleRows limits how many rows each group shows before the rest is hidden.
        /// </summary>
        [PreserveSig]
        int SetGroupSubsetCount(uint cVisibleRows);
        /// <summary>
        /// Counterpart of SetGroupSubsetCount.
        /// </summary>
        [PreserveSig]
        int GetGroupSubsetCount(out uint pcVisibleRows);
        /// <summary>
        /// Pass false before a batch of changes and true afterwards, so the view redraws once.
        /// </summary>
        [PreserveSig]
        int SetRedraw(bool fRedrawOn);
        /// <summary>
        /// S_OK means the current drag is a move within this folder.
        /// </summary>
        [PreserveSig]
        int IsMoveInSameFolder();
        /// <summary>
        /// Starts in-place rename of the focused item.
        /// </summary>
        [PreserveSig]
        int DoRename();
    }

    /// <summary>
    /// Hosts a full explorer view in a caller's window. Initialize must come first and Destroy
    /// last, before the object is released.
    /// </summary>
    [ComImport, Guid("DFD3B6B5-C10C-4BE9-85F6-A66969F402F6"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IExplorerBrowser
    {
        /// <summary>
        /// prc is the area in hwndParent's client coordinates.
        /// </summary>
        [PreserveSig]
        int Initialize(IntPtr hwndParent, ref RECT prc, ref FolderSettings pfs);
        /// <summary>
        /// Frees the browser window; unadvise any sinks before this.
        /// </summary>
        [PreserveSig]
        int Destroy();
        /// <summary>
        /// phdwp may point to a zero handle to move the window at once, or to a DeferWindowPos
        /// handle to batch the move.
        /// </summary>
        [PreserveSig]
        int SetRect(ref IntPtr phdwp, RECT rcBrowser);
        /// <summary>
        /// Names the property bag that stores view state for this host.
        /// </summary>
        [PreserveSig]
        int SetPropertyBag([MarshalAs(UnmanagedType.LPWStr)] string pszPropertyBag);
        /// <summary>
        /// Text shown when the view has no items.
        /// </summary>
        [PreserveSig]
        int SetEmptyText([MarshalAs(UnmanagedType.LPWStr)] string pszEmptyText);
        /// <summary>
        /// Sets the view mode and folder flags of views created later.
        /// </summary>
        [PreserveSig]
        int SetFolderSettings(ref FolderSettings pfs);
        /// <summary>
        /// psbe is an event sink object; keep the cookie to pass to Unadvise.
        /// </summary>
        [PreserveSig]
        int Advise([MarshalAs(UnmanagedType.IUnknown)] object psbe, out uint pdwCookie);
        /// <summary>
        /// dwCookie must be the value returned by Advise.
        /// </summary>
        [PreserveSig]
        int Unadvise(uint dwCookie);
        /// <summary>
        /// EBO flags such as navigate once or show frames.
        /// </summary>
        [PreserveSig]
        int SetOptions(ExplorerBrowserOptions dwFlag);
        /// <summary>
        /// Counterpart of SetOptions.
        /// </summary>
        [PreserveSig]
        int GetOptions(out ExplorerBrowserOptions pdwFlag);
        /// <summary>
        /// uFlags are SBSP bits as in IShellBrowser.BrowseObject.
        /// </summary>
        [PreserveSig]
        int BrowseToIDList(IntPtr pidl, uint uFlags);
        /// <summary>
        /// Navigates to the folder of a shell item instead of a pidl.
        /// </summary>
        [PreserveSig]
        int BrowseToObject(IShellItemNative punk, uint uFlags);
        /// <summary>
        /// Fills the view with the items of an object, such as an IShellItemArray.
        /// </summary>
        [PreserveSig]
        int FillFromObject([MarshalAs(UnmanagedType.IUnknown)] object punk, int dwFlags);
        /// <summary>
        /// Removes all items from the view.
        /// </summary>
        [PreserveSig]
        int RemoveAll();
        /// <summary>
        /// riid usually asks for IShellView or IFolderView2.
        /// </summary>
        [PreserveSig]
        int GetCurrentView(ref Guid riid, [MarshalAs(UnmanagedType.IUnknown)] out object ppv);
    }

    /// <summary>
    /// Preview handler of a file. SetWindow must come before DoPreview, and Unload ends the
    /// preview.
    /// </summary>
    [ComImport, Guid("8895B1C6-B41F-4C1C-A562-0D564250836F"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPreviewHandler
    {
        /// <summary>
        /// These methods return void without PreserveSig, so the runtime throws a COMException when
        /// the handler returns a failing HRESULT.
        /// </summary>
        void SetWindow(IntPtr hwnd, ref RECT rect);
        /// <summary>
        /// Call after the host window is resized so the preview follows.
        /// </summary>
        void SetRect(ref RECT rect);
        /// <summary>
        /// Draws the preview in the window set by SetWindow.
        /// </summary>
        void DoPreview();
        /// <summary>
        /// Releases the loaded item; the handler can then be loaded again or released.
        /// </summary>
        void Unload();
        /// <summary>
        /// Moves keyboard focus into the preview.
        /// </summary>
        void SetFocus();
        /// <summary>
        /// Throws on failure like the other void methods here.
        /// </summary>
        void QueryFocus(out IntPtr phwnd);
        /// <summary>
        /// Keeps PreserveSig because S_FALSE, meaning not handled, is a success the caller must
        /// see.
        /// </summary>
        [PreserveSig]
        int TranslateAccelerator(IntPtr pmsg);
    }

    /// <summary>IDropTargetHelper of the shell's drag image helper object.</summary>
    [ComImport, Guid("4657278B-411B-11D2-839A-00C04FD918D0"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IDragDropHelper
    {
        /// <summary>
        /// Point by ref is passed as a pointer to a native POINT, whose two ints match
        /// System.Drawing.Point. The WinForms DragDropEffects values match the native drop effect
        /// values.
        /// </summary>
        [PreserveSig]
        int DragEnter(IntPtr hwndTarget, IDataObject pDataObject, ref Point ppt, DragDropEffects dwEffect);
        /// <summary>
        /// Call when the drag leaves the window, so the helper hides the drag image.
        /// </summary>
        [PreserveSig]
        int DragLeave();
        /// <summary>
        /// Call on each drag-over with the current screen point.
        /// </summary>
        [PreserveSig]
        int DragOver(ref Point ppt, DragDropEffects dwEffect);
        /// <summary>
        /// Call at drop time so the helper removes the image.
        /// </summary>
        [PreserveSig]
        int Drop(IDataObject pDataObject, ref Point ppt, DragDropEffects dwEffect);
        /// <summary>
        /// fShow false hides the image, for example while the window repaints.
        /// </summary>
        [PreserveSig]
        int Show(bool fShow);
    }

    /// <summary>
    /// Drag-source side of the drag image helper. SetFlags is called before the Initialize methods,
    /// since its flags are used when the image is set up.
    /// </summary>
    [ComImport, Guid("83E07D0D-0C5F-4163-BF1A-60B274051E40"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IDragSourceHelper2
    {
        // IDragSourceHelper
        [PreserveSig]
        int InitializeFromBitmap(IntPtr pshdi, IDataObject pDataObject);
        /// <summary>
        /// Builds the drag image from the window at the given point.
        /// </summary>
        [PreserveSig]
        int InitializeFromWindow(IntPtr hwnd, ref Point ppt, IDataObject pDataObject);
        // IDragSourceHelper2
        [PreserveSig]
        int SetFlags(int dwFlags);
    }

    [ComImport, Guid("00021500-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IQueryInfo
    {
        /// <summary>
        /// ppwszTip should go in as null; on return the marshaler copies the tip and frees its
        /// native memory.
        /// </summary>
        [PreserveSig]
        int GetInfoTip(QITIPF dwFlags, [MarshalAs(UnmanagedType.LPWStr)] ref string ppwszTip);
        /// <summary>
        /// Receives QIF flags.
        /// </summary>
        [PreserveSig]
        int GetInfoFlags(out uint pdwFlags);
    }

    /// <summary>
    /// Icon overlay source of a folder.
    /// </summary>
    [ComImport, Guid("7D688A70-C613-11D0-999B-00C04FD655E1"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IShellIconOverlay
    {
        /// <summary>
        /// pIndex is in and out; the result is the overlay index of the item.
        /// </summary>
        [PreserveSig]
        int GetOverlayIndex(IntPtr pidl, ref int pIndex);
        /// <summary>
        /// Returns an index into the system image list.
        /// </summary>
        [PreserveSig]
        int GetOverlayIconIndex(IntPtr pidl, ref int pIconIndex);
    }

    /// <summary>
    /// Column manager of a view, reached from the view object.
    /// </summary>
    [ComImport, Guid("D8EC27BB-3F3B-4042-B10A-4ACFD924D453"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IColumnManager
    {
        /// <summary>
        /// pcmci must have its size and mask set for the fields to change.
        /// </summary>
        [PreserveSig]
        int SetColumnInfo(ref SHCOLUMNID propkey, ref CM_COLUMNINFO pcmci);
        /// <summary>
        /// Same structure rules as SetColumnInfo; the mask says which fields to read.
        /// </summary>
        [PreserveSig]
        int GetColumnInfo(ref SHCOLUMNID propkey, ref CM_COLUMNINFO pcmci);
        /// <summary>
        /// Call first to size the rgkeyOrder array for GetColumns.
        /// </summary>
        [PreserveSig]
        int GetColumnCount(CM_ENUM_FLAGS dwFlags, out uint puCount);
        /// <summary>
        /// rgkeyOrder must hold at least cColumns keys, for example 4 when GetColumnCount gave 4.
        /// </summary>
        [PreserveSig]
        int GetColumns(CM_ENUM_FLAGS dwFlags, [Out, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 2)] SHCOLUMNID[] rgkeyOrder, uint cColumns);
        /// <summary>
        /// cVisible is the array length and all the listed keys become visible in that order.
        /// </summary>
        [PreserveSig]
        int SetColumns([In, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] SHCOLUMNID[] rgkeyOrder, uint cVisible);
    }

    /// <summary>
    /// Known folder manager. Raw IntPtr results are interface pointers or memory that the caller
    /// releases or frees.
    /// </summary>
    [ComImport, Guid("8BE2D872-86AA-4D47-B776-32CCA40C7018"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IKnownFolderManager
    {
        /// <summary>
        /// Maps a CSIDL number to a known folder id.
        /// </summary>
        [PreserveSig]
        int FolderIdFromCsidl(int nCsidl, out Guid pfid);
        /// <summary>
        /// Fails for known folders that have no CSIDL.
        /// </summary>
        [PreserveSig]
        int FolderIdToCsidl(ref Guid rfid, out int pnCsidl);
        /// <summary>
        /// ppKFId is a CoTaskMem array of pCount Guids that the caller frees.
        /// </summary>
        [PreserveSig]
        int GetFolderIds(out IntPtr ppKFId, ref uint pCount);
        /// <summary>
        /// Returns a raw IKnownFolder pointer; release it after use.
        /// </summary>
        [PreserveSig]
        int GetFolder(ref Guid rfid, out IntPtr ppkf);
        /// <summary>
        /// Looks up by canonical name rather than by id.
        /// </summary>
        [PreserveSig]
        int GetFolderByName([MarshalAs(UnmanagedType.LPWStr)] string pszCanonicalName, out IntPtr ppkf);
        /// <summary>
        /// pKFD points to a native folder definition.
        /// </summary>
        [PreserveSig]
        int RegisterFolder(ref Guid rfid, IntPtr pKFD);
        /// <summary>
        /// Removes a definition made by RegisterFolder.
        /// </summary>
        [PreserveSig]
        int UnregisterFolder(ref Guid rfid);
        /// <summary>
        /// mode selects exact or nearest-parent matching of the path.
        /// </summary>
        [PreserveSig]
        int FindFolderFromPath([MarshalAs(UnmanagedType.LPWStr)] string pszPath, int mode, out IntPtr ppkf);
        /// <summary>
        /// Finds the known folder for an ID list.
        /// </summary>
        [PreserveSig]
        int FindFolderFromIDList(IntPtr pidl, out IntPtr ppkf);
        /// <summary>
        /// ppszError receives an error text when the redirect fails; the marshaler frees its native
        /// memory.
        /// </summary>
        [PreserveSig]
        int Redirect(ref Guid rfid, IntPtr hwnd, uint flags, [MarshalAs(UnmanagedType.LPWStr)] string pszTargetPath,
            uint cFolders, IntPtr pExclusion, [MarshalAs(UnmanagedType.LPWStr)] out string ppszError);
    }

    /// <summary>
    /// Describes one property: key, names, type and display rules.
    /// </summary>
    [ComImport, Guid("6F79D558-3E96-4549-A1D1-7D75D2288814"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPropertyDescription
    {
        /// <summary>
        /// Gives the key used by the other property methods.
        /// </summary>
        [PreserveSig]
        int GetPropertyKey(out SHCOLUMNID pkey);
        /// <summary>
        /// The marshaler copies and frees every out string of this interface.
        /// </summary>
        [PreserveSig]
        int GetCanonicalName([MarshalAs(UnmanagedType.LPWStr)] out string ppszName);
        /// <summary>
        /// pvartype receives a VARTYPE value.
        /// </summary>
        [PreserveSig]
        int GetPropertyType(out ushort pvartype);
        /// <summary>
        /// Localized name for column headers.
        /// </summary>
        [PreserveSig]
        int GetDisplayName([MarshalAs(UnmanagedType.LPWStr)] out string ppszName);
        /// <summary>
        /// Invitation text shown for editing an empty value.
        /// </summary>
        [PreserveSig]
        int GetEditInvitation([MarshalAs(UnmanagedType.LPWStr)] out string ppszInvite);
        /// <summary>
        /// Only the flags in mask are returned.
        /// </summary>
        [PreserveSig]
        int GetTypeFlags(uint mask, out uint ppdtFlags);
        /// <summary>
        /// Receives PDVF flags for views.
        /// </summary>
        [PreserveSig]
        int GetViewFlags(out uint ppdvFlags);
        /// <summary>
        /// Width in characters, not pixels.
        /// </summary>
        [PreserveSig]
        int GetDefaultColumnWidth(out uint pcxChars);
        /// <summary>
        /// Receives how the value is shown, such as string, number or date.
        /// </summary>
        [PreserveSig]
        int GetDisplayType(out int pdisplaytype);
        /// <summary>
        /// Same SHCOLSTATE flags as GetDefaultColumnState.
        /// </summary>
        [PreserveSig]
        int GetColumnState(out SHCOLSTATE pcsFlags);
        /// <summary>
        /// Receives how values are grouped.
        /// </summary>
        [PreserveSig]
        int GetGroupingRange(out int pgr);
        /// <summary>
        /// Receives how two values are compared for relative text.
        /// </summary>
        [PreserveSig]
        int GetRelativeDescriptionType(out int prdt);
        /// <summary>
        /// propvar1 and propvar2 point to native PROPVARIANTs.
        /// </summary>
        [PreserveSig]
        int GetRelativeDescription(IntPtr propvar1, IntPtr propvar2, [MarshalAs(UnmanagedType.LPWStr)] out string ppszDesc1,
            [MarshalAs(UnmanagedType.LPWStr)] out string ppszDesc2);
        /// <summary>
        /// Receives the sort description type.
        /// </summary>
        [PreserveSig]
        int GetSortDescription(out int psd);
        /// <summary>
        /// Label for the ascending or descending direction.
        /// </summary>
        [PreserveSig]
        int GetSortDescriptionLabel(bool fDescending, [MarshalAs(UnmanagedType.LPWStr)] out string ppszDescription);
        /// <summary>
        /// Receives how values are aggregated over many items.
        /// </summary>
        [PreserveSig]
        int GetAggregationType(out int paggtype);
        /// <summary>
        /// Receives the condition type and default operator for searches.
        /// </summary>
        [PreserveSig]
        int GetConditionType(out int pcontype, out int popDefault);
        /// <summary>
        /// Returns a raw interface pointer that the caller releases.
        /// </summary>
        [PreserveSig]
        int GetEnumTypeList(ref Guid riid, out IntPtr ppv);
        /// <summary>
        /// Changes the PROPVARIANT at ppropvar in place.
        /// </summary>
        [PreserveSig]
        int CoerceToCanonicalValue(IntPtr ppropvar);
        /// <summary>
        /// The object is marshaled as a VARIANT. PropertyDescriptionFormatOptions choose the
        /// format.
        /// </summary>
        [PreserveSig]
        int FormatForDisplay([In] ref object propvar, PropertyDescriptionFormatOptions pdfFlags, [MarshalAs(UnmanagedType.LPWStr)] out string ppszDisplay);
        /// <summary>
        /// S_OK means the value is already canonical.
        /// </summary>
        [PreserveSig]
        int IsValueCanonical(IntPtr propvar);
    }

    internal static partial class FileDialogNative
    {
        /// <summary>The FileOpenDialog coclass; created with new and used through IShellFileDialog.</summary>
        [ComImport, Guid("DC1C5A9C-E88A-4DDE-A5A1-60F82A20AEF7"), ClassInterface(ClassInterfaceType.None)]
        internal class VistaFolderDialog
        {
        }
    }
}

namespace RenneBex.Com
{
    /// <summary>The OLE IServiceProvider interface.</summary>
    [ComImport, Guid("6D5140C1-7436-11CE-8034-00AA006009FA"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IServiceProvider
    {
        /// <summary>
        /// Finds a service through a site chain. ppvObject is a raw pointer with one reference
        /// owned by the caller.
        /// </summary>
        [PreserveSig]
        int QueryService(ref Guid guidService, ref Guid riid, out IntPtr ppvObject);
    }

    /// <summary>The OLE IDropSource interface.</summary>
    [ComImport, Guid("00000121-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface DropSource
    {
        /// <summary>
        /// Return S_OK to go on dragging, DRAGDROP_S_DROP to drop or DRAGDROP_S_CANCEL to stop.
        /// grfKeyState holds MK_ key and button bits.
        /// </summary>
        [PreserveSig]
        int QueryContinueDrag(bool fEscapePressed, int grfKeyState);
        /// <summary>
        /// Returning DRAGDROP_S_USEDEFAULTCURSORS lets OLE pick the cursor for dwEffect.
        /// </summary>
        [PreserveSig]
        int GiveFeedback(int dwEffect);
    }
}

namespace RenneBex.Com.Search
{
    /// <summary>
    /// Ordered set of shell items, such as a selection or a search scope.
    /// </summary>
    [ComImport, Guid("B63EA76D-1F85-456F-A19C-48159EFA858B"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IShellItemArray
    {
        /// <summary>
        /// Returns a raw handler pointer the caller releases.
        /// </summary>
        [PreserveSig]
        int BindToHandler(IntPtr pbc, ref Guid bhid, ref Guid riid, out IntPtr ppvOut);
        /// <summary>
        /// Returns a raw property store pointer.
        /// </summary>
        [PreserveSig]
        int GetPropertyStore(int flags, ref Guid riid, out IntPtr ppv);
        /// <summary>
        /// keyType names a property whose value is a property list.
        /// </summary>
        [PreserveSig]
        int GetPropertyDescriptionList(ref SHCOLUMNID keyType, ref Guid riid, out IntPtr ppv);
        /// <summary>
        /// AttribFlags says how to combine the items' bits, for example AND so a bit stays only if
        /// every item has it.
        /// </summary>
        [PreserveSig]
        int GetAttributes(int AttribFlags, SFGAOF sfgaoMask, out SFGAOF psfgaoAttribs);
        /// <summary>
        /// Call before GetItemAt; valid indexes run from 0 to count-1.
        /// </summary>
        [PreserveSig]
        int GetCount(out uint pdwNumItems);
        /// <summary>
        /// An index at or past the count fails.
        /// </summary>
        [PreserveSig]
        int GetItemAt(uint dwIndex, out IShellItemNative ppsi);
        /// <summary>
        /// Returns a raw IEnumShellItems pointer.
        /// </summary>
        [PreserveSig]
        int EnumItems(out IntPtr ppenumShellItems);
    }

    /// <summary>
    /// Builds a search folder. Set scope, condition and view settings first, then call GetShellItem
    /// or GetIDList, which use the settings made so far.
    /// </summary>
    [ComImport, Guid("A0FFBC28-5482-4366-BE27-3E81E78E06C2"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ISearchFolderItemFactory
    {
        /// <summary>
        /// Name of the search folder.
        /// </summary>
        [PreserveSig]
        int SetDisplayName([MarshalAs(UnmanagedType.LPWStr)] string pszDisplayName);
        /// <summary>
        /// The folder type id is passed by value, not by pointer.
        /// </summary>
        [PreserveSig]
        int SetFolderTypeID(Guid ftid);
        /// <summary>
        /// Logical view mode used by the folder.
        /// </summary>
        [PreserveSig]
        int SetFolderLogicalViewMode(int flvm);
        /// <summary>
        /// Icon size in pixels.
        /// </summary>
        [PreserveSig]
        int SetIconSize(int iIconSize);
        /// <summary>
        /// cVisibleColumns must equal rgKey.Length.
        /// </summary>
        [PreserveSig]
        int SetVisibleColumns(uint cVisibleColumns, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] SHCOLUMNID[] rgKey);
        /// <summary>
        /// cSortColumns must equal the array length.
        /// </summary>
        [PreserveSig]
        int SetSortColumns(uint cSortColumns, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] NativeSortColumn[] rgSortColumns);
        /// <summary>
        /// Property used to group the results.
        /// </summary>
        [PreserveSig]
        int SetGroupColumn(ref SHCOLUMNID keyGroup);
        /// <summary>
        /// cStackKeys must equal the array length.
        /// </summary>
        [PreserveSig]
        int SetStacks(uint cStackKeys, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] SHCOLUMNID[] rgStackKeys);
        /// <summary>
        /// Locations to search.
        /// </summary>
        [PreserveSig]
        int SetScope(IShellItemArray psiaScope);
        /// <summary>
        /// Condition from IQuerySolution.GetQuery, for example.
        /// </summary>
        [PreserveSig]
        int SetCondition(ICondition pCondition);
        /// <summary>
        /// Returns a raw pointer to the riid interface of the search folder.
        /// </summary>
        [PreserveSig]
        int GetShellItem(ref Guid riid, out IntPtr ppv);
        /// <summary>
        /// Caller owns and frees the returned pidl.
        /// </summary>
        [PreserveSig]
        int GetIDList(out IntPtr ppidl);
    }

    /// <summary>
    /// Factory of query parsers. CreateLoadedParser comes first, then InitializeOptions on that
    /// parser.
    /// </summary>
    [ComImport, Guid("A879E3C4-AF77-44FB-8F37-EBD1487CF920"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IQueryParserManager
    {
        /// <summary>
        /// pszCatalog names the index catalog; langidForKeywords picks the language of keywords.
        /// </summary>
        [PreserveSig]
        int CreateLoadedParser([MarshalAs(UnmanagedType.LPWStr)] string pszCatalog, ushort langidForKeywords, ref Guid riid, out IQueryParser ppQueryParser);
        /// <summary>
        /// Sets natural query syntax and auto wildcard on the parser.
        /// </summary>
        [PreserveSig]
        int InitializeOptions(bool fUnderstandNQS, bool fAutoWildCard, IQueryParser pQueryParser);
        /// <summary>
        /// pOptionValue points to a native PROPVARIANT.
        /// </summary>
        [PreserveSig]
        int SetOption(int option, IntPtr pOptionValue);
    }

    /// <summary>
    /// Turns query text into a solution whose condition feeds a search.
    /// </summary>
    [ComImport, Guid("2EBDEE67-3505-43F8-9946-EA44ABC8E5B0"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IQueryParser
    {
        /// <summary>
        /// pCustomProperties may be null. The solution holds the condition and any parse errors.
        /// </summary>
        [PreserveSig]
        int Parse([MarshalAs(UnmanagedType.LPWStr)] string pszInputString, [MarshalAs(UnmanagedType.IUnknown)] object pCustomProperties, out IQuerySolution ppSolution);
        /// <summary>
        /// pOptionValue points to a native PROPVARIANT.
        /// </summary>
        [PreserveSig]
        int SetOption(int option, IntPtr pOptionValue);
        /// <summary>
        /// Fills the PROPVARIANT at pOptionValue.
        /// </summary>
        [PreserveSig]
        int GetOption(int option, IntPtr pOptionValue);
        /// <summary>
        /// Sets one keyed entry of a multi-valued option.
        /// </summary>
        [PreserveSig]
        int SetMultiOption(int option, [MarshalAs(UnmanagedType.LPWStr)] string pszOptionKey, IntPtr pOptionValue);
        /// <summary>
        /// Returns a raw schema provider pointer.
        /// </summary>
        [PreserveSig]
        int GetSchemaProvider(out IntPtr ppSchemaProvider);
        /// <summary>
        /// Turns a condition back into query text.
        /// </summary>
        [PreserveSig]
        int RestateToString(ICondition pCondition, bool fUseEnglish, [MarshalAs(UnmanagedType.LPWStr)] out string ppszQueryString);
        /// <summary>
        /// Parses the input as a value of one property.
        /// </summary>
        [PreserveSig]
        int ParsePropertyValue([MarshalAs(UnmanagedType.LPWStr)] string pszPropertyName, [MarshalAs(UnmanagedType.LPWStr)] string pszInputString,
            out IQuerySolution ppSolution);
        /// <summary>
        /// Gives the property name and value text of a condition.
        /// </summary>
        [PreserveSig]
        int RestatePropertyValueToString(ICondition pCondition, bool fUseEnglish, [MarshalAs(UnmanagedType.LPWStr)] out string ppszPropertyName,
            [MarshalAs(UnmanagedType.LPWStr)] out string ppszQueryString);
    }

    /// <summary>
    /// The four IConditionFactory slots come first, so GetQuery is slot 7.
    /// </summary>
    [ComImport, Guid("D6EBC66B-8921-4193-AFDD-A1789FB7FF57"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IQuerySolution
    {
        // IConditionFactory
        [PreserveSig]
        int MakeNot(ICondition pcSub, bool fSimplify, out ICondition ppcResult);
        /// <summary>
        /// peuSubs is an enumerator of sub-conditions; ct picks AND or OR.
        /// </summary>
        [PreserveSig]
        int MakeAndOr(int ct, [MarshalAs(UnmanagedType.IUnknown)] object peuSubs, bool fSimplify, out ICondition ppcResult);
        /// <summary>
        /// ppropvar and the term pointers are native and may be zero.
        /// </summary>
        [PreserveSig]
        int MakeLeaf([MarshalAs(UnmanagedType.LPWStr)] string pszPropertyName, int cop, [MarshalAs(UnmanagedType.LPWStr)] string pszValueType,
            IntPtr ppropvar, IntPtr pPropertyNameTerm, IntPtr pOperationTerm, IntPtr pValueTerm, bool fExpand, out ICondition ppcResult);
        /// <summary>
        /// Turns relative terms such as today into fixed values, measured from pstReferenceTime.
        /// </summary>
        [PreserveSig]
        int Resolve(ICondition pc, int sqro, ref SYSTEMTIME pstReferenceTime, out ICondition ppcResolved);
        // IQuerySolution
        [PreserveSig]
        int GetQuery(out ICondition ppQueryNode, out IEntity ppMainType);
        /// <summary>
        /// Returns a raw pointer to the parse error collection.
        /// </summary>
        [PreserveSig]
        int GetErrors(ref Guid riid, out IntPtr ppParseErrors);
        /// <summary>
        /// Returns the input text, tokens, locale and word breaker used by the parse.
        /// </summary>
        [PreserveSig]
        int GetLexicalData([MarshalAs(UnmanagedType.LPWStr)] out string ppszInputString, out IntPtr ppTokens, out uint plcid, out IntPtr ppWordBreaker);
    }

    /// <summary>
    /// Query condition node. The IPersist and IPersistStream slots come first, so GetConditionType
    /// is slot 8.
    /// </summary>
    [ComImport, Guid("0FC988D4-C935-4B97-A973-46282EA175C8"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ICondition
    {
        // IPersist
        [PreserveSig]
        int GetClassID(out Guid pClassID);
        // IPersistStream
        [PreserveSig]
        int IsDirty();
        /// <summary>
        /// Reads a condition saved by Save.
        /// </summary>
        [PreserveSig]
        int Load(IStream pStm);
        /// <summary>
        /// fClearDirty true resets the dirty state after the save.
        /// </summary>
        [PreserveSig]
        int Save(IStream pStm, bool fClearDirty);
        /// <summary>
        /// Upper bound of the bytes Save would write.
        /// </summary>
        [PreserveSig]
        int GetSizeMax(out ulong pcbSize);
        // ICondition
        [PreserveSig]
        int GetConditionType(out int pNodeType);
        /// <summary>
        /// Returns a raw pointer to the sub-condition collection.
        /// </summary>
        [PreserveSig]
        int GetSubConditions(ref Guid riid, out IntPtr ppv);
        /// <summary>
        /// ppropvar points to a PROPVARIANT buffer the caller provides; pcop receives the operator.
        /// </summary>
        [PreserveSig]
        int GetComparisonInfo([MarshalAs(UnmanagedType.LPWStr)] out string ppszPropertyName, out int pcop, IntPtr ppropvar);
        /// <summary>
        /// Name of the value type.
        /// </summary>
        [PreserveSig]
        int GetValueType([MarshalAs(UnmanagedType.LPWStr)] out string ppszValueTypeName);
        /// <summary>
        /// Normalization applied to the value.
        /// </summary>
        [PreserveSig]
        int GetValueNormalization([MarshalAs(UnmanagedType.LPWStr)] out string ppszNormalization);
        /// <summary>
        /// Each term comes back as a raw pointer.
        /// </summary>
        [PreserveSig]
        int GetInputTerms(out IntPtr ppPropertyTerm, out IntPtr ppOperationTerm, out IntPtr ppValueTerm);
        /// <summary>
        /// Deep copy of the condition.
        /// </summary>
        [PreserveSig]
        int Clone(out ICondition ppc);
    }

    /// <summary>
    /// Schema entity from a query solution.
    /// </summary>
    [ComImport, Guid("24264891-E80B-4FD3-B7CE-4FF2FAE8931F"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IEntity
    {
        /// <summary>
        /// Name of the entity.
        /// </summary>
        [PreserveSig]
        int Name([MarshalAs(UnmanagedType.LPWStr)] out string ppszName);
        /// <summary>
        /// Base entity, if any.
        /// </summary>
        [PreserveSig]
        int Base(out IEntity pBaseEntity);
        /// <summary>
        /// Returns a raw pointer to the relationships.
        /// </summary>
        [PreserveSig]
        int Relationships(ref Guid riid, out IntPtr pRelationships);
        /// <summary>
        /// Looks a relationship up by name.
        /// </summary>
        [PreserveSig]
        int GetRelationship([MarshalAs(UnmanagedType.LPWStr)] string pszRelationName, out IntPtr pRelationship);
        /// <summary>
        /// Returns a raw pointer to the metadata.
        /// </summary>
        [PreserveSig]
        int MetaData(ref Guid riid, out IntPtr pMetaData);
        /// <summary>
        /// Returns a raw pointer to the named entities.
        /// </summary>
        [PreserveSig]
        int NamedEntities(ref Guid riid, out IntPtr pNamedEntities);
        /// <summary>
        /// Looks a named entity up by value.
        /// </summary>
        [PreserveSig]
        int GetNamedEntity([MarshalAs(UnmanagedType.LPWStr)] string pszValue, out IntPtr ppNamedEntity);
        /// <summary>
        /// Default phrase text of the entity.
        /// </summary>
        [PreserveSig]
        int DefaultPhrase([MarshalAs(UnmanagedType.LPWStr)] out string ppszPhrase);
    }
}
