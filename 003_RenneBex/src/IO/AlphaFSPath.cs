/*
 * Sends directory-name and path-root lookups to the Path type of a loaded AlphaFS assembly through
 * reflection, and inherits every other path operation from SystemIOPath. Each of the two lookups
 * binds its static method to a delegate on first call and reuses that delegate afterwards.
 */
using System;
using System.Reflection;

namespace RenneBex.IO
{
	class AlphaFSPath : SystemIOPath, IPath
	{
		delegate String StringFromPathDelegate(String path);

		private Assembly m_Assembly;
		/// <summary>
		/// Static, so the type found through the first instance's assembly is reused by every later
		/// instance.
		/// </summary>
		private static Type m_PathType;

		private Type PathType
		{
			get
			{
				if (m_PathType == null)
				{
					m_PathType = m_Assembly.GetType("Alphaleonis.Win32.Filesystem.Path");
				}

				return m_PathType;
			}
		}

		private StringFromPathDelegate m_PathGetDirectoryDelegate = null;
		private StringFromPathDelegate m_PathGetPathRootDelegate = null;

		internal AlphaFSPath(Assembly p_Assembly)
		{
			m_Assembly = p_Assembly;
		}

		public override string GetDirectoryName(String path)
		{
			if (m_PathGetDirectoryDelegate == null)
			{
				MethodInfo l_GetDirectoryNameMI = PathType.GetMethod("GetDirectoryName", new Type[] { typeof(String) });
				// A null target makes this an open delegate over the static method, picked by its
				// single String parameter.
				m_PathGetDirectoryDelegate = (StringFromPathDelegate)Delegate.CreateDelegate(typeof(StringFromPathDelegate), null, l_GetDirectoryNameMI);
			}

			return m_PathGetDirectoryDelegate(path);
		}

		public override String GetPathRoot(String path)
		{
			if (m_PathGetPathRootDelegate == null)
			{
				MethodInfo l_GetPathRootMI = PathType.GetMethod("GetPathRoot", new Type[] { typeof(String) });
				m_PathGetPathRootDelegate = (StringFromPathDelegate)Delegate.CreateDelegate(typeof(StringFromPathDelegate), null, l_GetPathRootMI);
			}

			return m_PathGetPathRootDelegate(path);
		}
	}
}
