using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace RenneBex
{
	/// <summary>
	/// The SHChangeNotifyRegister engine behind <see cref="ShellChangeNotifier"/>: registers the watched
	/// folders for the message window, decodes the notifications that arrive there and raises them as the
	/// owner's ChangePIDL and Change events.
	/// </summary>
	/// <remarks>
	/// Watched are the item id lists added with AddItemIdList, the PIDL, the Directories and, with
	/// WatchDrives, the drives; when none of the first three is given, the whole namespace is watched.
	/// </remarks>
	internal sealed partial class Win32ShellChangeNotifier : IDisposable
	{
		/// <summary>Message number the notifications are posted with (see ShellMessageWindow).</summary>
		internal const int WM_SHNOTIFY = 2011;

		private const int SHCNRF_InterruptLevel = 0x0001;
		private const int SHCNRF_ShellLevel = 0x0002;
		private const int SHCNRF_NewDelivery = 0x8000;
		private const int SHCNE_ALLEVENTS = 0x7FFFFFFF;
		private const int SHCNE_DRIVEEVENTS = 0x00000020 | 0x00000040 | 0x00000080 | 0x00000100 | 0x00010000; // MEDIAINSERTED, MEDIAREMOVED, DRIVEREMOVED, DRIVEADD, DRIVEADDGUI
		private const uint SHCNF_IDLIST = 0x0000;
		private const uint SHCNF_PATHW = 0x0005;
		private const uint SHCNF_FLUSHNOWAIT = 0x3000;

		/// <summary>One folder watched with one SHChangeNotifyRegister id (0 while not registered).</summary>
		private sealed class Registration
		{
			public ItemIdList ItemIdList;
			public bool Recursive;
			public NotificationEvents Events;
			public uint Id;
			public bool Owned;
		}

		/// <summary>A decoded notification, kept while the events are postponed by BeginUpdate.</summary>
		private struct Notification
		{
			public NotificationEvents Event;
			public ItemIdList ItemIdList1;
			public ItemIdList ItemIdList2;
			public bool RaiseChange;
		}

		private readonly IntPtr m_hWnd;
		private readonly ShellChangeNotifier m_Owner;
		private readonly List<Registration> m_Items = new List<Registration>();
		private readonly List<Registration> m_Implicit = new List<Registration>();
		private readonly List<Notification> m_Postponed = new List<Notification>();
		private readonly PathCollection m_Directories = new PathCollection();
		private ItemIdList m_PIDL;
		private NotificationEvents m_EventFilter = (NotificationEvents)(long)SHCNE_ALLEVENTS;
		private bool m_Enabled;
		private bool m_Running;
		private bool m_Recursive = true;
		private bool m_WatchDrives;
		private bool m_Paused;
		private bool m_Disposed;
		private bool m_InClear;
		private uint m_DrivesId;
		private int m_UpdateCounter;

		public Win32ShellChangeNotifier(IntPtr hwnd, ShellChangeNotifier owner)
		{
			m_hWnd = hwnd;
			m_Owner = owner;
			m_Directories.Change += Directories_Change;
		}

		#region Properties

		public bool Enabled
		{
			get { return m_Enabled; }
			set
			{
				if (m_Enabled == value)
					return;
				m_Enabled = value;
				if (value)
					Start();
				else
					Stop();
			}
		}

		/// <summary>Used for the PIDL, the Directories and AddItemIdList without an explicit flag.</summary>
		public bool Recursive
		{
			get { return m_Recursive; }
			set
			{
				if (m_Recursive == value)
					return;
				m_Recursive = value;
				RestartIfRunning();
			}
		}

		/// <summary>The events that are reported; other events are dropped.</summary>
		public NotificationEvents EventFilter
		{
			get { return m_EventFilter; }
			set
			{
				if (m_EventFilter == value)
					return;
				m_EventFilter = value;
				RestartIfRunning();
			}
		}

		/// <summary>The folder watched besides the added item id lists; null for none.</summary>
		public ItemIdList PIDL
		{
			get { return m_PIDL; }
			set
			{
				// The same folder again keeps its registration (every enumeration of a list sets it).
				if (value != null && value.Equals(m_PIDL, ItemIdListComparison.AbsolutePath))
					return;
				m_PIDL = value;
				RestartIfRunning();
			}
		}

		/// <summary>File system folders to watch; a change of the collection re-registers them.</summary>
		public PathCollection Directories
		{
			get { return m_Directories; }
		}

		public bool WatchDrives
		{
			get { return m_WatchDrives; }
			set
			{
				if (value)
				{
					WatchAllDrives();
					return;
				}
				m_WatchDrives = false;
				DeregisterDrives();
			}
		}

		public bool AllDrivesWatched
		{
			get { return m_DrivesId != 0; }
		}

		#endregion

		#region Watch list

		public void AddItemIdList(ItemIdList pFolderIdList, bool pRecursive, NotificationEvents pEventFilter)
		{
			if (pFolderIdList == null || pFolderIdList.IsInvalid)
				return;
			foreach (Registration item in m_Items)
			{
				if (item.ItemIdList.Equals(pFolderIdList) && item.Recursive == pRecursive && item.Events == pEventFilter)
					return;
			}
			Registration registration = new Registration { ItemIdList = pFolderIdList, Recursive = pRecursive, Events = pEventFilter };
			m_Items.Add(registration);
			if (!m_Running)
				return;
			// The whole-namespace watch only stands in for an empty watch list.
			if (m_Items.Count == 1 && m_PIDL == null && m_Directories.Count == 0)
				Restart();
			else
				Register(registration);
		}

		/// <summary>
		/// Stops watching the item id list; with pIncludeChildren the item id lists below it are dropped as well.
		/// </summary>
		public void RemoveItemIdList(ItemIdList pFolderIdList, bool pIncludeChildren)
		{
			if (pFolderIdList == null)
				return;
			for (int i = m_Items.Count - 1; i >= 0; i--)
			{
				Registration item = m_Items[i];
				if (item.ItemIdList.Equals(pFolderIdList) || (pIncludeChildren && pFolderIdList.IsParentOf(item.ItemIdList)))
				{
					Deregister(item);
					m_Items.RemoveAt(i);
				}
			}
			if (m_Running && m_Items.Count == 0)
				Restart();
		}

		/// <summary>Drops the added item id lists and the Directories.</summary>
		public void Clear()
		{
			m_InClear = true;
			try
			{
				foreach (Registration item in m_Items)
					Deregister(item);
				m_Items.Clear();
				m_Directories.Clear();
			}
			finally
			{
				m_InClear = false;
			}
			RestartIfRunning();
		}

		/// <summary>
		/// The watched item id lists: with pRegisteredOnly those currently registered with the shell (the
		/// drives watch not counted), otherwise all that were added with AddItemIdList.
		/// </summary>
		public List<ItemIdList> GetRegisteredItemIdLists(bool pRegisteredOnly)
		{
			List<ItemIdList> result = new List<ItemIdList>();
			foreach (Registration item in m_Items)
			{
				if (!pRegisteredOnly || item.Id != 0)
					result.Add(item.ItemIdList);
			}
			if (pRegisteredOnly)
			{
				foreach (Registration item in m_Implicit)
				{
					if (item.Id != 0)
						result.Add(item.ItemIdList);
				}
			}
			return result;
		}

		/// <summary>Watches drive and media arrival and removal on all drives.</summary>
		public void WatchAllDrives()
		{
			m_WatchDrives = true;
			if (!m_Running || m_DrivesId != 0)
				return;
			ItemIdList drives = ItemIdList.GetForSpecialFolder(ShellFolder.Drives);
			if (drives == null || drives.IsInvalid)
				return;
			m_DrivesId = RegisterCore(drives.Handle, false, SHCNE_DRIVEEVENTS);
		}

		#endregion

		#region Start / Stop

		public void Start()
		{
			if (m_Running || m_Disposed || m_hWnd == IntPtr.Zero)
				return;
			m_Running = true;
			foreach (Registration item in m_Items)
				Register(item);
			if (m_PIDL != null && !m_PIDL.IsInvalid)
				AddImplicit(m_PIDL, false, m_Recursive);
			foreach (string directory in m_Directories)
			{
				ItemIdList idl = new ItemIdList(directory);
				if (idl.IsInvalid)
					idl.Dispose();
				else
					AddImplicit(idl, true, m_Recursive);
			}
			if (m_Items.Count == 0 && m_Implicit.Count == 0)
				AddImplicit(ItemIdList.GetForSpecialFolder(ShellFolder.Desktop), false, true);
			if (m_WatchDrives)
				WatchAllDrives();
		}

		public void Stop()
		{
			if (!m_Running)
				return;
			m_Running = false;
			foreach (Registration item in m_Items)
				Deregister(item);
			foreach (Registration item in m_Implicit)
			{
				Deregister(item);
				if (item.Owned)
					item.ItemIdList.Dispose();
			}
			m_Implicit.Clear();
			DeregisterDrives();
		}

		public void Restart()
		{
			Stop();
			if (m_Enabled)
				Start();
		}

		private void RestartIfRunning()
		{
			if (m_Running)
				Restart();
		}

		private void Directories_Change(object sender, EventArgs e)
		{
			if (!m_InClear)
				RestartIfRunning();
		}

		/// <summary>Notifications that arrive while paused are dropped.</summary>
		public void Pause()
		{
			m_Paused = true;
		}

		public void Resume()
		{
			m_Paused = false;
		}

		public bool IsPaused()
		{
			return m_Paused;
		}

		/// <summary>Postpones the events until the matching EndUpdate; no effect while not enabled.</summary>
		public void BeginUpdate()
		{
			if (m_Enabled)
				m_UpdateCounter++;
		}

		public void EndUpdate()
		{
			if (m_UpdateCounter == 0)
				return;
			if (--m_UpdateCounter > 0)
				return;
			Notification[] postponed = m_Postponed.ToArray();
			m_Postponed.Clear();
			foreach (Notification notification in postponed)
				Raise(notification);
		}

		public bool IsUpdating()
		{
			return m_UpdateCounter > 0;
		}

		#endregion

		#region Registration

		private void AddImplicit(ItemIdList pItemIdList, bool pOwned, bool pRecursive)
		{
			if (pItemIdList == null)
				return;
			Registration registration = new Registration { ItemIdList = pItemIdList, Recursive = pRecursive, Events = m_EventFilter, Owned = pOwned };
			m_Implicit.Add(registration);
			Register(registration);
		}

		private void Register(Registration pRegistration)
		{
			if (pRegistration.Id != 0 || pRegistration.ItemIdList.IsInvalid)
				return;
			pRegistration.Id = RegisterCore(pRegistration.ItemIdList.Handle, pRegistration.Recursive, (int)((long)pRegistration.Events & SHCNE_ALLEVENTS));
		}

		private uint RegisterCore(IntPtr pidl, bool recursive, int events)
		{
			if (m_hWnd == IntPtr.Zero || events == 0)
				return 0;
			SHChangeNotifyEntry[] entries = { new SHChangeNotifyEntry { pidl = pidl, fRecursive = recursive } };
			return SHChangeNotifyRegister(m_hWnd, SHCNRF_InterruptLevel | SHCNRF_ShellLevel | SHCNRF_NewDelivery, events, WM_SHNOTIFY, 1, entries);
		}

		private static void Deregister(Registration pRegistration)
		{
			if (pRegistration.Id == 0)
				return;
			SHChangeNotifyDeregister(pRegistration.Id);
			pRegistration.Id = 0;
		}

		private void DeregisterDrives()
		{
			if (m_DrivesId == 0)
				return;
			SHChangeNotifyDeregister(m_DrivesId);
			m_DrivesId = 0;
		}

		#endregion

		#region Messages

		/// <summary>
		/// Decodes a notification message (wParam: shared memory handle, lParam: process id) and raises it
		/// on the owner: always ChangePIDL, and Change with the paths when pRaiseChange is set.
		/// </summary>
		public void HandleMessage(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, bool pRaiseChange)
		{
			if (msg != WM_SHNOTIFY || m_Disposed)
				return;
			IntPtr pidls;
			int eventId;
			IntPtr hLock = SHChangeNotification_Lock(wParam, unchecked((uint)lParam.ToInt64()), out pidls, out eventId);
			if (hLock == IntPtr.Zero)
				return;
			Notification notification = new Notification { RaiseChange = pRaiseChange };
			try
			{
				if (m_Paused || !m_Running)
					return;
				notification.Event = (NotificationEvents)(long)(eventId & SHCNE_ALLEVENTS);
				if (((long)notification.Event & (long)m_EventFilter) == 0)
					return;
				// The id lists belong to the shared memory block, so copies are kept.
				if (pidls != IntPtr.Zero)
				{
					IntPtr pidl1 = Marshal.ReadIntPtr(pidls);
					IntPtr pidl2 = Marshal.ReadIntPtr(pidls, IntPtr.Size);
					if (pidl1 != IntPtr.Zero)
						notification.ItemIdList1 = new ItemIdList(ItemIdList.CopyItemIdList(pidl1));
					if (pidl2 != IntPtr.Zero)
						notification.ItemIdList2 = new ItemIdList(ItemIdList.CopyItemIdList(pidl2));
				}
			}
			finally
			{
				SHChangeNotification_Unlock(hLock);
			}
			if (m_UpdateCounter > 0)
				m_Postponed.Add(notification);
			else
				Raise(notification);
		}

		private void Raise(Notification pNotification)
		{
			m_Owner.OnChangePIDL(pNotification.Event, pNotification.ItemIdList1, pNotification.ItemIdList2);
			if (pNotification.RaiseChange)
			{
				m_Owner.OnChange(pNotification.Event,
					pNotification.ItemIdList1 == null ? null : pNotification.ItemIdList1.Path,
					pNotification.ItemIdList2 == null ? null : pNotification.ItemIdList2.Path);
			}
		}

		#endregion

		#region SendChangeNotify

		/// <summary>Tells the shell and all watchers that an event occurred for the path.</summary>
		public static void SendChangeNotify(NotificationEvents p_Event, string p_Path)
		{
			SendChangeNotify(p_Event, p_Path, null);
		}

		public static void SendChangeNotify(NotificationEvents p_Event, string p_Path1, string p_Path2)
		{
			SHChangeNotify((int)((long)p_Event & SHCNE_ALLEVENTS), SHCNF_PATHW | SHCNF_FLUSHNOWAIT, p_Path1, p_Path2);
		}

		public static void SendChangeNotify(NotificationEvents p_Event, ItemIdList p_abID1, ItemIdList p_abID2)
		{
			SHChangeNotify((int)((long)p_Event & SHCNE_ALLEVENTS), SHCNF_IDLIST | SHCNF_FLUSHNOWAIT,
				p_abID1 == null ? IntPtr.Zero : p_abID1.Handle,
				p_abID2 == null ? IntPtr.Zero : p_abID2.Handle);
		}

		#endregion

		public void Dispose()
		{
			if (m_Disposed)
				return;
			Stop();
			m_Disposed = true;
			m_Directories.Change -= Directories_Change;
			m_Postponed.Clear();
		}
	}
}
