using System;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using Cysaren.Design;

namespace RenneBex {
	/// <summary>
	/// Each getter loads its string once from shell32 and caches it; when the shell32 lookup is
	/// empty, a string from the library's own Resources is used instead.
	/// </summary>
	internal static class ShellStrings {
		private static string   versionLabel;
		private static string   label;
		private static string   description;
		private static string   hint;
		internal static string   GetVersionLabel ()    {
			if (versionLabel==null)
			{
				// Major version 6 and above reads the Computer_Vista resource id; earlier systems
				// read Computer_Pre_Vista.
				if (Environment.OSVersion.Version.Major>=6)
				{
					versionLabel=NativeResources.GetShell32ResourceString(NativeResources.RES_ID_SHELL32.Computer_Vista);
				}
				else
				{
					versionLabel=NativeResources.GetShell32ResourceString(NativeResources.RES_ID_SHELL32.Computer_Pre_Vista);
				}
				if (String.IsNullOrEmpty(versionLabel))
				versionLabel=Resources.GetNewFolder();
			}
			return versionLabel;
		}
		internal static string   GetLabel ()    {
			if (label==null)
			{
				label=NativeResources.GetShell32ResourceString(NativeResources.RES_ID_SHELL32.NetPlaces);
				if (String.IsNullOrEmpty(label))
				label=Resources.GetControlPanel();
			}
			return label;
		}
		internal static string   GetDescription ()    {
			// Unlike the other getters, this one tests for empty as well as null, so an empty
			// cached value is looked up again on the next call.
			if (String.IsNullOrEmpty(description))
			{
				description=NativeResources.GetShell32ResourceString(NativeResources.RES_ID_SHELL32.Network2);
				if (String.IsNullOrEmpty(description))
				description=Resources.GetAllControlPanelItems();
			}
			return description;
		}
		internal static string   GetHint ()    {
			if (hint==null)
			{
				hint=NativeResources.GetShell32ResourceString(NativeResources.RES_ID_SHELL32.ControlPanel_Vista);
				if (String.IsNullOrEmpty(hint))
				hint=Resources.GetNewShortcut();
			}
			return hint;
		}
	}
	/// <summary>
	/// This component determines when the shell namespace gets changed by notifying the user via an event.
	/// </summary>
	[ToolboxBitmap(typeof(global::ModuleRoot), "RenneBex.Resources.ShellChangeNotifier.png")]
	[Description("Use this component to get information about changes in the file system (copy, move or delete operations) and other changes relevant for shell operations.")]
	[DefaultEvent("Change")]
	public class ShellChangeNotifier : System.ComponentModel.Component, IShellChangeNotifier, System.ComponentModel.ISupportInitialize {
		/// <summary>
		/// The message window is created only at run time, so at design time the Win32 notifier
		/// gets IntPtr.Zero as its window handle.
		/// </summary>
		public ShellChangeNotifier()    {
			if (!DesignMode)
			messageWindow=new ShellMessageWindow(this);
			this.notifier=new Win32ShellChangeNotifier(null==messageWindow?IntPtr.Zero:messageWindow.Handle, this);
			// At design time Enabled is set to true, which also records it in enabledAfterInit.
			if (DesignMode)
			Enabled=true;
		}
		private   ShellMessageWindow   messageWindow;
		private   Win32ShellChangeNotifier   notifier;
		private   bool   isInitializing;
		private   bool   enabledAfterInit;
		/// <summary>
		///  Releases the unmanaged resources used by the ShellChangeNotifier and optionally releases the managed resources.
		/// </summary>
		/// <param name="disposing">true to release both managed and unmanaged resources false to release only unmanaged resources.</param>
		protected   override   void   Dispose (bool   disposing) {
			// Enabled is set to false before the message window is released, so notifications are
			// stopped while the window handle still exists; base.Dispose runs in finally even if
			// any of these steps throws.
			try {
				Enabled=false;
				if (messageWindow!=null)
				{
					messageWindow.Release();
					messageWindow=null;
				}
				this.notifier.Dispose();
			}
			finally {
				base.Dispose(disposing);
			}
		}
		/// <summary>
		/// Never call this function directly.
		/// Instead use the Enabled property of the ShellChangeNotifier component.
		/// </summary>
		protected   internal   void   Start ()    {
			// Starting needs both Enabled and run time; Stop has no such check and always forwards
			// to the notifier.
			if (Enabled&&!DesignMode)
			notifier.Start();
		}
		/// <summary>
		/// Never call this function directly.
		/// Instead use the Enabled property of the ShellChangeNotifier component.
		/// </summary>
		protected   internal   void   Stop ()    {
			notifier.Stop();
		}
		/// <summary>
		///  Clears the list of registered directories in order to stop watching for changes in those directories.
		/// </summary>
		public   void   Clear ()    {
			notifier.Clear();
		}
		/// <summary>
		/// This function is used by the PluginAPI to notify this component of changes in the system.
		/// </summary>
		public   void   OnChange (NotificationEvents   pEvent, string   pPath1, string   pPath2)    {
			if (Change!=null)
			Change(this, new ChangeNotificationEventArgs(pEvent, pPath1, pPath2));
		}
		/// <summary>
		/// This function is used by the PluginAPI to notify this component of changes in the system.
		/// </summary>
		public   void   OnChangePIDL (NotificationEvents   pEvent, ItemIdList   pItemIdList1, ItemIdList   pItemIdList2)    {
			if (ChangePIDL!=null)
			ChangePIDL(this, new ChangeNotificationPidlEventArgs(pEvent, pItemIdList1, pItemIdList2));
		}
		internal   void   MessageReceived (ref Message   e)    {
			HandleWindowMessage(ref e);
		}
		internal   void   HandleWindowMessage (ref Message   e)    {
			// The last argument tells the notifier whether any Change handler is attached at the
			// time the message arrives.
			this.notifier.HandleMessage(e.HWnd, e.Msg, e.WParam, e.LParam, null!=Change);
			// Result is set to zero after the notifier has handled the message.
			e.Result=IntPtr.Zero;
		}
		/// <summary>
		/// This function stops the notification and restarts it.
		/// It is usefull in situations when the watched directories may have changed.
		/// </summary>
		public   void   Restart ()    {
			notifier.Restart();
		}
		/// <summary>
		///  Adds the specified directory to watch list.
		/// </summary>
		///  <param name="pFolderIdList">The directory pidl to watch.</param>
		public   void   AddItemIdList (ItemIdList   pFolderIdList)    {
			notifier.AddItemIdList(pFolderIdList, Recursive, EventFilter);
		}
		/// <summary>
		///  Adds the specified directory to watch list.
		/// </summary>
		///  <param name="pFolderIdList">The directory pidl to watch.</param>
		///  <param name="pRecursive">true if the directory and all subdirectories should be watched, false otherwise.</param>
		///  <param name="pEventFilter">The events this component should listen to, e.g. NotificationEvents.FileDeleted to report only file deletions.</param>
		public   void   AddItemIdList (ItemIdList   pFolderIdList, bool   pRecursive, NotificationEvents   pEventFilter)    {
			notifier.AddItemIdList(pFolderIdList, pRecursive, pEventFilter);
		}
		/// <summary>
		///  Removes the specified directory from watch list.
		/// </summary>
		///  <param name="pFolderIdList">The directory pidl to stop watching.</param>
		public   void   RemoveItemIdList (ItemIdList   pFolderIdList)    {
			// This overload always passes true as the second argument to the notifier.
			notifier.RemoveItemIdList(pFolderIdList, true);
		}
		internal   void   WatchAllDrives ()    {
			notifier.WatchAllDrives();
		}
		/// <summary>
		///  Notifies all file system watchers that a change event related to the active file or folder has occured.
		/// </summary>
		///  <param name="p_Event">The event that has occured.</param>
		///  <param name="p_Path">The file system path.</param>
		public   static   void   SendChangeNotify (NotificationEvents   p_Event, string   p_Path)    {
			Win32ShellChangeNotifier.SendChangeNotify(p_Event, p_Path);
		}
		/// <summary>
		///  Notifies all file system watchers that a change event related to the active file or folder has occured.
		/// </summary>
		///  <param name="p_Event">The event that has occured.</param>
		///  <param name="p_Path1">The first file system path mentioned.</param>
		///  <param name="p_Path2">The second file system path mentioned.</param>
		public   static   void   SendChangeNotify (NotificationEvents   p_Event, string   p_Path1, string   p_Path2)    {
			Win32ShellChangeNotifier.SendChangeNotify(p_Event, p_Path1, p_Path2);
		}
		/// <summary>
		/// This method implements the ISupportInitialize.BeginInit method in order to
		/// offer support for delayed initialization.
		/// </summary>
		public   void   BeginInit ()    {
			isInitializing=true;
		}
		/// <summary>
		/// This method implements the ISupportInitialize.EndInit method in order to
		/// offer support for delayed initialization.
		/// </summary>
		public   void   EndInit ()    {
			// The flag is cleared before Enabled is set, so the setter forwards the deferred value
			// to the notifier instead of storing it again.
			isInitializing=false;
			Enabled=enabledAfterInit;
		}
		/// <summary>
		/// The current version of the ShellBrowser.
		/// </summary>
		[Category("ShellBrowser")]
		[Description("The current version of the ShellBrowser.")]
		[Browsable(true)]
		[EditorBrowsable(EditorBrowsableState.Always)]
		public   string   Version {
			get {
				return Assembly.GetExecutingAssembly().GetName().Version.ToString();
			}
		}
		internal   void   SetPIDL (ItemIdList   pidl)    {
			notifier.PIDL=pidl;
		}
		/// <summary>
		/// Set to true to enable listening to change notifications.
		/// </summary>
		[Description("Set to true to enable listening to change notifications.")]
		[Category("ShellBrowser")]
		public   bool   Enabled {
			get {
				return notifier.Enabled;
			}
			set {
				// At design time the value is both stored and forwarded. At run time, between
				// BeginInit and EndInit, it is only stored and is applied by EndInit.
				if (DesignMode)
				{
					enabledAfterInit=value;
					notifier.Enabled=value;
				}
				else {
					if (isInitializing)
					enabledAfterInit=value;
					else
					notifier.Enabled=value;
				}
			}
		}
		/// <summary>
		/// Call this function to postpone the shell change events.
		/// Doesn't have any effect, if the Enabled property is false.
		/// Attention: For each call of this method you must call EndUpdate later!
		/// </summary>
		public   void   BeginUpdate ()    {
			notifier.BeginUpdate();
		}
		/// <summary>
		/// Call this function to reenable the shell change events.
		/// </summary>
		public   void   EndUpdate ()    {
			notifier.EndUpdate();
		}
		/// <summary>
		/// Checks if the shell change events are currently postponed.
		/// </summary>
		public   bool   IsUpdating ()
		{
			return notifier.IsUpdating();
		}
		internal   void   PauseNotifications ()    {
			notifier.Pause();
		}
		internal   void   ResumeNotifications ()    {
			notifier.Resume();
		}
		internal   bool   IsPaused ()
		{
			return notifier.IsPaused();
		}
		/// <summary>
		/// Set to true, if change notifications for subfolders are desired as well.
		/// </summary>
		[Description("Set to true, if change notifications for subfolders are desired as well.")]
		[Category("ShellBrowser")]
		public   bool   Recursive {
			get {
				return notifier.Recursive;
			}
			set {
				notifier.Recursive=value;
			}
		}
		/// <summary>
		/// Allows to define which shell change events should be reported.
		/// </summary>
		[Description("Allows to define which shell change events should be reported.")]
		[Category("ShellBrowser")]
		[Editor(typeof(EnumFlagsEditor), typeof(System.Drawing.Design.UITypeEditor))]
		public   NotificationEvents   EventFilter {
			get {
				return notifier.EventFilter;
			}
			set {
				notifier.EventFilter=value;
			}
		}
		/// <summary>
		/// The directories to receive change notifications for.
		/// Leave empty to receive change notifications for the whole file system.
		/// </summary>
		[Description("The directories to receive change notifications for. Leave empty to receive change notifications for the whole file system.")]
		[Category("ShellBrowser")]
		[Browsable(false)]
		public   PathCollection   Directories {
			get {
				return notifier.Directories;
			}
		}
		public   bool   WatchDrives {
			get {
				return this.notifier.WatchDrives;
			}
			set {
				this.notifier.WatchDrives=value;
			}
		}
		internal   bool   AllDrivesWatched ()
		{
			return notifier.AllDrivesWatched;
		}
		internal   int   GetRegisteredCount ()
		{
			// A watch on all drives counts as one extra registration on top of the registered item
			// id lists.
			int   result=notifier.GetRegisteredItemIdLists(true).Count;
			if (notifier.AllDrivesWatched)
			++result;
			return result;
		}
		/// <summary>
		///  Occurs when an item in the file system is created, renamed or deleted.
		/// </summary>
		public   event   EventHandler<ChangeNotificationPidlEventArgs>   ChangePIDL;
		/// <summary>
		///  Occurs when an item in the file system is created, renamed or deleted.
		/// </summary>
		[Category("ShellBrowser")]
		public   event   EventHandler<ChangeNotificationEventArgs>   Change;
	}
	/// <summary>
	/// Represents the message window that gets registered for the shell change events.
	/// </summary>
	internal   sealed   class   ShellMessageWindow : NativeWindow {
		/// <summary>
		/// Shell change notifications arrive with this message number; any other message goes
		/// directly to the default processing.
		/// </summary>
		private   const   int   WM_SHNOTIFY=2011;
		/// <summary>
		/// Constructs a new ShellMessageWindow.
		/// </summary>
		public   ShellMessageWindow (ShellChangeNotifier   pOwner)    {
			owner=pOwner;
			// An empty CreateParams gives a hidden window that exists only to receive messages.
			CreateHandle(new CreateParams { Caption = "" });
		}
		private   ShellChangeNotifier   owner;
		private   bool   released;
		/// <summary>
		/// Passes Windows messages of interest from the process message queue to the shell change notifier.
		/// </summary>
		/// <param name="e">The generic system Windows message.</param>
		protected   override   void   WndProc (ref Message   e)    {
			// After Release no message reaches the owner or the default processing, including
			// messages sent while DestroyHandle is running.
			if (released)
			return;
			if (e.Msg==WM_SHNOTIFY)
			owner.HandleWindowMessage(ref e);
			base.WndProc(ref e);
		}
		/// <summary>
		///  Releases the handle associated with this window.
		/// </summary>
		public   void   Release ()    {
			// The flag is set before DestroyHandle, so messages sent during destruction are
			// ignored.
			released=true;
			if (OSVersion.IsWindows) DestroyHandle(); else ReleaseHandle();
		}
	}
}
