/*
 * Static facade over path operations that forwards each one to a single IPath chosen by IOFactory
 * on first use, while the separator characters are copied straight from System.IO.Path.
 * MaxPathLength reports the limit matching whichever implementation is loaded.
 */
using System;
using System.IO;

namespace RenneBex.IO
{
	class Path
	{
		private static IPath instance = null;
		
		public static readonly char DirectorySeparatorChar = System.IO.Path.DirectorySeparatorChar;
		public static readonly char AltDirectorySeparatorChar = System.IO.Path.AltDirectorySeparatorChar;
		public static readonly char VolumeSeparatorChar = System.IO.Path.VolumeSeparatorChar;
		
		private static IPath Instance
		{
			get
			{
				if (instance == null)
				{
					instance = IOFactory.GetNewPathObject();
				}

				return instance;
			}
		}

		public static Int32 MaxPathLength()
		{
			// With AlphaFS loaded the Windows long-path limit of 32767 characters applies;
			// otherwise it is the classic 260-character MAX_PATH.
			if (IOFactory.AlphaFSLoaded())
			{
				return 32767;
			}
			else
			{
				return 260;
			}
		}

		public static string Combine(string path1, string path2)
		{
			return Instance.Combine(path1, path2);
		}

		public static String GetDirectoryName(String path)
		{
			return Instance.GetDirectoryName(path);
		}

		public static String GetExtension(String path)
		{
			return Instance.GetExtension(path);
		}

		public static String GetFileName(String path)
		{
			return Instance.GetFileName(path);
		}

		public static String GetPathRoot(String path)
		{
			return Instance.GetPathRoot(path);
		}

		public static String GetTempPath()
		{
			return Instance.GetTempPath();
		}

		public static Boolean IsPathRooted(String path)
		{
			return Instance.IsPathRooted(path);
		}
	}
}
