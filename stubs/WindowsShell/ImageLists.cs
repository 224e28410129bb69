// Linux stand-in for the Windows shell's system image lists (SHGetImageList, the lists SHGetFileInfo indexes into):
// a managed table of one list per shell icon size, each holding the same icons at the same, stable indexes, drawn
// with System.Drawing. Handles of these lists are used by SystemImageList and NativeImageList.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Runtime.InteropServices;

namespace RenneBex.LinuxShell
{
	internal static class ImageLists
	{
		/// <summary>The icons, by their index in every list.</summary>
		internal const int File = 0, Folder = 1, FolderOpen = 2, Drive = 3, Computer = 4, Desktop = 5, Home = 6;
		private const int IconCount = 7;

		/// <summary>The lists by SHIL_* value: SHIL_LARGE, SHIL_SMALL, SHIL_EXTRALARGE, SHIL_SYSSMALL, SHIL_JUMBO.</summary>
		internal const int SHIL_LARGE = 0, SHIL_SMALL = 1;
		private static readonly int[] s_Sizes = { 32, 16, 48, 16, 256 };
		private static readonly IntPtr[] s_Handles = new IntPtr[s_Sizes.Length];
		private static readonly int[] s_BackColors = new int[s_Sizes.Length];
		private static readonly Dictionary<int, Icon> s_Icons = new Dictionary<int, Icon>();

		static ImageLists()
		{
			for (int list = 0; list < s_Sizes.Length; list++)
			{
				s_Handles[list] = GCHandle.ToIntPtr(GCHandle.Alloc(s_Sizes));
				s_BackColors[list] = -1; // CLR_NONE
			}
		}

		/// <summary>The handle of the list of a SHIL_* value, zero for an unknown value.</summary>
		internal static IntPtr Handle(int shil)
		{
			return shil >= 0 && shil < s_Handles.Length ? s_Handles[shil] : IntPtr.Zero;
		}

		private static int ListOf(IntPtr handle)
		{
			return handle == IntPtr.Zero ? -1 : Array.IndexOf(s_Handles, handle);
		}

		/// <summary>The width and height of the icons of the list; zero for a handle that is no list of this table.</summary>
		internal static int IconSize(IntPtr handle)
		{
			int list = ListOf(handle);
			return list < 0 ? 0 : s_Sizes[list];
		}

		/// <summary>Gets or sets the background colour (COLORREF, CLR_NONE = -1) of the list; returns the former one.</summary>
		internal static int BackColor(IntPtr handle, int? value)
		{
			int list = ListOf(handle);
			if (list < 0)
				return -1;
			int former = s_BackColors[list];
			if (value.HasValue)
				s_BackColors[list] = value.Value;
			return former;
		}

		/// <summary>
		/// The icon at the index of the list as HICON (Icon.Handle), zero when the handle or index is unknown. The
		/// icons are kept for the life of the process: their handles must not be destroyed.
		/// </summary>
		public static IntPtr GetIcon(IntPtr handle, int index)
		{
			int list = ListOf(handle);
			if (list < 0 || index < 0 || index >= IconCount)
				return IntPtr.Zero;
			lock (s_Icons)
			{
				Icon icon;
				if (!s_Icons.TryGetValue(list * IconCount + index, out icon))
				{
					using (Bitmap bitmap = Draw(index, s_Sizes[list]))
						icon = Icon.FromHandle(bitmap.GetHicon());
					s_Icons.Add(list * IconCount + index, icon);
				}
				return icon.Handle;
			}
		}

		/// <summary>A new bitmap of the icon in the given size (drawn on a 16 x 16 grid and scaled).</summary>
		internal static Bitmap Draw(int index, int size)
		{
			Bitmap bitmap = new Bitmap(size, size);
			using (Graphics g = Graphics.FromImage(bitmap))
			using (Pen pen = new Pen(Color.DimGray, Math.Max(1, size / 24) * 16f / size))
			{
				g.SmoothingMode = SmoothingMode.AntiAlias;
				g.ScaleTransform(size / 16f, size / 16f);
				switch (index)
				{
					case Folder:
					case FolderOpen:
						Shape(g, pen, Color.Goldenrod, new PointF(1, 3), new PointF(6, 3), new PointF(7, 4), new PointF(15, 4), new PointF(15, 14), new PointF(1, 14));
						if (index == Folder)
							Shape(g, pen, Color.Gold, new PointF(1, 6), new PointF(15, 6), new PointF(15, 14), new PointF(1, 14));
						else
							Shape(g, pen, Color.Khaki, new PointF(3.5f, 7), new PointF(15.5f, 7), new PointF(13.5f, 14), new PointF(1, 14));
						break;
					case Drive:
						Shape(g, pen, Color.Silver, new PointF(1, 5), new PointF(15, 5), new PointF(15, 12), new PointF(1, 12));
						Shape(g, pen, Color.LimeGreen, new PointF(11, 9), new PointF(13, 9), new PointF(13, 10), new PointF(11, 10));
						break;
					case Computer:
						Shape(g, pen, Color.SteelBlue, new PointF(1, 2), new PointF(15, 2), new PointF(15, 11), new PointF(1, 11));
						Shape(g, pen, Color.Gray, new PointF(6, 11), new PointF(10, 11), new PointF(10, 13), new PointF(6, 13));
						Shape(g, pen, Color.Gray, new PointF(4, 13), new PointF(12, 13), new PointF(12, 14.5f), new PointF(4, 14.5f));
						break;
					case Desktop:
						Shape(g, pen, Color.CornflowerBlue, new PointF(1, 2), new PointF(15, 2), new PointF(15, 14), new PointF(1, 14));
						Shape(g, pen, Color.MidnightBlue, new PointF(1, 12), new PointF(15, 12), new PointF(15, 14), new PointF(1, 14));
						break;
					case Home:
						Shape(g, pen, Color.Wheat, new PointF(3, 8), new PointF(13, 8), new PointF(13, 15), new PointF(3, 15));
						Shape(g, pen, Color.Firebrick, new PointF(8, 1.5f), new PointF(15, 8), new PointF(1, 8));
						Shape(g, pen, Color.SaddleBrown, new PointF(7, 11), new PointF(9, 11), new PointF(9, 15), new PointF(7, 15));
						break;
					default:
						Shape(g, pen, Color.White, new PointF(3, 1), new PointF(10, 1), new PointF(13, 4), new PointF(13, 15), new PointF(3, 15));
						g.DrawLines(pen, new[] { new PointF(10, 1), new PointF(10, 4), new PointF(13, 4) });
						break;
				}
			}
			return bitmap;
		}

		private static void Shape(Graphics g, Pen pen, Color fill, params PointF[] points)
		{
			using (Brush brush = new SolidBrush(fill))
				g.FillPolygon(brush, points);
			g.DrawPolygon(pen, points);
		}
	}
}
