/*
 * Shell and Win32 helpers for drag-and-drop, text boxes and list views. The two file-group readers
 * turn a dragged descriptor block into an array of file names. ScrollWhenDragging throttles edge
 * scrolling through one static tick shared by all callers, and ScrollToEdge sends the scroll.
 * EnableAutoComplete builds shell autocomplete flags. ListViewHelpers sends header and item
 * messages to a native list view.
 */
namespace RenneBex
{
	using System;
	using System.Data;
	using System.Drawing;
	using System.Runtime.InteropServices;
	using System.Windows.Forms;
	using WindowNative;

	internal static partial class ShellHelpers
	{
		private const int ScrollMargin = 22;
		/// <summary>
		/// Tick of the last scroll attempt, shared by every control that calls ScrollWhenDragging,
		/// so the throttle is global.
		/// </summary>
		private static int lastScrollTick;

		/// <summary>
		/// Copies the stream to unmanaged memory and walks it as a count field followed by packed
		/// FILEDESCRIPTORW records, taking cFileName from each. Returns null when the format is
		/// absent, the bytes are shorter than the header struct, the count cannot fit, or anything
		/// throws. The finally frees the buffer on every exit, early returns included.
		/// </summary>
		public static string[] GetFileGroupNamesUnicode(System.Windows.Forms.IDataObject e)
		{
			string[] retValue = null;
			IntPtr data = IntPtr.Zero;
			try
			{
				System.IO.MemoryStream stream = (System.IO.MemoryStream)e.GetData("FileGroupDescriptorW");
				if (stream != null)
				{
					byte[] rawData = new byte[stream.Length];
					FILEGROUPDESCRIPTORW descriptor;
					int index;
					IntPtr ptr;
					stream.Read(rawData, 0, rawData.Length);
					stream.Close();
					if (rawData.Length < Marshal.SizeOf(typeof(FILEGROUPDESCRIPTORW)))
					{
						return null;
					}
					data = Marshal.AllocHGlobal(rawData.Length);
					Marshal.Copy(rawData, 0, data, rawData.Length);
					descriptor = (FILEGROUPDESCRIPTORW)Marshal.PtrToStructure(data, typeof(FILEGROUPDESCRIPTORW));
					// Rejects counts larger than the number of records the bytes after the count
					// can hold, so the loop never reads past the buffer. For example, the count
					// size plus two record sizes allows at most 2 items.
					if ((long)descriptor.cItems > (rawData.Length - (long)Marshal.SizeOf(descriptor.cItems)) / Marshal.SizeOf(typeof(FILEDESCRIPTORW)))
					{
						return null;
					}
					retValue = new string[(int)descriptor.cItems];
					// Records start right after the count field, not after the whole header
					// struct.
					ptr = (IntPtr)((long)data + Marshal.SizeOf(descriptor.cItems));
					for (index = 0; index < (long)descriptor.cItems; index++)
					{
						FILEDESCRIPTORW fd = (FILEDESCRIPTORW)Marshal.PtrToStructure(ptr, typeof(FILEDESCRIPTORW));
						retValue[index] = fd.cFileName;
						ptr = (IntPtr)((long)ptr + Marshal.SizeOf(fd));
					}
				}
				else
				{
					retValue = null;
				}
			}
			catch (Exception)
			{
				retValue = null;
			}
			finally
			{
				Marshal.FreeHGlobal(data);
			}
			return retValue;
		}

		/// <summary>
		/// Same walk as the Unicode reader, over the ANSI format and structs. An absent format is
		/// not tested first; the exception it causes is caught and yields null.
		/// </summary>
		public static string[] GetFileGroupNamesAnsi(System.Windows.Forms.IDataObject e)
		{
			string[] retValue = null;
			IntPtr data = IntPtr.Zero;
			try
			{
				System.IO.MemoryStream stream = (System.IO.MemoryStream)e.GetData("FileGroupDescriptor");
				byte[] rawData = new byte[stream.Length];
				FILEGROUPDESCRIPTORA descriptor;
				int index;
				IntPtr ptr;
				stream.Read(rawData, 0, rawData.Length);
				stream.Close();
				if (rawData.Length < Marshal.SizeOf(typeof(FILEGROUPDESCRIPTORA)))
				{
					return null;
				}
				data = Marshal.AllocHGlobal(rawData.Length);
				Marshal.Copy(rawData, 0, data, rawData.Length);
				descriptor = (FILEGROUPDESCRIPTORA)Marshal.PtrToStructure(data, typeof(FILEGROUPDESCRIPTORA));
				if ((long)descriptor.cItems > (rawData.Length - (long)Marshal.SizeOf(descriptor.cItems)) / Marshal.SizeOf(typeof(FILEDESCRIPTORA)))
				{
					return null;
				}
				retValue = new string[(int)descriptor.cItems];
				ptr = (IntPtr)((long)data + Marshal.SizeOf(descriptor.cItems));
				for (index = 0; index < (long)descriptor.cItems; index++)
				{
					FILEDESCRIPTORA fd = (FILEDESCRIPTORA)Marshal.PtrToStructure(ptr, typeof(FILEDESCRIPTORA));
					retValue[index] = fd.cFileName;
					ptr = (IntPtr)((long)ptr + Marshal.SizeOf(fd));
				}
			}
			catch (Exception)
			{
				retValue = null;
			}
			finally
			{
				Marshal.FreeHGlobal(data);
			}
			return retValue;
		}

		/// <summary>
		/// m adds file-system sources and p adds URL history and recent-URL sources; either one
		/// also enables Tab completion. For example, m alone gives FILESYSTEM, VIRTUAL_NAMESPACE
		/// and USETAB. With neither, suggestion and append are both forced off. Returns true only
		/// when SHAutoComplete returns 0.
		/// </summary>
		public static bool EnableAutoComplete(TextBox e, bool m, bool p)
		{
			SHACF acfSource = SHACF.SHACF_DEFAULT;
			if (m)
			{
				acfSource |= SHACF.SHACF_FILESYSTEM | SHACF.SHACF_VIRTUAL_NAMESPACE;
			}
			if (p)
			{
				acfSource |= SHACF.SHACF_URLHISTORY | SHACF.SHACF_URLMRU | SHACF.SHACF_VIRTUAL_NAMESPACE;
			}
			if (acfSource != SHACF.SHACF_DEFAULT)
			{
				acfSource |= SHACF.SHACF_USETAB;
			}
			else
			{
				acfSource = SHACF.SHACF_AUTOSUGGEST_FORCE_OFF | SHACF.SHACF_AUTOAPPEND_FORCE_OFF | SHACF.SHACF_FILESYSTEM | SHACF.SHACF_URLHISTORY | SHACF.SHACF_URLMRU | SHACF.SHACF_VIRTUAL_NAMESPACE;
			}

			if (ShellApi.NativeMethods.SHAutoComplete(e.Handle, acfSource) != 0)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Sends 276 for left and right and 277 for top and bottom, with wParam 0 toward the start
		/// edge and 1 toward the end. Top|Bottom and any other value send nothing.
		/// </summary>
		public static void ScrollToEdge(Control e, AnchorStyles m)
		{
			switch (m)
			{
				case AnchorStyles.Left:
					WindowNative.NativeMethods.SendMessage(e.Handle, 276, (IntPtr)0, IntPtr.Zero);
					break;
				case AnchorStyles.Top:
					WindowNative.NativeMethods.SendMessage(e.Handle, 277, (IntPtr)0, IntPtr.Zero);
					break;
				case AnchorStyles.Right:
					WindowNative.NativeMethods.SendMessage(e.Handle, 276, (IntPtr)1, IntPtr.Zero);
					break;
				case AnchorStyles.Bottom:
					WindowNative.NativeMethods.SendMessage(e.Handle, 277, (IntPtr)1, IntPtr.Zero);
					break;
				case AnchorStyles.Top | AnchorStyles.Bottom:
					break;
			}
		}

		/// <summary>
		/// Scrolls only when at least p milliseconds have passed since the last attempt, and resets
		/// the tick even if the point lies in no 22-pixel edge band. With p 100 and the last tick
		/// at 5000, a call at 5050 does nothing and one at 5100 can scroll. Near a corner, both
		/// axes scroll in one call. Returns true if any scroll was sent.
		/// </summary>
		public static bool ScrollWhenDragging(Control e, System.Drawing.Point m, int p)
		{
			bool retValue = false;
			if (Environment.TickCount >= (lastScrollTick + p))
			{
				lastScrollTick = Environment.TickCount;
				if (m.Y < 22)
				{
					ScrollToEdge(e, AnchorStyles.Top);
					retValue = true;
				}
				if (m.Y > e.ClientRectangle.Bottom - 22)
				{
					ScrollToEdge(e, AnchorStyles.Bottom);
					retValue = true;
				}
				if (m.X < 22)
				{
					ScrollToEdge(e, AnchorStyles.Left);
					retValue = true;
				}
				if (m.X > e.ClientRectangle.Right - 22)
				{
					ScrollToEdge(e, AnchorStyles.Right);
					retValue = true;
				}
			}
			return retValue;
		}

		internal static partial class DragDropNative
		{
			/// <summary>
			/// Returns the shell helper's result. A SystemException becomes false and is shown in a
			/// warning box only when m is true.
			/// </summary>
			internal static bool CreateDirectoryOrWarn(string e, bool m)
			{
				try
				{
					return ShellApiHelpers.CreateDirectory(e);
				}
				catch (SystemException se)
				{
					if (m)
					{
						MessageBox.Show(se.Message, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
					}
					return false;
				}
			}
		}
	}

	internal static class ListViewHelpers
	{
		/// <summary>
		/// Reads column m's current format first, with only HDI_FORMAT masked, so its other format
		/// bits survive. It then sets the arrow for p and clears the opposite one, or clears both
		/// for None. The null check runs before e.Handle is used.
		/// </summary>
		public static void SetSortIndicator(ListView e, int m, SortOrder p)
		{
			HDITEM hdrItem = new HDITEM();
			if (e == null)
			{
				throw new ArgumentNullException("listView");
			}
			IntPtr handle = WindowNative.NativeMethods.SendMessage(e.Handle, LVM.GetHeader, IntPtr.Zero, IntPtr.Zero);
			hdrItem.mask = HDIFLAGS.HDI_FORMAT;
			WindowNative.NativeMethods.SendMessage(handle, HDM.GetItem, new IntPtr(m), ref hdrItem);
			// Puts the header image on the right for every sort order, none included.
			hdrItem.fmt |= HDIFLAGS.HDF_BITMAP_ON_RIGHT;
			switch (p)
			{
				case SortOrder.Ascending:
					hdrItem.fmt |= HDIFLAGS.HDF_SORTUP;
					hdrItem.fmt &= ~HDIFLAGS.HDF_SORTDOWN;
					break;
				case SortOrder.Descending:
					hdrItem.fmt |= HDIFLAGS.HDF_SORTDOWN;
					hdrItem.fmt &= ~HDIFLAGS.HDF_SORTUP;
					break;
				default:
					hdrItem.fmt &= ~(HDIFLAGS.HDF_SORTUP | HDIFLAGS.HDF_SORTDOWN);
					break;
			}
			WindowNative.NativeMethods.SendMessage(handle, HDM.SetItem, new IntPtr(m), ref hdrItem);
		}

		/// <summary>
		/// Only the bits in mask are changed on the item at index; the others keep their values.
		/// </summary>
		internal static void SetItemState(IntPtr hwnd, int index, LVIS mask, LVIS state)
		{
			LVITEM item = new LVITEM();
			item.stateMask = (uint)mask;
			item.state = (uint)state;
			WindowNative.NativeMethods.SendMessage(hwnd, LVM.SetItemState, (IntPtr)index, ref item);
		}

		/// <summary>
		/// Returns the item's state bits limited to those in state.
		/// </summary>
		internal static int GetItemState(IntPtr hwnd, int index, LVIS state)
		{
			return unchecked((int)(IntPtr)WindowNative.NativeMethods.SendMessage(hwnd, LVM.GetItemState, (IntPtr)index, (IntPtr)(int)state));
		}

		internal static int GetItemCount(IntPtr hwnd)
		{
			return unchecked((int)(IntPtr)WindowNative.NativeMethods.SendMessage(hwnd, LVM.GetItemCount, IntPtr.Zero, IntPtr.Zero));
		}
	}
}
