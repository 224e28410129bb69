/*
 * Static facade over file operations: each call goes to one IFile that IOFactory creates on first
 * use, picking the AlphaFS or System.IO implementation, and that choice stays for all later calls.
 * Size lookups bypass that object and go to PathCollection instead.
 */
using System.IO;

namespace RenneBex.IO
{
	class File
	{
		static private IFile instance = null;

		private static IFile Instance
		{
			get
			{
				// The factory is asked only while nothing is cached, so the first file call fixes
				// which implementation is used.
				if (instance == null)
				{
					instance = IOFactory.GetNewFileObject();
				}

				return instance;
			}
		}

		static public bool Exists(string path)
		{
			return Instance.Exists(path);
		}

		static public void Delete(string path)
		{
			Instance.Delete(path);
		}

		static public void Copy(string src, string destination)
		{
			Instance.Copy(src, destination);
		}

		static public void Move(string src, string destination)
		{
			Instance.Move(src, destination);
		}

		static public FileStream Create(string path)
		{
			return Instance.Create(path);
		}

		static public FileStream Open(string path, FileMode filemode, FileAccess fileAccess, FileShare fileshare)
		{
			return Instance.Open(path, filemode, fileAccess, fileshare);
		}

		static public FileAttributes GetAttributes(string path)
		{
			return Instance.GetAttributes(path);
		}

		static public System.DateTime GetCreationTime(string path)
		{
			return Instance.GetCreationTime(path);
		}

		static public System.DateTime GetLastAccessTime(string path)
		{
			return Instance.GetLastAccessTime(path);
		}

		static public System.DateTime GetLastWriteTime(string path)
		{
			return Instance.GetLastWriteTime(path);
		}

		static public long GetSize(string path)
		{
			return PathCollection.GetFileSize(path);
		}
	}
}
