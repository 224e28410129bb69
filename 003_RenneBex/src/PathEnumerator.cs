/*
 * Yields the files behind a path collection: each entry, stripped of trailing asterisks, yields
 * itself if it is a file and every file beneath it if it is a directory.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace RenneBex
{
	internal sealed class PathEnumerator : IEnumerable<string>, IDisposable
	{
		private PathCollection m_Paths;

		public PathEnumerator(PathCollection pPaths)
		{
			// Enumeration walks this copy, which keeps the source's duplicate setting.
			m_Paths = new PathCollection();
			m_Paths.AllowDuplicates = pPaths.AllowDuplicates;
			m_Paths.Add((IEnumerable)pPaths);
		}

		public void Dispose()
		{
			if (m_Paths != null)
			{
				m_Paths.Dispose();
			}
		}

		public IEnumerator<string> GetEnumerator()
		{
			foreach (string item in m_Paths)
			{
				string path = item.TrimEnd('*');
				if (RenneBex.IO.File.Exists(path))
				{
					yield return path;
				}
				if (RenneBex.IO.Directory.Exists(path))
				{
					string[] files;
					try
					{
						files = PathCollection.GetFiles(PathCollection.IncludeTrailingPathDelimiter(path), "*", System.IO.SearchOption.AllDirectories);
					}
					catch (UnauthorizedAccessException)
					{
						// A directory denying access yields no files instead of ending
						// enumeration.
						files = new string[0];
					}
					foreach (string file in files)
					{
						yield return file;
					}
				}
			}
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
