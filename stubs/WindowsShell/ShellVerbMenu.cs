// Linux stand-in for the shell's context menu of file-system items (the IContextMenu/IContextMenu2 that
// IShellFolder.GetUIObjectOf gives): the verbs open, cut, copy, paste, delete, rename and newfolder, done on System.IO
// and the WinForms clipboard (FileDrop + "Preferred DropEffect").
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;

namespace RenneBex.LinuxShell
{
	internal sealed class ShellVerbMenu : IContextMenu, IContextMenu2
	{
		private const int S_OK = 0;
		private const int S_FALSE = 1;
		private const int E_NOTIMPL = unchecked((int)0x80004001);
		private const int E_INVALIDARG = unchecked((int)0x80070057);
		private const uint CMIC_MASK_UNICODE = 0x00004000;
		private const int DROPEFFECT_COPY = 1;
		private const int DROPEFFECT_MOVE = 2;
		private const int DROPEFFECT_LINK = 4;
		private const string PreferredDropEffect = "Preferred DropEffect";

		/// <summary>The verbs in menu order; a verb's command offset is its index.</summary>
		private static readonly string[] s_Verbs = { "open", "cut", "copy", "paste", "delete", "rename", "newfolder" };
		private static readonly string[] s_Texts = { "&Open", "Cu&t", "&Copy", "&Paste", "&Delete", "Rena&me", "New &folder" };
		/// <summary>Separators go between verbs of different groups.</summary>
		private static readonly int[] s_Groups = { 0, 1, 1, 2, 3, 3, 4 };
		private const int Open = 0, Cut = 1, Copy = 2, Paste = 3, Delete = 4, Rename = 5, NewFolder = 6;

		private readonly string m_Folder;
		private readonly string[] m_Items;

		/// <summary>The menu of the items of the folder; without items it is the menu of the folder's background.</summary>
		public ShellVerbMenu(string folderPath, string[] itemPaths)
		{
			m_Folder = folderPath;
			m_Items = itemPaths ?? new string[0];
		}

		/// <summary>The folder paste and newfolder work in: the background's folder or the one selected folder.</summary>
		private string TargetFolder
		{
			get
			{
				if (m_Items.Length == 0)
					return m_Folder;
				return m_Items.Length == 1 && Directory.Exists(m_Items[0]) ? m_Items[0] : null;
			}
		}

		private bool IsAvailable(int pOffset)
		{
			switch (pOffset)
			{
				case Paste:
					return TargetFolder != null && Clipboard.ContainsFileDropList();
				case NewFolder:
					return TargetFolder != null;
				default:
					return m_Items.Length > 0;
			}
		}

		public int QueryContextMenu(IntPtr hMenu, int indexMenu, int idCmdFirst, int idCmdLast, CMF uFlags)
		{
			int position = indexMenu, lastGroup = -1, count = 0;
			for (int offset = 0; offset < s_Verbs.Length && idCmdFirst + offset <= idCmdLast; offset++)
			{
				if (!IsAvailable(offset) || (offset == Rename && (uFlags & CMF.CMF_CANRENAME) == 0)
				    || ((uFlags & CMF.CMF_DEFAULTONLY) != 0 && offset != Open))
					continue;
				if (lastGroup >= 0 && lastGroup != s_Groups[offset])
					MenuTable.Insert(hMenu, position++, 0x0C00, IntPtr.Zero, string.Empty, false); // MF_BYPOSITION | MF_SEPARATOR
				MenuTable.Insert(hMenu, position++, 0x0400, new IntPtr(idCmdFirst + offset), s_Texts[offset], offset == Open); // MF_BYPOSITION
				lastGroup = s_Groups[offset];
				count = offset + 1;
			}
			return count;
		}

		public int InvokeCommand(ref CMINVOKECOMMANDINFOEX cmi)
		{
			bool unicode = (cmi.fMask & CMIC_MASK_UNICODE) != 0 && cmi.cbSize >= Marshal.SizeOf(typeof(CMINVOKECOMMANDINFOEX));
			IntPtr verb = unicode ? cmi.lpVerbW : cmi.lpVerb;
			int offset;
			// A verb pointer below 0x10000 is a command offset (MAKEINTRESOURCE), otherwise a string.
			if ((verb.ToInt64() >> 16) == 0)
				offset = verb.ToInt32();
			else
			{
				string name = unicode ? Marshal.PtrToStringUni(verb) : Marshal.PtrToStringAnsi(verb);
				offset = Array.FindIndex(s_Verbs, v => string.Equals(v, name, StringComparison.OrdinalIgnoreCase));
			}
			if (offset < 0 || offset >= s_Verbs.Length || !IsAvailable(offset))
				return E_INVALIDARG;
			try
			{
				return Run(offset);
			}
			catch (Exception ex)
			{
				return Marshal.GetHRForException(ex);
			}
		}

		public int GetCommandString(int idcmd, GCS uflags, int reserved, StringBuilder commandstring, int cch)
		{
			if (idcmd < 0 || idcmd >= s_Verbs.Length)
				return (uflags & ~GCS.UNICODE) == GCS.VALIDATEA ? S_FALSE : E_INVALIDARG;
			switch (uflags & ~GCS.UNICODE)
			{
				case GCS.VERBA:
					commandstring.Length = 0;
					commandstring.Append(s_Verbs[idcmd], 0, Math.Min(s_Verbs[idcmd].Length, Math.Max(cch - 1, 0)));
					return S_OK;
				case GCS.VALIDATEA:
					return S_OK;
				default:
					return E_NOTIMPL;
			}
		}

		void IContextMenu.GetCommandString(int idcmd, GCS uflags, int reserved, StringBuilder commandstring, int cch)
		{
			int hr = GetCommandString(idcmd, uflags, reserved, commandstring, cch);
			if (hr < 0)
				throw new COMException(null, hr);
		}

		/// <summary>The menu has no owner-drawn entries, so there is nothing to do.</summary>
		public int HandleMenuMsg(int uMsg, IntPtr wParam, IntPtr lParam)
		{
			return S_OK;
		}

		private int Run(int pOffset)
		{
			switch (pOffset)
			{
				case Open:
					// The desktop's opener starts the item's application (or the folder's file manager).
					foreach (string item in m_Items)
						Process.Start(new ProcessStartInfo("xdg-open", "\"" + item.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"") { UseShellExecute = false })?.Dispose();
					return S_OK;
				case Cut:
				case Copy:
					StringCollection files = new StringCollection();
					files.AddRange(m_Items);
					DataObject data = new DataObject();
					data.SetFileDropList(files);
					int effect = pOffset == Cut ? DROPEFFECT_MOVE : DROPEFFECT_COPY | DROPEFFECT_LINK;
					data.SetData(PreferredDropEffect, new MemoryStream(BitConverter.GetBytes(effect)));
					Clipboard.SetDataObject(data, true);
					return S_OK;
				case Paste:
					PasteInto(TargetFolder);
					return S_OK;
				case Delete:
					foreach (string item in m_Items)
					{
						// A link to a folder is removed itself, not the folder it points to.
						FileAttributes attributes = File.GetAttributes(item);
						if ((attributes & FileAttributes.Directory) != 0 && (attributes & FileAttributes.ReparsePoint) == 0)
							Directory.Delete(item, true);
						else
							File.Delete(item);
					}
					return S_OK;
				case NewFolder:
					string folder = Path.Combine(TargetFolder, "New folder");
					for (int i = 2; File.Exists(folder) || Directory.Exists(folder); i++)
						folder = Path.Combine(TargetFolder, "New folder (" + i + ")");
					Directory.CreateDirectory(folder);
					return S_OK;
				default:
					// Renaming needs the view that shows the item; the library starts its label edit itself
					// (RenameItemSelected), so the verb has no effect of its own here.
					return E_NOTIMPL;
			}
		}

		/// <summary>
		/// Copies, or after a cut moves, the clipboard's files into the folder; a name that is taken gets
		/// "name - Copy", "name - Copy (2)" ... as the shell does.
		/// </summary>
		private static void PasteInto(string pFolder)
		{
			StringCollection files = Clipboard.GetFileDropList();
			MemoryStream effect = Clipboard.GetData(PreferredDropEffect) as MemoryStream;
			bool move = effect != null && effect.Length >= 4 && (BitConverter.ToInt32(effect.ToArray(), 0) & DROPEFFECT_MOVE) != 0;
			Transfer(files.Cast<string>(), pFolder, move);
			// Cut files are on the clipboard once: after they were moved it is emptied.
			if (move)
				Clipboard.Clear();
		}

		/// <summary>Copies or moves the files and folders into the folder (a paste, or a drop on the folder).</summary>
		internal static void Transfer(IEnumerable<string> files, string pFolder, bool move)
		{
			string folder = Path.GetFullPath(pFolder).TrimEnd('/');
			foreach (string file in files)
			{
				string source = Path.GetFullPath(file).TrimEnd('/');
				bool isFolder = Directory.Exists(source);
				if (move && string.Equals(Path.GetDirectoryName(source), folder, StringComparison.Ordinal))
					continue;
				if (isFolder && (folder + "/").StartsWith(source + "/", StringComparison.Ordinal))
					throw new IOException("The destination folder is a subfolder of the source folder: " + source);
				string name = Path.GetFileName(source);
				string target = Path.Combine(folder, name);
				string stem = isFolder ? name : Path.GetFileNameWithoutExtension(name);
				string extension = isFolder ? string.Empty : Path.GetExtension(name);
				for (int i = 1; File.Exists(target) || Directory.Exists(target); i++)
					target = Path.Combine(folder, stem + (i == 1 ? " - Copy" : " - Copy (" + i + ")") + extension);
				if (!isFolder)
				{
					if (move)
						File.Move(source, target);
					else
						File.Copy(source, target);
					continue;
				}
				if (move)
				{
					try
					{
						Directory.Move(source, target);
						continue;
					}
					catch (IOException)
					{
						// Another file system: copied, then removed.
					}
				}
				CopyFolder(source, target);
				if (move)
					Directory.Delete(source, true);
			}
		}

		private static void CopyFolder(string pSource, string pTarget)
		{
			Directory.CreateDirectory(pTarget);
			foreach (string file in Directory.GetFiles(pSource))
				File.Copy(file, Path.Combine(pTarget, Path.GetFileName(file)));
			foreach (string folder in Directory.GetDirectories(pSource))
				CopyFolder(folder, Path.Combine(pTarget, Path.GetFileName(folder)));
		}
	}
}
