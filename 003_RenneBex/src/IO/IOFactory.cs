using System.Reflection;

namespace RenneBex.IO
{
	// Attempts to load AlphaFS (see http://alphafs.codeplex.com/ "A C#/.NET wrapper library for handling files larger than 260 characters paths")
	// if it's not present (or off Windows, where it cannot work) it falls back to Systems IO
	// Depending on result returns different objects.

	internal class IOFactory
	{
		private static Assembly m_AlphaFS;
		private static bool m_CheckedAlphaFS;

		/// <summary>
		/// The load is attempted once; the result, found or not, is cached for the process.
		/// </summary>
		static internal bool AlphaFSLoaded()
		{
			if (!m_CheckedAlphaFS && OSVersion.IsWindows)
			{
				try
				{
					// Only a missing or unloadable assembly means fallback; any other load error
					// propagates.
					m_AlphaFS = Assembly.Load("AlphaFS");
				}
				catch (System.IO.FileNotFoundException)
				{
					m_AlphaFS = null;
				}
				catch (System.IO.FileLoadException)
				{
					m_AlphaFS = null;
				}

				m_CheckedAlphaFS = true;
			}

			return m_AlphaFS != null;
		}

		/// <summary>
		/// Each call returns a new object bound to the assembly chosen by the first check.
		/// </summary>
		static internal IFile GetNewFileObject()
		{
			if (AlphaFSLoaded())
			{
				return new AlphaFSFile(m_AlphaFS);
			}
			else
			{
				return new SystemIOFile();
			}
		}

		static internal IDirectory GetNewDirectoryObject()
		{
			if (AlphaFSLoaded())
			{
				return new AlphaFSDirectory(m_AlphaFS);
			}
			else
			{
				return new SystemIODirectory();
			}
		}

		static internal IPath GetNewPathObject()
		{
			if (AlphaFSLoaded())
			{
				return new AlphaFSPath(m_AlphaFS);
			}
			else
			{
				return new SystemIOPath();
			}
		}
	}
}
