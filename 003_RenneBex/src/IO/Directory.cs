/*
 * Static facade that forwards each directory operation to one IDirectory made by IOFactory on
 * first use, so the AlphaFS or System.IO choice is made on that call and kept afterwards.
 */
namespace RenneBex.IO
{
	class Directory
	{
		static private IDirectory instance = null;

		private static IDirectory Instance
		{
			get
			{
				// The factory is asked only while nothing is cached, so its check runs when a
				// directory operation is first used.
				if (instance == null)
				{
					instance = IOFactory.GetNewDirectoryObject();
				}

				return instance;
			}
		}

		static public bool Exists(string filename)
		{
			return Instance.Exists(filename);
		}

		static public void Delete(string path, bool recursive)
		{
			Instance.Delete(path, recursive);
		}

		static public IDirectoryInfo CreateDirectory(string path)
		{
			return Instance.CreateDirectory(path);
		}

		static public string[] GetFiles(string path)
		{
			return Instance.GetFiles(path);
		}

		static public string[] GetFileSystemEntries(string path)
		{
			return Instance.GetFileSystemEntries(path);
		}

		static public string[] GetDirectories(string path)
		{
			return Instance.GetDirectories(path);
		}

		static public void SetCurrentDirectory(string path)
		{
			Instance.SetCurrentDirectory(path);
		}
	}
}
