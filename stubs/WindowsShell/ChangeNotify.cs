// Linux stand-in for the shell's change notification (SHChangeNotifyRegister, SHChangeNotifyDeregister,
// SHChangeNotification_Lock/_Unlock, SHChangeNotify): each registration watches its folder with FileSystemWatcher and
// delivers every event as the registered message to its window (wParam: the notification, lParam: the process id).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

namespace RenneBex.LinuxShell
{
	internal static class ChangeNotify
	{
		private const int SHCNE_RENAMEITEM = 0x00000001;
		private const int SHCNE_CREATE = 0x00000002;
		private const int SHCNE_DELETE = 0x00000004;
		private const int SHCNE_MKDIR = 0x00000008;
		private const int SHCNE_RMDIR = 0x00000010;
		private const int SHCNE_UPDATEITEM = 0x00002000;
		private const int SHCNE_RENAMEFOLDER = 0x00020000;
		private const uint SHCNF_TYPE = 0x00FF;
		private const uint SHCNF_IDLIST = 0x0000;
		private const NotifyFilters FileFilters = NotifyFilters.FileName | NotifyFilters.LastWrite | NotifyFilters.Size;

		private sealed class Registration
		{
			public IntPtr Hwnd;
			public int Events;
			public int Message;
			public string Path;
			public bool Recursive;
			public SynchronizationContext Context;
			public readonly List<FileSystemWatcher> Watchers = new List<FileSystemWatcher>();
		}

		private static readonly Dictionary<uint, Registration> s_Registrations = new Dictionary<uint, Registration>();
		/// <summary>Notifications delivered and not yet unlocked (their blocks are freed by Unlock).</summary>
		private static readonly HashSet<IntPtr> s_Pending = new HashSet<IntPtr>();
		private static readonly IntPtr s_ProcessId = new IntPtr(Process.GetCurrentProcess().Id);
		/// <summary>
		/// Folders enumerated below a recursive registration that no watcher follows as a whole (a virtual folder, or
		/// "/" watched one level deep), each watched one level deep for every such registration (see Extends).
		/// </summary>
		private static readonly Dictionary<string, FileSystemWatcher[]> s_Enumerated = new Dictionary<string, FileSystemWatcher[]>();
		private static uint s_LastId;

		/// <summary>
		/// Registers the window for the events of the first entry's folder (its children, and with fRecursive
		/// the whole tree). A virtual folder (desktop root, Computer) gets no watcher, only SHChangeNotify's events and
		/// with fRecursive those of the folders enumerated below it (see Enumerated).
		/// </summary>
		public static uint Register(IntPtr hwnd, int fEvents, uint wMsg, int cEntries, SHChangeNotifyEntry[] pshcne)
		{
			if (hwnd == IntPtr.Zero || cEntries < 1 || pshcne == null || pshcne.Length == 0)
				return 0;
			Registration registration = new Registration
			{
				Hwnd = hwnd,
				Events = fEvents,
				Message = (int)wMsg,
				Path = Pidl.ToPath(pshcne[0].pidl),
				Recursive = pshcne[0].fRecursive,
				Context = SynchronizationContext.Current as WindowsFormsSynchronizationContext ?? new WindowsFormsSynchronizationContext(),
			};
			if (registration.Path != null && Directory.Exists(registration.Path))
			{
				// Files and folders are watched apart, so a deleted item is known to be a file or a folder.
				Watch(registration, FileFilters, false);
				Watch(registration, NotifyFilters.DirectoryName, true);
			}
			lock (s_Registrations)
			{
				s_Registrations.Add(++s_LastId, registration);
				return s_LastId;
			}
		}

		private static void Watch(Registration pRegistration, NotifyFilters pFilter, bool pFolders)
		{
			pRegistration.Watchers.Add(Watch(pRegistration.Path, pRegistration.Recursive, pFilter, pFolders, (pEvent, pPath1, pPath2) => Post(pRegistration, pEvent, pPath1, pPath2)));
		}

		private static FileSystemWatcher Watch(string pPath, bool pRecursive, NotifyFilters pFilter, bool pFolders, Action<int, string, string> pPost)
		{
			FileSystemWatcher watcher = new FileSystemWatcher(pPath) { NotifyFilter = pFilter, IncludeSubdirectories = pRecursive };
			watcher.Created += (sender, e) => pPost(pFolders ? SHCNE_MKDIR : SHCNE_CREATE, e.FullPath, null);
			watcher.Deleted += (sender, e) => pPost(pFolders ? SHCNE_RMDIR : SHCNE_DELETE, e.FullPath, null);
			watcher.Changed += (sender, e) => pPost(SHCNE_UPDATEITEM, e.FullPath, null);
			watcher.Renamed += (sender, e) => pPost(pFolders ? SHCNE_RENAMEFOLDER : SHCNE_RENAMEITEM, e.OldFullPath, e.FullPath);
			try
			{
				watcher.EnableRaisingEvents = true;
			}
			catch (Exception)
			{
				// A tree that can't be watched as a whole (e.g. "/" with /proc) is watched one level deep, and the folders
				// enumerated below it one by one (see Enumerated).
				watcher.IncludeSubdirectories = false;
				watcher.EnableRaisingEvents = true;
			}
			return watcher;
		}

		/// <summary>The enumeration of a file system folder watches it (again) when a registration extends to it.</summary>
		public static void Enumerated(string pPath)
		{
			FileSystemWatcher[] watchers;
			lock (s_Registrations)
			{
				if (s_Enumerated.TryGetValue(pPath, out watchers))
					s_Enumerated.Remove(pPath);
				Action<int, string, string> post = (pEvent, pPath1, pPath2) => PostExtended(pPath, pEvent, pPath1, pPath2);
				if (s_Registrations.Values.Any(registration => Extends(registration, pPath)))
					s_Enumerated.Add(pPath, new[] { Watch(pPath, false, FileFilters, false, post), Watch(pPath, false, NotifyFilters.DirectoryName, true, post) });
			}
			if (watchers != null)
				Array.ForEach(watchers, watcher => watcher.Dispose());
		}

		/// <summary>A recursive registration extends to a folder below it that its own watchers don't follow.</summary>
		private static bool Extends(Registration pRegistration, string pFolder)
		{
			if (!pRegistration.Recursive || !Covers(pRegistration, pFolder))
				return false;
			return pRegistration.Path == null || pRegistration.Watchers.Count > 0 && !pRegistration.Watchers[0].IncludeSubdirectories
				&& pFolder.TrimEnd('/') != pRegistration.Path.TrimEnd('/');
		}

		private static void PostExtended(string pFolder, int pEvent, string pPath1, string pPath2)
		{
			List<Registration> registrations;
			lock (s_Registrations)
				registrations = s_Registrations.Values.Where(registration => Extends(registration, pFolder)).ToList();
			foreach (Registration registration in registrations)
				Post(registration, pEvent, pPath1, pPath2);
		}

		public static bool Deregister(uint ulID)
		{
			Registration registration;
			lock (s_Registrations)
			{
				if (!s_Registrations.TryGetValue(ulID, out registration))
					return false;
				s_Registrations.Remove(ulID);
			}
			foreach (FileSystemWatcher watcher in registration.Watchers)
				watcher.Dispose();
			return true;
		}

		/// <summary>The item id lists arrive as paths from the watchers: they are made on the window's thread.</summary>
		private static void Post(Registration pRegistration, int pEvent, string pPath1, string pPath2)
		{
			if ((pRegistration.Events & pEvent) == 0)
				return;
			pRegistration.Context.Post(delegate
			{
				Deliver(pRegistration, pEvent, Pidl.FromPath(pPath1), pPath2 == null ? IntPtr.Zero : Pidl.FromPath(pPath2));
			}, null);
		}

		/// <summary>
		/// Sends the notification (a block of the two item id lists and the event) to the window, which
		/// reads it with Lock and frees it with Unlock; a notification the window did not unlock is freed here.
		/// </summary>
		private static void Deliver(Registration pRegistration, int pEvent, IntPtr pPidl1, IntPtr pPidl2)
		{
			lock (s_Registrations)
			{
				if (!s_Registrations.ContainsValue(pRegistration))
				{
					Free(pPidl1, pPidl2);
					return;
				}
			}
			IntPtr block = Marshal.AllocHGlobal(3 * IntPtr.Size);
			Marshal.WriteIntPtr(block, pPidl1);
			Marshal.WriteIntPtr(block, IntPtr.Size, pPidl2);
			Marshal.WriteIntPtr(block, 2 * IntPtr.Size, new IntPtr(pEvent));
			lock (s_Pending)
				s_Pending.Add(block);
			try
			{
				WindowMessages.Send(pRegistration.Hwnd, pRegistration.Message, block, s_ProcessId);
			}
			finally
			{
				Unlock(block);
			}
		}

		public static IntPtr Lock(IntPtr hChange, out IntPtr pppidl, out int plEvent)
		{
			pppidl = IntPtr.Zero;
			plEvent = 0;
			lock (s_Pending)
			{
				if (!s_Pending.Contains(hChange))
					return IntPtr.Zero;
			}
			pppidl = hChange;
			plEvent = Marshal.ReadIntPtr(hChange, 2 * IntPtr.Size).ToInt32();
			return hChange;
		}

		public static bool Unlock(IntPtr hLock)
		{
			lock (s_Pending)
			{
				if (!s_Pending.Remove(hLock))
					return false;
			}
			Free(Marshal.ReadIntPtr(hLock), Marshal.ReadIntPtr(hLock, IntPtr.Size));
			Marshal.FreeHGlobal(hLock);
			return true;
		}

		private static void Free(IntPtr pPidl1, IntPtr pPidl2)
		{
			if (pPidl1 != IntPtr.Zero)
				Marshal.FreeCoTaskMem(pPidl1);
			if (pPidl2 != IntPtr.Zero)
				Marshal.FreeCoTaskMem(pPidl2);
		}

		/// <summary>
		/// Tells every registration that covers one of the items about the event. dwItem1/dwItem2 are item id
		/// lists (SHCNF_IDLIST) or paths (SHCNF_PATHW); registrations of virtual folders cover every item.
		/// </summary>
		public static void Notify(int wEventId, uint uFlags, IntPtr dwItem1, IntPtr dwItem2)
		{
			bool idList = (uFlags & SHCNF_TYPE) == SHCNF_IDLIST;
			string path1 = dwItem1 == IntPtr.Zero ? null : idList ? Pidl.ToPath(dwItem1) : Marshal.PtrToStringUni(dwItem1);
			string path2 = dwItem2 == IntPtr.Zero ? null : idList ? Pidl.ToPath(dwItem2) : Marshal.PtrToStringUni(dwItem2);
			List<Registration> registrations;
			lock (s_Registrations)
				registrations = new List<Registration>(s_Registrations.Values);
			foreach (Registration registration in registrations)
			{
				if ((registration.Events & wEventId) == 0 || !(Covers(registration, path1) || Covers(registration, path2)))
					continue;
				IntPtr pidl1 = dwItem1 == IntPtr.Zero ? IntPtr.Zero : idList ? Clone(dwItem1) : Pidl.FromPath(path1);
				IntPtr pidl2 = dwItem2 == IntPtr.Zero ? IntPtr.Zero : idList ? Clone(dwItem2) : Pidl.FromPath(path2);
				registration.Context.Post(delegate { Deliver(registration, wEventId, pidl1, pidl2); }, null);
			}
		}

		private static bool Covers(Registration pRegistration, string pPath)
		{
			if (pRegistration.Path == null)
				return true;
			if (pPath == null)
				return false;
			string folder = pRegistration.Path.TrimEnd('/') + "/";
			pPath = pPath.TrimEnd('/');
			if (pPath + "/" == folder)
				return true;
			if (!pPath.StartsWith(folder, StringComparison.Ordinal))
				return false;
			return pRegistration.Recursive || pPath.IndexOf('/', folder.Length) < 0;
		}

		/// <summary>A copy of the item id list, with a terminator after the size Pidl.Size tells.</summary>
		private static IntPtr Clone(IntPtr pPidl)
		{
			byte[] bytes = new byte[Pidl.Size(pPidl) + 2];
			Marshal.Copy(pPidl, bytes, 0, bytes.Length - 2);
			IntPtr copy = Marshal.AllocCoTaskMem(bytes.Length);
			Marshal.Copy(bytes, 0, copy, bytes.Length);
			return copy;
		}
	}
}
