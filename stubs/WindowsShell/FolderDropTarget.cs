// Linux stand-in for the drop target (IDropTarget) the shell gives for a file system folder through
// IShellFolder.GetUIObjectOf: the files of a dropped FileDrop are copied or moved into the folder on System.IO.
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using static RenneBex.LinuxShell.ShellItems;

namespace RenneBex.LinuxShell
{
	internal sealed class FolderDropTarget : IDragDropTarget
	{
		private const int MK_SHIFT = 0x0004, MK_CONTROL = 0x0008;

		private readonly string m_Folder;
		private string[] m_Files;

		internal FolderDropTarget(string folder)
		{
			m_Folder = Path.GetFullPath(folder).TrimEnd('/');
		}

		private static string[] Files(System.Runtime.InteropServices.ComTypes.IDataObject data)
		{
			return (data as IDataObject)?.GetData(DataFormats.FileDrop) as string[];
		}

		/// <summary>
		/// As the shell chooses: Control copies, Shift moves, both link (not offered here); without keys a drop on the
		/// same volume moves and else copies, as far as the source allows. Nothing is dropped onto the folder the files
		/// are moved from, nor a folder into itself.
		/// </summary>
		private DragDropEffects Effect(int keyState, DragDropEffects allowed)
		{
			if (m_Files == null || m_Files.Length == 0)
				return DragDropEffects.None;
			string[] sources = m_Files.Select(file => Path.GetFullPath(file).TrimEnd('/')).ToArray();
			if (sources.Any(source => (m_Folder + "/").StartsWith(source + "/", StringComparison.Ordinal)))
				return DragDropEffects.None;
			DragDropEffects effect;
			if ((keyState & (MK_CONTROL | MK_SHIFT)) == MK_CONTROL)
				effect = DragDropEffects.Copy;
			else if ((keyState & (MK_CONTROL | MK_SHIFT)) == MK_SHIFT)
				effect = DragDropEffects.Move;
			else if ((keyState & (MK_CONTROL | MK_SHIFT)) != 0)
				effect = DragDropEffects.None;
			else
				effect = (allowed & DragDropEffects.Move) != 0 && sources.All(source => Path.GetPathRoot(source) == Path.GetPathRoot(m_Folder))
					? DragDropEffects.Move : DragDropEffects.Copy;
			if ((allowed & effect) == 0)
				effect = allowed & (DragDropEffects.Copy | DragDropEffects.Move);
			if (effect == (DragDropEffects.Copy | DragDropEffects.Move))
				effect = DragDropEffects.Copy;
			if (effect == DragDropEffects.Move && sources.All(source => Path.GetDirectoryName(source) == m_Folder))
				return DragDropEffects.None;
			return effect;
		}

		public int DragEnter(System.Runtime.InteropServices.ComTypes.IDataObject pDataObj, int grfKeyState, POINTL pt, ref DragDropEffects pdwEffect)
		{
			m_Files = Files(pDataObj);
			pdwEffect = Effect(grfKeyState, pdwEffect);
			return S_OK;
		}

		public int DragOver(int grfKeyState, POINTL pt, ref DragDropEffects pdwEffect)
		{
			pdwEffect = Effect(grfKeyState, pdwEffect);
			return S_OK;
		}

		public int DragLeave()
		{
			m_Files = null;
			return S_OK;
		}

		/// <summary>Copies or moves the dropped files into the folder; the effect tells which was done.</summary>
		public int Drop(System.Runtime.InteropServices.ComTypes.IDataObject pDataObj, int grfKeyState, POINTL pt, ref DragDropEffects pdwEffect)
		{
			m_Files = Files(pDataObj);
			pdwEffect = Effect(grfKeyState, pdwEffect);
			try
			{
				if (pdwEffect != DragDropEffects.None)
					ShellVerbMenu.Transfer(m_Files, m_Folder, pdwEffect == DragDropEffects.Move);
				return S_OK;
			}
			catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
			{
				pdwEffect = DragDropEffects.None;
				return ex.HResult < 0 ? ex.HResult : E_FAIL;
			}
			finally
			{
				m_Files = null;
			}
		}
	}
}
