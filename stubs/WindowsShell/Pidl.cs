// Linux stand-in for the Windows shell's item id lists (PIDLs): the id list format of the managed shell namespace
// in stubs/WindowsShell and the conversions between id lists and file system paths.
//
// An id list is a COM task memory block of SHITEMIDs ending in two zero bytes. Each SHITEMID here is: its size
// (16 bits), its kind (1 byte), one zero byte, then its name in UTF-16 with a terminating zero character.
// The namespace: the desktop root (the empty id list) holds Home (name: the home folder's path) and Computer;
// Computer holds the mount roots of the machine (kind Drive, name: the mount root); Home, the drives and every
// file system folder hold their entries (kind Entry, name: the file name).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace RenneBex.LinuxShell
{
	/// <summary>One SHITEMID of an id list.</summary>
	internal struct PidlItem
	{
		public byte Kind;
		public string Name;

		public PidlItem(byte kind, string name)
		{
			Kind = kind;
			Name = name;
		}
	}

	internal static class Pidl
	{
		internal const byte Home = 1, Computer = 2, Drive = 3, Entry = 4;

		private static readonly object s_DrivesLock = new object();
		private static string[] s_Drives;
		private static DateTime s_DrivesRead;

		/// <summary>The absolute id list of a file system path (the path need not exist), or zero for a relative path.</summary>
		public static IntPtr FromPath(string fullPath)
		{
			List<PidlItem> items = ItemsOf(fullPath);
			return items == null ? IntPtr.Zero : Write(items);
		}

		/// <summary>The file system path of an absolute id list, or null for a virtual item (desktop root, Computer).</summary>
		public static string ToPath(IntPtr absolutePidl)
		{
			return ToPath(Read(absolutePidl));
		}

		/// <summary>A new id list of the items of <paramref name="parent"/> followed by those of <paramref name="relative"/>.</summary>
		public static IntPtr Combine(IntPtr parent, IntPtr relative)
		{
			List<PidlItem> items = Read(parent);
			items.AddRange(Read(relative));
			return Write(items);
		}

		/// <summary>Points into the block at the last SHITEMID (at the terminator for the empty id list).</summary>
		public static IntPtr Last(IntPtr pidl)
		{
			IntPtr last = pidl;
			for (IntPtr item = pidl; item != IntPtr.Zero && Marshal.ReadInt16(item) != 0; item += (ushort)Marshal.ReadInt16(item))
				last = item;
			return last;
		}

		/// <summary>The size in bytes of the SHITEMIDs of the id list, without the two terminating zero bytes.</summary>
		public static int Size(IntPtr pidl)
		{
			int size = 0;
			for (IntPtr item = pidl; item != IntPtr.Zero && Marshal.ReadInt16(item) != 0; item += (ushort)Marshal.ReadInt16(item))
				size += (ushort)Marshal.ReadInt16(item);
			return size;
		}

		internal static List<PidlItem> Read(IntPtr pidl)
		{
			List<PidlItem> items = new List<PidlItem>();
			for (IntPtr item = pidl; item != IntPtr.Zero && Marshal.ReadInt16(item) != 0; item += (ushort)Marshal.ReadInt16(item))
				items.Add(new PidlItem(Marshal.ReadByte(item, 2), Marshal.PtrToStringUni(item + 4)));
			return items;
		}

		internal static IntPtr Write(IEnumerable<PidlItem> items)
		{
			List<byte> bytes = new List<byte>();
			foreach (PidlItem item in items)
			{
				bytes.AddRange(BitConverter.GetBytes((ushort)(6 + 2 * item.Name.Length)));
				bytes.Add(item.Kind);
				bytes.Add(0);
				bytes.AddRange(System.Text.Encoding.Unicode.GetBytes(item.Name + "\0"));
			}
			bytes.Add(0);
			bytes.Add(0);
			IntPtr pidl = Marshal.AllocCoTaskMem(bytes.Count);
			Marshal.Copy(bytes.ToArray(), 0, pidl, bytes.Count);
			return pidl;
		}

		/// <summary>The path of the items of an absolute id list; null for the root and Computer.</summary>
		internal static string ToPath(IList<PidlItem> items)
		{
			string path = null;
			foreach (PidlItem item in items)
				path = item.Kind == Entry ? (path == null ? null : Path.Combine(path, item.Name)) : item.Kind == Computer ? null : item.Name;
			return path;
		}

		/// <summary>
		/// The items of a rooted path below Computer: the longest mount root that holds it, then one item per
		/// further segment. Null for a path that is not rooted.
		/// </summary>
		internal static List<PidlItem> ItemsOf(string fullPath)
		{
			if (string.IsNullOrEmpty(fullPath) || fullPath[0] != '/')
				return null;
			string[] segments = Path.GetFullPath(fullPath).Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
			string normal = "/" + string.Join("/", segments);
			string root = Drives().Where(drive => drive == "/" || normal == drive || normal.StartsWith(drive + "/", StringComparison.Ordinal))
				.OrderByDescending(drive => drive.Length).FirstOrDefault() ?? "/";
			List<PidlItem> items = new List<PidlItem> { new PidlItem(Computer, string.Empty), new PidlItem(Drive, root) };
			foreach (string segment in segments.Skip(root == "/" ? 0 : root.Split('/').Length - 1))
				items.Add(new PidlItem(Entry, segment));
			return items;
		}

		/// <summary>The roots of the mounted drives that are ready ("/" at least); read again after a few seconds.</summary>
		internal static string[] Drives()
		{
			lock (s_DrivesLock)
			{
				if (s_Drives == null || DateTime.UtcNow - s_DrivesRead > TimeSpan.FromSeconds(5))
				{
					s_Drives = DriveInfo.GetDrives().Where(drive => drive.IsReady).Select(drive => drive.RootDirectory.FullName.TrimEnd('/'))
						.Select(root => root.Length == 0 ? "/" : root).Union(new[] { "/" }).OrderBy(root => root, StringComparer.Ordinal).ToArray();
					s_DrivesRead = DateTime.UtcNow;
				}
				return s_Drives;
			}
		}
	}
}
