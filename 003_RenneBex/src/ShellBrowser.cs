using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing.Design;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices.ComTypes;
using System.Security.Principal;
using System.Threading;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using RenneBex.Com;
using RenneBex.IO;

namespace RenneBex
{
	/// <summary>
	/// This is the main ShellBrowser class that you can use to navigate through the shell
	/// and access all "shell objects"
	/// </summary>
	/// <seealso cref="ShellFolder"/>
	[DefaultEvent("ContextMenuItemSelected")]
	[ToolboxItem(true)]
	[Description("This class is used as a wrapper around the Win32 shell API.")]
	[ToolboxBitmap(typeof(ModuleRoot), "RenneBex.Resources.ShellBrowser.png")]
	public partial class ShellBrowser : ShellBrowserBase, IShellCommandInvokable
	{
		// members:
		private bool	m_ShowShellContextMenuOnTop;
		private bool	m_ReadOnly; // if true, some options on file system item operations are prohibited
		private static bool m_AyncOperations;
		/// <summary> Maximum number of detail columns that are queried.
		///
		/// Newer Shell versions (Vista and later) provide many more columns than
		/// the few columns of XP and below.
		/// </summary>
		public const int MAX_COLUMNS = 290;

		// this is hardcoded for XP and below and  every other shell version besides Vista or newer:
		internal const int	PARENTFOLDER_NUMBER_XP = 289;

		private const int NoOverlay = -1;
		private const int ShareOverlay = 0;
		private const int LinkOverlay = 1;
		#region static members
		private static ThumbnailUnavailableHandler
					m_ThumbnailUnavailable;
		private static int m_ThreadRefCount;
		private static object m_ThreadRefIUnknown;

		/// <summary>
		/// Enables asynchronous operations and, before Vista on .NET 4, registers
		/// a thread reference for the shell.
		/// </summary>
		static ShellBrowser() {
			// synchronous I/O: triggers bug net/120639 on 4.0: thread hangs until completed;
			// async I/O: partially fixes the problem
			m_AyncOperations = true;
			m_ThreadRefCount = 0;
			// The thread reference is registered only before Vista and only on runtime major
			// version 4. A failure in SHSetThreadRef throws from the type initializer.
			if(!ShellBrowserBase.IsVistaOrLater && Environment.Version.Major == 4) {
				if(m_ThreadRefIUnknown == null) {
					if(ShellApi.Succeeded(ShellApi.NativeMethods.SHCreateThreadRef(ref m_ThreadRefCount, out m_ThreadRefIUnknown))) {
						ExceptionHandler.HandleHResult(
							ShellApi.NativeMethods.SHSetThreadRef(m_ThreadRefIUnknown),
							ExceptionHandlingType.ThrowOnError);
					}
				}
			}
		}
		#endregion
		/// <summary>
		/// Creates a new ShellBrowser object and set's its initial directory to the given shell folder.
		/// </summary>
		/// <param name="p_ShellFolder">A ShellFolder to which the ShellBrowser should set's its inital directory.</param>
		public ShellBrowser(ShellFolder  p_ShellFolder) : base(p_ShellFolder) {
		}

		/// <summary>
		/// Creates a new ShellBrowser object and initializes it to the DesktopFolder.
		/// </summary>
		public ShellBrowser() {
		}

		/// <summary>
		/// Creates a new ShellBrowser object and set's it's initial directory to the given path.
		/// </summary>
		/// <param name="ObjectPath">A path to initialize the ShellBrowser with.</param>
		public ShellBrowser(string  ObjectPath) : this(){
			this.ObjectName = (string)ObjectPath;
		}

		/// <summary>
		/// Creates a new ShellBrowser object and set's it's initial directory to the given itemIdList.
		/// </summary>
		/// <param name="ActiveShellObject">An ItemIdList to initialize the ShellBrowser with.</param>
		public ShellBrowser(ItemIdList ActiveShellObject) {
			this.AbsoluteItemIdList = (ItemIdList)ActiveShellObject;
		}

		/// <summary>
		/// Creates a new shellbrowser object and initializes it to the same active item as the specified one.
		/// </summary>
		/// <param name="copyBrowser">The ShellBrowser to create a copy from</param>
		public ShellBrowser(ShellBrowser copyBrowser) :
			base((ShellBrowserBase)copyBrowser) {
			// A null source keeps the defaults of the base copy.
			if (copyBrowser == null) return;
			this.ReadOnly = (bool)copyBrowser.ReadOnly;
			this.ShowShellContextMenuOnTop = (bool)copyBrowser.ShowShellContextMenuOnTop;
		}

		/// <summary>
		/// Gets or sets a value indicating whether asynchrone operations on the filesystem
		/// are allowed.
		/// This flag solves bugs 52370 and 120639 on .NET Framework version 4.0 (in ShellBrowser only).
		/// </summary>
		public static bool AsyncOperations {
			get { return m_AyncOperations; }
			set { m_AyncOperations = value; }
		}

		/// <summary>
		/// Returns the method that currently handles the event when a thumbnail is not
		/// available.
		/// See SetThumbnailProvider.
		/// </summary>
		/// <returns></returns>
		internal static ThumbnailUnavailableHandler GetThumbnailUnavailableHandler() {
			return ShellBrowser.m_ThumbnailUnavailable;
		}

		/// <summary>
		/// Sets the method that handles the event when a thumbnail is not
		/// available.
		///
		/// Make sure that the image returned from this method (e), does not have
		/// more DPI than given in initial arguments (args).
		/// </summary>
		/// <param name="e"></param>
		internal static void SetThumbnailUnavailableHandler(ThumbnailUnavailableHandler e) {
			ShellBrowser.m_ThumbnailUnavailable = e;
		}
		#region overridden
		/// <summary>
		/// Gets the current version of the ShellbBrowser.
		/// </summary>
		[Category("ShellBrowser")]
		[Description("The current version of the ShellBrowser.")]
		[Browsable(true)]
		[EditorBrowsable(EditorBrowsableState.Always)]
		public string Version {
			get {
				return Assembly.GetExecutingAssembly().GetName().Version.ToString();
			}
		}
		#endregion overridden
		#region new properties
		/// <summary>
		/// Used to disable the "create new",  "cut", "paste", "paste shortcut", "copy", "delete" and "rename" menu items from the context menu.
		/// </summary>
		[DefaultValue(false)]
		[Description("If set to 'true', context menu operations that make changes to the file system will not be executed.")]
		[Category("ShellBrowser")]
		public bool ReadOnly {
			get { return m_ReadOnly; }
			set { m_ReadOnly = value; }
		}

		/// <summary>
		/// Returns the column that should be used as the 'default' sort column.
		/// This value may differ from Shell version to Shell version.
		///
		/// In Vista and 7, this is the basic name column.
		/// In XP and below, this is ObjectName.
		/// </summary>
		[Category("ShellBrowser")]
		public int DefaultSortColumn {
			// This is always 0, whatever the shell version.
			get { return 0;}
		}
		#endregion new properties

		/// <summary>
		/// Decides if the shell context menu is added above or below the supplied ContextMenuStrip.
		/// </summary>
		[DefaultValue(false)]
		[Category("ShellBrowser")]
		[Description("Decides if the shell context menu is added above or below the supplied ContextMenuStrip.")]
		public  bool   ShowShellContextMenuOnTop
		{
			get { return m_ShowShellContextMenuOnTop; }
			set { m_ShowShellContextMenuOnTop = value; }
		}

		internal static void ShowErrorMessage(string message, bool showErrorAlert, Exception ex)
		{
			if (!showErrorAlert)
			{
				return;
			}
			// The caption comes from the first open form, or is empty when no form is open.
			// Nothing is shown unless showErrorAlert is set.
			string caption = Application.OpenForms.Count > 0 ? Application.OpenForms[0].Text : string.Empty;
			if (ex == null)
			{
				MessageBox.Show(message, caption, MessageBoxButtons.OK, MessageBoxIcon.Hand);
			}
			else
			{
				MessageBox.Show(message + "\r\n" + ex.Message,
					caption, MessageBoxButtons.OK, MessageBoxIcon.Hand);
			}
		}

		public static bool IsAdmin() {
			WindowsPrincipal principal = new WindowsPrincipal(WindowsIdentity.GetCurrent());
			return principal.IsInRole(WindowsBuiltInRole.Administrator);
		}

		/// <summary>
		/// See https://msdn.microsoft.com/en-us/library/windows/desktop/bb773595%28v=vs.85%29.aspx .
		/// </summary>
		/// <param name="element"></param>
		/// <param name="pattern"></param>
		/// <returns></returns>
		public static bool MatchPattern(string element, string pattern) {
			// A null pattern throws, while a null element just returns false below.
			if (pattern == null) throw new ArgumentNullException("pattern");

			if(element == null) {
				return false;
			}

			// Mimic behavior of Directory.GetFiles(..., "*.") for ".foo" file
			if ("*.".Equals(pattern, StringComparison.Ordinal)) {
				// With the pattern "*.", a name that starts with a dot, such as ".foo", always
				// matches. Every other name is left to PathMatchSpec.
				if (element.IndexOf('.') == 0)
					return true;
				return ShellApi.NativeMethods.PathMatchSpec(element, pattern);
			}
			// Contract with BCL Directory.GetFileSystemEntries that "*.*" should
			// only match path with extension
			if (pattern.Contains("*.*"))
				return ShellApi.NativeMethods.PathMatchSpec(element,
					pattern.Replace("*.*", "*.?*"));
			return ShellApi.NativeMethods.PathMatchSpec(element, pattern);
		}

		/// <summary>
		/// Returns the default save path when saving in Vista based on the specified
		/// library. Returns null if not on Vista or the function fails.
		/// </summary>
		/// <param name="p_AbsoluteItemIdList"></param>
		/// <returns></returns>
		public static string GetDefaultSavePathFromLibrary(ItemIdList p_AbsoluteItemIdList) {
			return ShellApiHelpers.GetDefaultSavePathFromLibrary(p_AbsoluteItemIdList);
		}

		/// <summary>
		/// Resets the floating point status word. If a call to the win32 api
		/// turns bits on, this function may be necessary to prevent the application
		/// from throwing unexplainable exceptions.
		/// </summary>
		public static void ResetFPU() {
			ShellApi.FixFPU();
		}

		/// <summary>
		/// Returns a <see cref="bool"/> value that indicates whether
		/// usage of the <see cref="ShellBrowser"/> during design-time is denied.
		/// The check is made only once. If usage is denied, a dialog with more
		/// information on how to purchase a license is shown at that time.
		/// </summary>
		/// <param name="ifDenied">If false, no check is made and the result
		/// of a previous check is returned.</param>
		/// <returns>see description above.</returns>
		internal bool CheckDesignTimeUsage(bool ifDenied)
		{
		    // The result is held in static fields, so licensing is checked and the dialog shown at
		    // most once per process, for all instances. Passing false before any check returns
		    // false.
		    if (ifDenied && !m_DesignTimeUsageChecked)
		    {
		        // The flag is set only after the license query returns, so if that query throws,
		        // the next call checks again.
		        m_DesignTimeUsageDenied = !DesignInfoLauncher.IsDesignLicensed();
		        m_DesignTimeUsageChecked = true;

		        if (m_DesignTimeUsageDenied &&
		            (DialogResult.Yes ==
		             MessageBox.Show(
		                 String.Format(CultureInfo.CurrentCulture, "You may not use the {0} in an IDE.\r\n" +
		                                                           "Would you like to get further information on the components' features and how to purchase it?",
		                     CommonLicenseChecking<LicenseChecker>.Instance.ProductName),
		                 String.Format(CultureInfo.CurrentCulture, "{0}: No Development License found",
		                     CommonLicenseChecking<LicenseChecker>.Instance.ProductName),
		                 MessageBoxButtons.YesNo,
		                 MessageBoxIcon.Asterisk)
		             )
		        )
		        {
		            Process.Start(new ProcessStartInfo
		            {
		                FileName = "https://www.vendor.example/developer/index.shtml",
		                UseShellExecute = true
		            });
		        }
		    }

			return m_DesignTimeUsageDenied;
		}

		/// <summary>
		/// Sets the method that provides a bitmap in case a thumbnail is not available.
		/// </summary>
		/// <param name="pMethod">The method to call when a thumbnail is not available.</param>
		public static void SetThumbnailProvider(ThumbnailUnavailableHandler pMethod) {
			SetThumbnailUnavailableHandler(pMethod);
		}

		#region events
		private static bool m_DesignTimeUsageDenied;
        private static bool m_DesignTimeUsageChecked;

        /// <summary>
        /// Fires the ContextMenuItemSelected event will all required parameters.
        /// </summary>
        /// <param name="command"></param>
		/// <returns>True, if command should be executed.
		/// This value can be changed by a handler.</returns>
		protected bool OnContextMenuItemSelected(string command) {
            // With no subscribers the command is always allowed.
            if (null == this.ContextMenuItemSelectedHandler) {
                return true;
            }
            ContextMenuItemSelectedEventArgs eval =
                new ContextMenuItemSelectedEventArgs(command);

            // All handlers share one args object, so the last handler to set ExecuteCommand
            // decides the result.
            this.ContextMenuItemSelectedHandler(this, eval);
            return eval.ExecuteCommand;
		}

		private EventHandler<ContextMenuItemSelectedEventArgs> ContextMenuItemSelectedHandler;
		private EventHandler RenameItemSelectedHandler;

		/// <summary>
		/// Is fired when an item from the context menu is about to be selected.
		/// </summary>
		[Category("ShellBrowser")]
		public event EventHandler<ContextMenuItemSelectedEventArgs> ContextMenuItemSelected {
			add {
				EventHandler<ContextMenuItemSelectedEventArgs> snapshot, handler2;
				do {
					snapshot = this.ContextMenuItemSelectedHandler;
					handler2 = (EventHandler<ContextMenuItemSelectedEventArgs>)Delegate.Combine(snapshot, value);
				} while(Interlocked.CompareExchange(ref this.ContextMenuItemSelectedHandler, handler2, snapshot) != snapshot);
			}
			remove {
				EventHandler<ContextMenuItemSelectedEventArgs> snapshot, handler2;
				do {
					snapshot = this.ContextMenuItemSelectedHandler;
					handler2 = (EventHandler<ContextMenuItemSelectedEventArgs>)Delegate.Remove(snapshot, value);
				} while(Interlocked.CompareExchange(ref this.ContextMenuItemSelectedHandler, handler2, snapshot) != snapshot);
			}
		}

		/// <summary>
		/// Is fired when the context menu option "Rename" is selected.
		/// </summary>
		[Category("ShellBrowser")]
		[Description("This event is fired when the context menu option \"Rename\" is selected.")]
		public event EventHandler RenameItemSelected {
			add {
				EventHandler snapshot, handler2;
				do {
					snapshot = this.RenameItemSelectedHandler;
					handler2 = (EventHandler)Delegate.Combine(snapshot, value);
				} while(Interlocked.CompareExchange(ref this.RenameItemSelectedHandler, handler2, snapshot) != snapshot);
			}
			remove {
				EventHandler snapshot, handler2;
				do {
					snapshot = this.RenameItemSelectedHandler;
					handler2 = (EventHandler)Delegate.Remove(snapshot, value);
				} while(Interlocked.CompareExchange(ref this.RenameItemSelectedHandler, handler2, snapshot) != snapshot);
			}
		}
		protected void OnRenameItemSelected() {
			// Occurs when the context menu item "Rename" is selected.
			if (null != this.RenameItemSelectedHandler) {
				this.RenameItemSelectedHandler(this, new EventArgs());
			}
		}
		#endregion
		#region new methods
		/// <summary>
		/// Trys to connect to the server specified.
		/// </summary>
		/// <param name="aUNCPath">A UNC path (formatted as: "server\sharename"</param>
		/// <returns>false, if the server is not accessible.</returns>
		public bool ConnectToServer(string aUNCPath) {
			aUNCPath = PathCollection.GetDomainFromUNCPath(aUNCPath);
			if (aUNCPath == null) {
				return false;
			}
			ItemIdList aConnectionIdList =
				new ItemIdList(PathCollection.DOUBLE_SLASH + aUNCPath);
			if (!aConnectionIdList.IsInvalid) {
				IShellFolder aconnect;
				if (ShellApi.Succeeded(ShellApi.Desktop.BindToObject(aConnectionIdList.Win32Ptr,
						IntPtr.Zero,
						ShellApi.IID_IShellFolder,
						out aconnect))) {
					IEnumIDList aEnum;
					if (ShellApi.Succeeded(aconnect.EnumObjects(this.GetWindowHandle(true),
							SHCONTF.SHCONTF_FOLDERS |
							SHCONTF.SHCONTF_NONFOLDERS |
							SHCONTF.SHCONTF_INCLUDEHIDDEN,
							out aEnum) ) ) {
						IntPtr aFirstChild;
						ulong count;
						// The server counts as reachable only if enumeration can produce a first
						// child.
						return ShellApi.Succeeded(aEnum.Next( 1, out aFirstChild, out count) );
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Returns the last access time of the current object or DateTime.MinValue
		/// if there is no folder.
		/// </summary>
		/// <returns>The last access time of the current object.</returns>
		public DateTime GetLastChangeDate() {
			this.CheckIfValid(true);
			// Without a folder this returns MinValue. Otherwise it reads the last access time of
			// Folder plus ObjectName.
			if (string.IsNullOrEmpty(this.Folder)) {
				return DateTime.MinValue;
			}
			return RenneBex.IO.File.GetLastAccessTime(RenneBex.IO.Path.Combine(this.Folder, this.ObjectName));
		}

		/// <summary>
		/// Returns the drag and drop effects that are allowed for the current object.
		/// </summary>
		/// <returns>The allowed drag and drop effects.</returns>
		public DragDropEffects GetDragEffects() {
			// Only the three drag attributes are queried. Each set bit adds the matching effect,
			// and none gives DragDropEffects.None.
			SFGAOF aAttributes = this.GetAttributes(SFGAOF.SFGAO_CANCOPY | SFGAOF.SFGAO_CANMOVE | SFGAOF.SFGAO_CANLINK);
			DragDropEffects aEffects = DragDropEffects.None;
			if ((aAttributes & SFGAOF.SFGAO_CANCOPY) != 0)
				aEffects |= DragDropEffects.Copy;
			if ((aAttributes & SFGAOF.SFGAO_CANMOVE) != 0)
				aEffects |= DragDropEffects.Move;
			if ((aAttributes & SFGAOF.SFGAO_CANLINK) != 0)
				aEffects |= DragDropEffects.Link;
			return aEffects;
		}

		/// <summary>
		/// Appends the given extension to the name, unless the name already has it.
		/// </summary>
		/// <param name="pName">The name to check.</param>
		/// <param name="pExtension">The extension, with or without leading dot.</param>
		/// <returns>The name with the extension.</returns>
		public static string EnsureExtension(string pName, string pExtension) {
			if (ShellBrowserBase.HasFileExtension(pName, pExtension)) {
				return pName;
			}
			// A missing leading dot is added, so "notes" with "txt" gives "notes.txt".
			if (!pExtension.StartsWith(".", StringComparison.Ordinal)) {
				pExtension = "." + pExtension;
			}
			return pName + pExtension;
		}

		/// <summary>
		/// Returns the overlay index of the current object.
		/// </summary>
		/// <returns>The Overlay index or -1 if there is none.</returns>
		public int GetOverlayIndex() {
			// This starts at 0 because it is passed by ref into GetOverlayIndex. It is only
			// meaningful once that call succeeds.
			int aOverlayIndex = 0;
			if( this.ItemIdList != null) {
				if (!this.ItemIdList.IsInvalid) {
					IShellIconOverlay aShellIconOverlay = this.ShellFolder1 as IShellIconOverlay;
					if (aShellIconOverlay != null) {
						// Critical-error dialogs are suppressed while the shell is asked for the
						// overlay, so a drive that is not ready makes the call fail instead of
						// prompting the user.
						using (new ChangeErrorMode(ErrorModes.SEM_FAILCRITICALERRORS))
						{
							try
							{
								if (ShellApi.Failed(
									aShellIconOverlay.GetOverlayIndex(this.ItemIdList.Win32Ptr,
										ref aOverlayIndex) ) ) {
									return NoOverlay;
								}
								else {
									// The code treats the overlay index from the shell as
									// one-based and shifts it to zero-based, so 2 becomes 1, which
									// matches LinkOverlay, and 1 becomes 0, which matches
									// ShareOverlay.
									aOverlayIndex--;
									return aOverlayIndex;
								}
							}
							catch (Exception) {/* fall back to the attributes */}
						}
					}

					// Link is tested before share, so an item that is both a link and shared
					// reports LinkOverlay.
					SFGAOF aAttributes = this.GetAttributes(SFGAOF.SFGAO_LINK | SFGAOF.SFGAO_SHARE);
					if ((aAttributes & SFGAOF.SFGAO_LINK) != 0)
						return LinkOverlay;
					else if ((aAttributes & SFGAOF.SFGAO_SHARE) != 0)
						return ShareOverlay;
				}
			}
			return NoOverlay;
		}

		/// <summary>
		/// Renames the folder that is currently connected to this ShellbBrowser object.
		/// </summary>
		/// <param name="pNewName">Name to rename folder to.</param>
		/// <returns>Name after renaming</returns>
		public string RenameObject(string pNewName) {
			bool succeeded;
			return this.RenameObjectCore(pNewName, out succeeded);
		}

		/// <summary>
		/// Renames the folder that is currently connected to this ShellbBrowser object.
		/// </summary>
		/// <param name="newName">Name to rename folder to.</param>
		/// <param name="succeeded">True, if the operation succeeded.</param>
		/// <returns>Name after renaming</returns>
		internal string RenameObjectCore(string newName, out bool succeeded) {
			if(newName == null) throw new ArgumentNullException("pNewName");

			// The name is trimmed first. A name without an extension keeps the current one, so
			// "report" typed for "a.txt" becomes "report.txt".
			newName = newName.Trim();
			if (!System.IO.Path.HasExtension(newName) &&
				System.IO.Path.HasExtension(this.ObjectName)) {
				newName = System.IO.Path.ChangeExtension(newName, System.IO.Path.GetExtension(this.ObjectName));
			}
			SHGNO type = SHGNO.SHGDN_FORPARSING;

			SetCursor aSetCursor = new SetCursor();
			try {
			IntPtr newPidl;
			if(!ShellApi.Succeeded(this.ShellFolder1.SetNameOf(
					this.GetWindowHandle(true),
					this.ItemIdList.Win32Ptr,
					newName,
					type,
					out newPidl)) ||
					newPidl == IntPtr.Zero) {
				succeeded = false;
			} else {
				if (newPidl != IntPtr.Zero)
					this.ItemIdList = new ItemIdList(newPidl);
				succeeded = true;
			}
			}
			finally {
				if (aSetCursor != null) ((IDisposable)aSetCursor).Dispose();
			}
			// The current display name is returned whether or not the rename succeeded, so check
			// succeeded to tell the two apart.
			return this.GetShellObjectName();
		}
		#endregion new methods
		#region new utility methods

		#region column ids

		/// <summary>Check if ParentFolder info is available since this must be handled depending on the shell version</summary>
		/// <param name="columnID">SHCOLUMNID</param>
		/// <returns>Index of the shell column</returns>
		public int GetIndexOfShColumnID(SHCOLUMNID columnID) {
			if (!ShellBrowserBase.IsVistaOrLater) {
				// In XP and below, the parent folder column has a hardcoded index.
				if (columnID.Equals(SHCOLUMNID.ShellColumnParentFolder)) return PARENTFOLDER_NUMBER_XP;
			}
			// This is a linear scan with one MapColumnToSCID call per index, up to MAX_COLUMNS. It
			// returns -1 when no index matches.
			for (int i = 0; i < MAX_COLUMNS; ++i) {
				if (GetShColumnIdFromColumnNumber(i).Equals(columnID))
					return i;
			}
			return -1;
		}

		/// <summary>
		/// Returns the SHCOLUMNID of the column with the given shell index.
		/// In Vista, SHCOLUMNID is the canonical way to determine a column's ID.
		/// </summary>
		public SHCOLUMNID GetShColumnIdFromColumnNumber(int pShellIndex)
		{
			if (this.GetIShellDetails()) {
				// This mirrors GetIndexOfShColumnID: before Vista the fixed parent-folder index
				// maps back to ShellColumnParentFolder.
				if(!ShellBrowserBase.IsVistaOrLater && pShellIndex == PARENTFOLDER_NUMBER_XP) {
					return SHCOLUMNID.ShellColumnParentFolder;
				}
				if(this.ShellFolder2 != null) {
					SHCOLUMNID id;
					if(ShellApi.Succeeded(this.ShellFolder2.MapColumnToSCID(pShellIndex, out id))) {
						return id;
					}
				}
			}
			// ShellColumnInvalid is returned when no details interface is available or the mapping
			// fails.
			return SHCOLUMNID.ShellColumnInvalid;
		}

		#endregion

		/// <summary>
		/// Returns the text to show for the currently active item in a certain column.
		/// </summary>
		/// <param name="pShellColumnIndex">shell index of the column</param>
		/// <param name="pHeader">specifies whether the function should return the name of the preferred detail</param>
		/// <returns>a string that can be displayed in a listview, for instance, as column text</returns>
		[Description("Returns the text to show for the currently active item in a certain column.")]
		public string GetColumnText(int pShellColumnIndex, bool pHeader) {
			if(pShellColumnIndex < 0) {
				return string.Empty;
			}
			// Column 0 for an item is its display name, which is returned without a shell call.
			if(!pHeader && pShellColumnIndex == 0) {
				return this.GetShellObjectName();
			}

			// Before Vista the parent-folder column has a fixed index and is answered locally: the
			// header is a shell32 resource string and the value is Folder.
			if (pShellColumnIndex == PARENTFOLDER_NUMBER_XP && (!ShellBrowserBase.IsVistaOrLater)) {
				if(pHeader) {
					return NativeResources.GetShell32ResourceString(NativeResources.RES_ID_SHELL32.IDS_COLUMN_NAME);
				}
				return this.Folder;
			}
			// A zero pidl makes GetDetailsOf return the column header instead of an item value.
			IntPtr itemIdList							= pHeader ? IntPtr.Zero : this.ItemIdList.Win32Ptr;
			ShellDetails shellDetails					= default(ShellDetails);
			// The error mode is created before the try and disposed in finally, so it is restored
			// on every return.
			ChangeErrorMode errorMode					= new ChangeErrorMode(ErrorModes.SEM_FAILCRITICALERRORS | ErrorModes.SEM_NOOPENFILEERRORBOX);
			try {
				if(this.ShellFolder2 == null) {
					return string.Empty;
				}

				// In Computer, a local drive that is not ready returns an empty string before the
				// shell is queried, which would otherwise block or prompt. UNC names skip this
				// check.
				if(!pHeader && this.SpecialFolder == ShellFolder.Computer) {
					if(!string.IsNullOrEmpty(this.ObjectName)) {
						if(!this.ObjectName.StartsWith(@"\\", StringComparison.Ordinal)) {
							if(PathCollection.IsDrive(this.ObjectName)) {
								System.IO.DriveInfo driveInfo	= new System.IO.DriveInfo(this.ObjectName);
								if(!driveInfo.IsReady) {
									return string.Empty;
								}
							}
						}
					}
				}

				if(ShellApi.Succeeded(this.ShellFolder2.GetDetailsOf(itemIdList, pShellColumnIndex, out shellDetails))) {
					return ItemIdList.GetStringFromStrRet(this.ItemIdListInternal, shellDetails.str);
				}
				else if(ShellBrowserBase.IsVistaOrLater) {
					// From Vista onward, a failed GetDetailsOf is retried by column id, except for
					// the element type column.
					if(pShellColumnIndex != this.GetIndexOfShColumnID(SHCOLUMNID.ShellColumnElementType)) {
						SHCOLUMNID columnID;
						if(ShellApi.Succeeded(this.ShellFolder2.MapColumnToSCID(pShellColumnIndex, out columnID))) {
							return this.GetColumnText(columnID, pHeader);
						}
					}
				}
			}
			finally {
				errorMode.Dispose();
			}
			return string.Empty;
		}

		/// <summary>
		/// Returns the text to show for the currently active item in a certain column.
		///
		/// </summary>
		/// <param name="p_ColumnId">The unique column id</param>
		/// <param name="p_Header">specifies whether the function should return the name of the preferred detail</param>
		/// <returns>a string that can be displayed in a listview, for instance, as column text</returns>
		public string GetColumnText(SHCOLUMNID p_ColumnId, bool p_Header) {
			object oTempVariant	= null;
			return this.GetColumnText(p_ColumnId, p_Header, out oTempVariant);
		}
		/// <summary>
		/// Returns the text to show for the currently active item in a certain column.
		///
		/// </summary>
		/// <param name="p_ColumnId">The unique column id</param>
		/// <param name="p_Header">specifies whether the function should return the name of the preferred detail</param>
		/// <param name="oVariant">The corresponding variant value</param>
		/// <returns>a string that can be displayed in a listview, for instance, as column text</returns>
		public string GetColumnText(SHCOLUMNID p_ColumnId, bool  p_Header, out object oVariant) {
			oVariant = null;
			if(!this.GetIShellDetails()) {
				return string.Empty;
			}

			string strRetVal							= string.Empty;
			using (new ChangeErrorMode(ErrorModes.SEM_FAILCRITICALERRORS | ErrorModes.SEM_NOOPENFILEERRORBOX)) {
				// Before Vista the parent-folder column is answered from Folder, the same as in
				// the index-based overload.
				if(p_ColumnId.Equals(SHCOLUMNID.ShellColumnParentFolder) && (!ShellBrowserBase.IsVistaOrLater)) {
					if(p_Header) {
						return NativeResources.GetShell32ResourceString(NativeResources.RES_ID_SHELL32.IDS_COLUMN_NAME);
					}
					return this.Folder;
				}

				// A header is always looked up by index. An id that maps to no index gives an
				// empty string.
				if(p_Header) {
					int index							= this.GetIndexOfShColumnID(p_ColumnId);
					if(index >= 0) {
						return this.GetColumnText(index, true);
					}
					return string.Empty;
				}
				if(!ShellBrowserBase.IsVistaOrLater) {
					// Before Vista the element type is read by index, except at TreeRoot. The same
					// string is also returned as the variant.
					if(p_ColumnId.Equals(SHCOLUMNID.ShellColumnElementType) && this.SpecialFolder != ShellFolder.TreeRoot) {
						string strTemp				= this.GetColumnText(this.GetIndexOfShColumnID(p_ColumnId), p_Header);
						oVariant					= strTemp;
						return strTemp;
					}
				}
				// Items in a custom destination read the property directly from the absolute pidl
				// instead of from ShellFolder2.
				if(this.SpecialFolder == ShellFolder.CustomDestination) {
					oVariant						= this.AbsoluteItemIdList.GetPropertyVariantValue(p_ColumnId);
					strRetVal						= ShellControlHelper.VariantToString(oVariant, p_ColumnId);
				}
				else if(this.ShellFolder2 != null && ShellApi.Succeeded(this.ShellFolder2.GetDetailsEx(this.ItemIdList.Win32Ptr, ref p_ColumnId, out oVariant))) {
					strRetVal					= ShellControlHelper.VariantToString(oVariant, p_ColumnId);
				}
				else {
					strRetVal					= string.Empty;
				}
			}
			return strRetVal;
		}

		/// <summary>
		/// Returns information about alignment and width of a column.
		/// </summary>
		/// <param name="pShellIndex">the shell index of the column (as returned by GetIndexOfShColumn)</param>
		/// <param name="pWidth">if the function succeeds, this value holds the width of the specified column</param>
		/// <returns>if the function succeeds, the alignment of the specified column</returns>
		[Description("Returns information about alignment and width of a column.")]
		public HorizontalAlignment GetColumnInfo(int pShellIndex, out int pWidth) {
			HorizontalAlignment[] aAlignments =
					new HorizontalAlignment[] {HorizontalAlignment.Left, HorizontalAlignment.Right, HorizontalAlignment.Center};

			// pwidth initialized with default width if things fail:
			pWidth = 120;
			if (this.ShellFolder2 != null) {
				ShellDetails aShellDetails;
				// If the header details cannot be read, the column is treated as hidden, with
				// width 0 and Left alignment.
				if (ShellApi.Failed(this.ShellFolder2.GetDetailsOf(IntPtr.Zero, pShellIndex, out aShellDetails)) ) {
					pWidth = 0; // hidden column
					return HorizontalAlignment.Left;
				}
				// A character width in XP is approximately 8. In Vista, widths seem to be bigger
				// since font smoothing is enabled by default.
				pWidth = aShellDetails.cxChar * 8;
				if (pShellIndex == 0) { // Name?
					pWidth = pWidth + 100;
				}
				ItemIdList.GetStringFromStrRet(aShellDetails.str);
				SHCOLSTATE aColumnState = 0;
				if (ShellApi.Failed(
						this.ShellFolder2.GetDefaultColumnState(pShellIndex, out aColumnState) ) ) {
					// fmt is used directly as an index into aAlignments: 0 is Left, 1 is Right and
					// 2 is Center.
					return aAlignments[aShellDetails.fmt];
				}
				// A column that is hidden, or not on by default, gets width 0, but its alignment
				// is still returned.
				if ((aColumnState & SHCOLSTATE.SHCOLSTATE_HIDDEN) != 0 || (aColumnState & SHCOLSTATE.SHCOLSTATE_ONBYDEFAULT) == 0) {
					// hidden column:
					pWidth = 0;
				}
				return aAlignments[aShellDetails.fmt];
			}
			pWidth = 0; // hidden column
			return HorizontalAlignment.Left;
		}

		/// <summary>
		/// Determines if a column specified by its shell index is available in the current version of the shell.
		/// </summary>
		/// <param name="index">The shell index of the column</param>
		/// <returns>true, if column is available</returns>
		/// <see cref="MAX_COLUMNS"/>
		public bool IsColumnAvailable(int index) {
			// A negative index is never available. Any other index counts as available when its
			// default state can be read.
			if (index < 0) return false;
			SHCOLSTATE dLocState;
			return ShellApi.Succeeded(
				this.ShellFolder2.GetDefaultColumnState(index, out dLocState)
				);
		}

		/// <summary>
		/// Determines if a column specified by its SHCOLUMNID is available in the current version of the shell.
		/// </summary>
		/// <param name="columnID">SHCOLUMNID</param>
		/// <returns>true, if column is available</returns>
		/// <see cref="MAX_COLUMNS"/>
		public bool IsColumnAvailable(SHCOLUMNID columnID) {
			return this.GetIndexOfShColumnID(columnID) >= 0;
		}

		#region GetColumnText/Text
		public override void OnBeforeInvokeCommand(BeforeShellCommandEventArgs e) {
			base.OnBeforeInvokeCommand(e);
		}

		public override void OnAfterInvokeCommand(ShellCommandEventArgs e) {
			base.OnAfterInvokeCommand(e);
		}

		/// <summary>
		/// Invokes the given shell command to the active object or, if not empty, to the object in the MultiObjects property.
		/// </summary>
		/// <param name="pCommand">The command to execute.</param>
		/// <returns>True if the command was invoked successfully.</returns>
		public override bool InvokeCommandOnSelected(ShellCommand pCommand)
		{
			return this.InvokeContextMenuCommand(pCommand);
		}

		/// <summary>
		/// Invokes the given shell command to the active object or, if not empty, to the object in the MultiObjects property.
		/// </summary>
		/// <param name="pCommand">The command to execute.</param>
		/// <returns>True if the command was invoked successfully.</returns>
		[Description("Invokes the given shell command to the active object or, if not empty, to the object in the MultiObjects property.")]
		public bool InvokeContextMenuCommand(ShellCommand pCommand)
		{
			return this.InvokeCommand(pCommand, this);
		}

		/// <summary>Invokes the given shell command to the active object or, if not empty, to the object in the MultiObjects property.</summary>
		/// <param name="command">
		///	Shell commands to choose from <see cref="ShellCommand"/></param>
		/// <param name="target">receives the notifications before and after the command is executed</param>
		/// <param name="asyncOperation">provider for async operations; default value to overwrite the general setting</param>
		[Description("Invokes the given shell command to the active object or, if not empty, to the object in the MultiObjects property.")]
		internal bool InvokeCommand(ShellCommand command, IShellCommandInvokable target, bool? asyncOperation = new bool?()) {
			bool succeeded = true;
			// A vetoed command returns true without executing anything, and MultiObjects is not
			// cleared on this path.
			if (!this.OnContextMenuItemSelected((string)command)) {
				return succeeded;
			}
			this.CheckIfValid(true);
			// A null or empty command falls back to ShellCommand.Default.
			if(string.IsNullOrEmpty((string)command)) {
				command = ShellCommand.Default;
			}
			using (SetCursor aSetCursor = new SetCursor()) {
				ShellContextMenuProvider provider =
					new ShellContextMenuProvider(this.GetSelectedItemIdLists());
				try {
					try {
						// A null asyncOperation means the static AsyncOperations setting applies.
						// A value given here overrides it for this call only.
						provider.AsyncOperation = asyncOperation == null ? AsyncOperations : asyncOperation.Value;
						provider.RenameItemSelected += delegate(object sender, EventArgs ea) {
							this.OnRenameItemSelected();
						};
						provider.BeforeCommandExecute += delegate(object sender, BeforeShellCommandEventArgs args) {
							if (target != null) {
								target.OnBeforeInvokeCommand(args);
							}
						};
						// The closure writes the outer succeeded, so any command reported as
						// failed makes the method return false.
						provider.AfterCommandExecute += delegate(
								object sender, ShellCommandEventArgs args) {
							if (!args.CommandSucceeded) {
								succeeded = false;
							}
							if (target != null) {
								target.OnAfterInvokeCommand(args);
							}
						};
						provider.ExecuteCommand(command);
					}
					catch (Win32Exception ex) {
						ShellBrowser.ShowErrorMessage(
								string.Format(
									CultureInfo.InvariantCulture,
									"Executing the context menu command {0} failed.", command),
								this.ShowErrorMessages, ex);
						succeeded = false;
					}
					finally {
						// MultiObjects is cleared after every execution, whether it fails or not,
						// so the next call targets the active object unless the selection is set
						// again.
						this.MultiObjects.Clear();
					}
				}
				finally {
					if (provider != null) ((IDisposable)provider).Dispose();
				}
			}
			return succeeded;
		}

		/// <summary>
		/// Invokes the given shell command to each of the active objects in the MultiObjects
		/// collection.
		/// </summary>
		/// <param name="command">The shell command to execute.</param>
		/// <returns>True, if it succeeds.</returns>
		public bool InvokeContextMenuCommandOnMultiObjects(string command) {
			// &= keeps going after a failed item, so every name is tried. An empty MultiObjects
			// returns true.
			bool succeeded = true;
			// A separate browser is used for each name, so this browser's active object and its
			// MultiObjects are not changed by the loop.
			using (ShellBrowser test = new ShellBrowser()) {
				test.Folder = this.Folder;
				foreach (string name in this.MultiObjects.GetPathCollection()) {
					test.ObjectName = name;
					succeeded &= test.InvokeContextMenuCommand((ShellCommand)command);
				}
			}
			return succeeded;
		}

		/// <summary>
		/// Checks if the currently active object is a file system object that can be accesses through a path.
		/// </summary>
		/// <returns>True if this object represents a folder.</returns>
		[Description("Checks if the currently active object is a file system object that can be accesses through a path.")]
		public bool IsFileSystemFolder() {
			if (this.FolderIdList.IsSpecialFolder(ShellFolder.FileSystem)) {
				if (this.Folder.Length > 0) {
					// A folder whose path ends in .zip, in any case, is not treated as a
					// file-system folder.
					return !RenneBex.IO.Path.GetExtension(
							PathCollection.ExcludeTrailingPathDelimiter(this.Folder) )
							.Equals(".ZIP", StringComparison.OrdinalIgnoreCase);
				}
			}
			return false;
		}

		/// <summary>
		/// Checks if the currently active object is a link to another folder and returns the path to it.
		/// </summary>
		/// <returns>A string containing the path to the linked folder or String.empty, if
		/// the current object isnt a link to a folder.</returns>
		[Description("Checks if the currently active object is a link to another folder and returns the path to it.")]
		public string IsLinkToFolder() {
			if (this.IsLink()) {
				string aTargetPath = (ShellLinkHelper.GetLinkTarget(this.Folder + this.ObjectName));
				if (RenneBex.IO.Directory.Exists(aTargetPath))
						return aTargetPath;
			}
			return string.Empty;
		}

		/// <summary>Use IconNumber to get the number of the icon for the current object.</summary>
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Description("Use IconNumber to get the number of the icon for the current object.")]
		public int IconNumber {
			get { return SystemImageList.GetIndexFromItemIdList(this.AbsoluteItemIdList, false); }
		}

		/// <summary>Use SelectedIconNumber to get the number of the 'opened' icon for the current object.</summary>
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Description("Use SelectedIconNumber to get the number of the 'opened' icon for the current object."),]
		public int SelectedIconNumber {
			get { return SystemImageList.GetIndexFromItemIdList(this.AbsoluteItemIdList, true); }
		}

		/// <summary>
		/// Retrieves the infotip for the object.
		/// </summary>
		/// <returns>string.empty if no infotip can be retrieved.</returns>
		public string GetInfoTip() {
			return this.GetInfoTip(true);
		}

		/// <summary>
		/// Retrieves the infotip for the object.
		/// </summary>
		/// <param name="useSlowInfoTip">true to request the slow infotip (QITIPF_USESLOWTIP)</param>
		/// <returns>string.empty if no infotip can be retrieved.</returns>
		public string GetInfoTip(bool useSlowInfoTip) {
			string	strRetVal		= string.Empty;
			IQueryInfo queryinfo	= this.GetUIObject(ShellApi.IID_IQueryInfo) as IQueryInfo;
			if (queryinfo == null) {
				return string.Empty;
			}

			using(new ChangeErrorMode(ErrorModes.SEM_FAILCRITICALERRORS))
			{
				QITIPF flags = 0;
				// The slow info tip is requested only when asked for. The parameterless overload
				// asks for it.
				if (useSlowInfoTip)
					flags |= QITIPF.QITIPF_USESLOWTIP;
				if (queryinfo == null || ShellApi.Failed(queryinfo.GetInfoTip(flags, ref strRetVal)) )
				{
					return string.Empty;
				}
				return strRetVal;
			}
		}
		/// <summary>
		/// Let's this Browser return a suitable IDropTarget object interface to
		/// accept drag and drop actions.
		/// </summary>
		/// <returns>IDropTarget interface</returns>
		internal IDragDropTarget GetDropTarget() {
			return this.GetUIObject(ShellApi.IID_IDropTarget) as IDragDropTarget;
		}

		/// <summary>
		/// For dragging items between the ShellBrowser and another ShellBrowser, use this method
		/// to obtain an IDataObject to use for the DoDragDrop method.
		/// </summary>
		/// <returns>IDataObject to use for other ShellBrowser instances</returns>
		public DataObject GetDataObject() {
			return new DataObject(this.GetUIObject(ShellApi.IID_IDataObject) as System.Runtime.InteropServices.ComTypes.IDataObject);
		}

		/// <summary>
		/// For dragging items between the ShellBrowser and another ShellBrowser, use this method
		/// to obtain an IDataObject to use for the DoDragDrop method.
		/// </summary>
		/// <param name="pidls">pidls of the objects that should be transferred to DataObject</param>
		/// <returns>IDataObject to use for other ShellBrowser instances</returns>
		public DataObject GetDataObject(ItemIdList[] pidls) {
			return new DataObject(this.GetUIObject(ShellApi.IID_IDataObject, pidls) as System.Runtime.InteropServices.ComTypes.IDataObject);
		}

		/// <summary>
		/// Returns the target path of a shortcut link.
		/// </summary>
		/// <param name="pPath">The path to a shortcut link file</param>
		/// <returns>The target path the shortcut points to.</returns>
		public static string GetLinkTarget(string pPath) {
			if(pPath == null) {
				throw new ArgumentNullException("pPath");
			}
			// If the link target cannot be resolved, these two exception types are turned into
			// null. Other exceptions still propagate.
			try {
				return ShellLinkHelper.GetLinkTarget(pPath);
			}
			catch (NotImplementedException)
			{ /* Ignore */ }
			catch(System.Runtime.InteropServices.InvalidComObjectException)
			{ /* Ignore */ }
			return null;
		}
		internal bool CanCreateContextMenu() {
			IShellFolder aShellFolder1 = this.ShellFolder1;
			if (aShellFolder1 == null) {
				// This throws instead of returning false when there is no active folder.
				throw new InvalidOperationException(
									"There is no active shell folder for which the command could be executed");
			}
			Guid iidShellView = ShellApi.IID_IShellView;
			object shellView;
			if (!ShellApi.Succeeded(this.ShellFolder1.CreateViewObject(
					this.GetWindowHandle(false),
					ref iidShellView,
					out shellView)) )
			{
				return false;
			}

			IShellView aShellView = shellView as IShellView;
			Guid aIIDContextMenu = ShellApi.IID_IContextMenu;
			object aViewObject = null;
			// The background context menu of the folder view is used, not that of a selected item.
			if (ShellApi.Failed(aShellView.GetItemObject(
					SVGIO.SVGIO_BACKGROUND,
					ref aIIDContextMenu,
					out aViewObject)) )
			{
				return false;
			}

			IContextMenu2 aContextMenu = aViewObject as IContextMenu as IContextMenu2;
			if (aContextMenu == null)
				return false;

			IntPtr hMenu = NativeMenu.NativeMethods.CreatePopupMenu();
			try {
				// QueryContextMenu is given command ids 0 to 0xff. The menu exists only for this
				// probe and is always destroyed in the finally block.
				if (ShellApi.Failed(aContextMenu.QueryContextMenu(hMenu, 0, 0, 0xff,
					CMF.CMF_EXPLORE )) )
				{
					return false;
				}
			}
			finally {
				NativeMenu.NativeMethods.DestroyMenu(hMenu);
			}
			return true;
		}

		/// <summary>
		/// Shows the shell context menu for the currently active items (this includes multi-selections). It where given in the MultiObjects property.
		/// </summary>
		/// <param name="pContextMenuStrip">given context menu strip</param>
		/// <param name="pPosition">Position where the contextmenu will be shown at.</param>
		/// <returns>The command that was executed or String.Empty is was canceled.</returns>
		public string ShowContextMenu(Point pPosition, ContextMenuStrip pContextMenuStrip) {
			return this.ShowContextMenuCore(pPosition, pContextMenuStrip, this);
		}

		/// <summary>
		/// Shows the shell context menu for the currently active items (this includes multi-selections). It where given in the MultiObjects property.
		/// </summary>
		/// <param name="pPosition">Position where the contextmenu will be shown at.</param>
		/// <param name="pContextMenuStrip">given context menu strip</param>
		/// <param name="target">receives the notifications before and after a command is executed</param>
		/// <param name="pOptions">options added to those of the keyboard state, e.g. Background</param>
		/// <returns>The command that was executed or String.Empty is was canceled.</returns>
		internal string ShowContextMenuCore(Point pPosition, ContextMenuStrip pContextMenuStrip, IShellCommandInvokable target, ShellContextMenuOptions pOptions = 0) {
			string	selectedMenuItem			= string.Empty;
			ChangeErrorMode errorMode			= new ChangeErrorMode(ErrorModes.SEM_FAILCRITICALERRORS);
			try {
				ShellContextMenuOptions aOptions = 0;
				using (ShellContextMenuProvider provider = new ShellContextMenuProvider(this.GetSelectedItemIdLists())) {
					provider.AsyncOperation	= AsyncOperations;
					try {
						provider.RenameItemSelected +=
							delegate(object sender, EventArgs ea) {
								this.OnRenameItemSelected();
							};
						provider.BeforeCommandExecute += delegate(
								object sender, BeforeShellCommandEventArgs args) {
							if (target != null) {
								target.OnBeforeInvokeCommand(args);
							}
						};
						provider.AfterCommandExecute += delegate(
								object sender, ShellCommandEventArgs args) {
							if (target != null) {
								target.OnAfterInvokeCommand(args);
							}
						};
						provider.AttachMenuStrip(pContextMenuStrip);
						aOptions				= pOptions;
						// Holding Shift while the menu opens requests the extended verbs.
						if((Control.ModifierKeys & Keys.Shift) == Keys.Shift) {
							// with shift
							aOptions			|= ShellContextMenuOptions.Extended;
						}
						if(this.ReadOnly)
							aOptions			|= ShellContextMenuOptions.ReadOnly;
						// The Events option is requested only when someone listens to
						// RenameItemSelected, so that Rename is raised as an event and not handled
						// by the shell.
						if (this.RenameItemSelectedHandler != null)
							aOptions			|= ShellContextMenuOptions.Events;
						selectedMenuItem		= (string)provider.ShowContextMenu(pPosition.X, pPosition.Y, aOptions);
					}
					catch(Win32Exception) {
						selectedMenuItem		= string.Empty;
					}
					finally {
						// The selection is cleared even when the menu failed or was cancelled.
						this.MultiObjects.Clear();
					}
				}
			}
			finally {
				errorMode.Dispose();
			}
			return selectedMenuItem;
		}

		/// <summary>
		/// Shows the shell context menu for the currently active items (this includes multi-selections). It where given in the MultiObjects property.
		/// </summary>
		/// <param name="p">Position where the contextmenu will be shown at.</param>
		/// <returns>The command that was executed or String.Empty is was canceled.</returns>
		public string ShowContextMenu(Point p) {
			return this.ShowContextMenuCore(p, null, this);
		}

		/// <summary>Returns the bitmap present for the current object/path.
		/// Use the delegate (SetThumbnailProvider) to provide a bitmap in case a thumbnail is not available.
		/// Without any of these two methods, the system fallback icon is returned.</summary>
		/// <param name="p_Size">Maximum size of the bitmap to return. Not that the dimension must be of equal length.</param>
		/// <returns>A clone of the cached Bitmap or null</returns>
		public Bitmap GetThumbnailBitmap(Size p_Size) {
			Bitmap b = ShellThumbnailExtractor.Instance.GetThumbnail(this.AbsoluteItemIdList, new GetThumbnailArgs(p_Size,
         	             								true, GetThumbnailUnavailableHandler(), false, false));
			// A copy is returned so the caller may dispose it without affecting the extractor's
			// bitmap.
			if (null != b)
				return new Bitmap(b);
			return null;
		}

		/// <summary>Returns the bitmap present for the current object/path using the useIcons-feature. The returned bitmap can be of any Size depending on the DPI of the underlying hardware and the specified p_Size.</summary>
		/// <param name="p_Size">Maximum size of the bitmap to return. Note that the dimension must be of equal length.</param>
		/// <param name="p_CallBack">method to call when the thumb/icon is available</param>
		/// <param name="p_State">state object to keep callback state (i.e. can reference list object)</param>
		public void GetThumbnailBitmap(Size p_Size, GetThumbnailCallback p_CallBack, object p_State) {
			this.GetThumbnailBitmap(p_Size, p_CallBack, p_State, 0);
		}

		/// <summary>Returns the bitmap present for the current object/path using the useIcons-feature. The returned bitmap can be of any Size depending on the DPI of the underlying hardware and the specified p_Size.</summary>
		/// <param name="p_Size">Maximum size of the bitmap to return. Not that the dimension must be of equal length.</param>
		/// <param name="p_CallBack">method to call when the thumb/icon is available</param>
		/// <param name="p_State">state object to keep callback state (i.e. can reference list object)</param>
		/// <param name="handle">specific handle for thumbnail requests</param>
		public void GetThumbnailBitmap(Size p_Size, GetThumbnailCallback p_CallBack, object p_State, int handle) {
			this.GetThumbnailBitmap(p_Size, p_CallBack, p_State, handle, true);
		}

		/// <summary>Returns the bitmap present for the current object/path. Use the delegate (SetThumbnailProvider) to provide a bitmap in case a thumbnail is not available. Without any of these two methods, the system fallback icon is returned.</summary>
		/// <param name="p_Size">Maximum size of the bitmap to return. Not that the dimension must be of equal length.</param>
		/// <param name="p_CallBack">method to call when the thumb/icon is available</param>
		/// <param name="p_State">state object to keep callback state (i.e. can reference list object)</param>
		/// <param name="handle">specific handle for thumbnail requests</param>
		/// <param name="p_UseIcons">true, if icons should be used to generate the thumb.</param>
		public void GetThumbnailBitmap(Size p_Size, GetThumbnailCallback p_CallBack, object p_State, int handle, bool p_UseIcons) {
			if(ShellBrowserBase.IsVistaOrLater) {
				// Equal-length required to prevent unneeded calls
				// (Reference: http://msdn.microsoft.com/en-us/library/90ww73hf.aspx)
					int largestDim				= p_Size.Width;
					int smallestDim				= p_Size.Height;
					// From Vista onward the size is squared to the smaller side, so 96x64 becomes
					// 64x64.
					if(largestDim > smallestDim) {
						p_Size.Width			= p_Size.Height;
					}
					else {
						p_Size.Height			= p_Size.Width;
					}
			}
			else {
				// Init IExtractImage interface:
				this.GetUIObject(ShellApi.IID_IExtractImage);
			}

			ThumbnailRequest data				= new ThumbnailRequest();
			data.UserState						= p_State;
			// ForceRefresh takes the value of p_UseIcons.
			data.ForceRefresh					= p_UseIcons;
			data.ThumbnailCallback				= p_CallBack;
			data.ThumbnailSize					= p_Size;
			// The pidl is copied so that the queued request does not depend on this browser
			// navigating or being disposed before the worker runs.
			data.Pidl							= new ItemIdList(ItemIdList.CopyItemIdList(this.AbsoluteItemIdList.Win32Ptr));
			WorkerThreadPool.Instance.QueueUserWorkItem(new WaitCallback(GenerateThumbnailCallback), data, handle);
		}

		/// <summary>
		/// This runs on a worker-pool thread, so the callback is invoked off the UI thread.
		/// Requests without a callback are dropped before any extraction.
		/// </summary>
		internal static void GenerateThumbnailCallback(object o) {
			ThumbnailRequest data = (ThumbnailRequest)o;
			if(data.ThumbnailCallback == null)
				return;

			Bitmap bmSource                    	= null;
			Image thumbnail                    	= ShellThumbnailExtractor.Instance.GetThumbnail(data.Pidl,
				                                                                    new GetThumbnailArgs(data.ThumbnailSize,
         		             							               data.ForceRefresh, GetThumbnailUnavailableHandler(),
         		             							               false, false));
            // bmSource is always null here.
            data.ThumbnailCallback(thumbnail, bmSource, data.UserState);
		}

		/// <summary>
		/// Obsolete, use ShellControlHelper.FromHbitmap.
		/// </summary>
		/// <param name="pHBitmap">-</param>
		/// <param name="pSize">-</param>
		/// <param name="pBitmapSource">-</param>
		/// <returns>-</returns>
		/// <see cref="ShellControlHelper.FromHbitmap(IntPtr, Size, out Bitmap)"/>
		[Obsolete("Please use ShellControlHelper.FromHbitmap")]
		public static Image FromHbitmap(IntPtr pHBitmap, Size pSize, out Bitmap pBitmapSource) {
			return ShellControlHelper.FromHbitmap(pHBitmap, pSize, out pBitmapSource);
		}

		#endregion GetColumnText/Text
		#endregion new utility methods
	}
}
