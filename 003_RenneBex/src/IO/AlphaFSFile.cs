/*
 * Forwards file operations to static methods of Alphaleonis.Win32.Filesystem.File, found by
 * reflection in the assembly supplied at construction. Every override follows the same lazy
 * pattern: on first call it finds the method by name and exact parameter types and binds it as an
 * open static delegate. It caches that delegate in a per-instance field and afterwards invokes it
 * directly. The Type is cached in a static field, so all instances share whichever type the first
 * lookup found, and a null lookup is retried each time.
 */
using System.Reflection;
using System;
using System.IO;

namespace RenneBex.IO
{
	internal class AlphaFSFile : SystemIOFile, IFile
	{
		#region Fields

		private Assembly m_Assembly;
		/// <summary>
		/// Static and filled on first use, so it is shared by every AlphaFSFile regardless of the
		/// assembly each one was given.
		/// </summary>
		private static Type m_fileType;

		// delegates
		private FileExistsDelegate m_fileExistsDelegate;
		private FileDeleteDelegate m_fileDeleteDelegate;
		/// <summary>
		/// Copy and Move share a delegate type but keep separate fields, since each binds a
		/// different method.
		/// </summary>
		private FileOperationDelegate m_fileCopyDelegate;
		private FileOperationDelegate m_fileMoveDelegate;
		private FileCreateDelegate m_fileCreateDelegate;
		private FileOpenDelegate m_fileOpenDelegate;
		private FileAttributesDelegate m_fileAttributesDelegate;
		private FileDateTimeDelegate m_CreationTimeDelegate;
		private FileDateTimeDelegate m_LastAccessTimeDelegate;
		private FileDateTimeDelegate m_LastWriteTimeDelegate;

		#endregion

		#region Properties

		private Type FileType
		{
			get
			{
				// If GetType finds nothing, this stays null and the following GetMethod call
				// throws NullReferenceException.
				if (m_fileType == null)
					m_fileType = m_Assembly.GetType("Alphaleonis.Win32.Filesystem.File");
				return m_fileType;
			}
		}

		#endregion

		#region Initialization
		internal AlphaFSFile(Assembly p_Assembly)
		{
			m_Assembly = p_Assembly;
		}

		#endregion

		#region Members

		public override bool Exists(string path)
		{
			MethodInfo mi = null;

			// First call only. If the exact-signature lookup matches nothing, it returns null and
			// CreateDelegate then throws ArgumentNullException; a mismatched return type makes
			// CreateDelegate throw ArgumentException.
			if (m_fileExistsDelegate == null)
			{
				mi = FileType.GetMethod(
					"Exists", new Type[] { typeof(String) }
				);

				// Passing null as the target binds an open delegate to the static method, so later
				// calls skip MethodInfo.Invoke.
				m_fileExistsDelegate =
					(FileExistsDelegate)Delegate.CreateDelegate(
						typeof(FileExistsDelegate), null, mi
						);
			}

			return m_fileExistsDelegate(path);
		}

		public override void Delete(string path)
		{
			MethodInfo mi = null;

			if (m_fileDeleteDelegate == null)
			{
				mi = FileType.GetMethod(
					"Delete", new Type[] { typeof(String) }
				);

				m_fileDeleteDelegate =
					(FileDeleteDelegate)Delegate.CreateDelegate(
						typeof(FileDeleteDelegate), null, mi
						);
			}

			m_fileDeleteDelegate(path);
		}

		public override void Copy(string src, string destination)
		{
			MethodInfo mi = null;

			if (m_fileCopyDelegate == null)
			{
				mi = FileType.GetMethod(
					"Copy", new Type[] { typeof(String), typeof(String) }
				);

				m_fileCopyDelegate =
					(FileOperationDelegate)Delegate.CreateDelegate(
						typeof(FileOperationDelegate), null, mi
						);
			}

			m_fileCopyDelegate(src, destination);
		}

		public override void Move(string src, string destination)
		{
			MethodInfo mi = null;

			if (m_fileMoveDelegate == null)
			{
				mi = FileType.GetMethod(
					"Move", new Type[] { typeof(String), typeof(String) }
				);

				m_fileMoveDelegate =
					(FileOperationDelegate)Delegate.CreateDelegate(
						typeof(FileOperationDelegate), null, mi
						);
			}

			m_fileMoveDelegate(src, destination);
		}

		public override FileStream Create(string path)
		{
			MethodInfo mi = null;

			if (m_fileCreateDelegate == null)
			{
				mi = FileType.GetMethod(
					"Create", new Type[] { typeof(String) }
				);

				m_fileCreateDelegate =
					(FileCreateDelegate)Delegate.CreateDelegate(
						typeof(FileCreateDelegate), null, mi
						);
			}

			// The new stream goes to the caller, who owns it and must dispose it.
			return m_fileCreateDelegate(path);
		}

		public override FileStream Open(
			string path,
			FileMode filemode,
			FileAccess fileAccess,
			FileShare fileshare
		)
		{
			MethodInfo mi = null;

			if (m_fileOpenDelegate == null)
			{
				// All four parameter types must match exactly; an overload that differs in any of
				// them is not chosen.
				mi = FileType.GetMethod(
					"Open",
					new Type[] {
						typeof(String),
						typeof(FileMode),
						typeof(FileAccess),
						typeof(FileShare)
					}
				);

				m_fileOpenDelegate =
					(FileOpenDelegate)Delegate.CreateDelegate(
						typeof(FileOpenDelegate), null, mi
						);
			}

			// As with Create, the caller owns the returned stream.
			return m_fileOpenDelegate(path, filemode, fileAccess, fileshare);
		}

		public override FileAttributes GetAttributes(string path)
		{
			MethodInfo mi = null;

			if (m_fileAttributesDelegate == null)
			{
				mi = FileType.GetMethod(
					"GetAttributes", new Type[] { typeof(String) }
				);

				m_fileAttributesDelegate =
					(FileAttributesDelegate)Delegate.CreateDelegate(
						typeof(FileAttributesDelegate), null, mi
						);
			}

			return m_fileAttributesDelegate(path);
		}

		public override DateTime GetCreationTime(string path)
		{
			MethodInfo mi = null;

			// The three timestamp getters share FileDateTimeDelegate, but each binds its own
			// method in its own field.
			if (m_CreationTimeDelegate == null)
			{
				mi = FileType.GetMethod(
					"GetCreationTime", new Type[] { typeof(String) }
				);

				m_CreationTimeDelegate =
					(FileDateTimeDelegate)Delegate.CreateDelegate(
						typeof(FileDateTimeDelegate), null, mi
						);
			}

			return m_CreationTimeDelegate(path);
		}

		public override DateTime GetLastAccessTime(string path)
		{
			MethodInfo mi = null;

			if (m_LastAccessTimeDelegate == null)
			{
				mi = FileType.GetMethod(
					"GetLastAccessTime", new Type[] { typeof(String) }
				);

				m_LastAccessTimeDelegate =
					(FileDateTimeDelegate)Delegate.CreateDelegate(
						typeof(FileDateTimeDelegate), null, mi
						);
			}

			return m_LastAccessTimeDelegate(path);
		}

		public override DateTime GetLastWriteTime(string path)
		{
			MethodInfo mi = null;

			if (m_LastWriteTimeDelegate == null)
			{
				mi = FileType.GetMethod(
					"GetLastWriteTime", new Type[] { typeof(String) }
				);

				m_LastWriteTimeDelegate =
					(FileDateTimeDelegate)Delegate.CreateDelegate(
						typeof(FileDateTimeDelegate), null, mi
						);
			}

			return m_LastWriteTimeDelegate(path);
		}

		#region Delegate definitions
		/// <summary>
		/// Private signatures for binding. Each must match the reflected method's parameters and
		/// return type, or CreateDelegate fails on first use.
		/// </summary>
		private delegate bool FileExistsDelegate(string path);
		private delegate void FileDeleteDelegate(string path);
		private delegate void FileOperationDelegate(string src, string destination);
		private delegate FileStream FileCreateDelegate(string path);
		private delegate FileStream FileOpenDelegate(
			string path,
			FileMode filemode,
			FileAccess fileAccess,
			FileShare fileshare
		);
		private delegate FileAttributes FileAttributesDelegate(string path);
		private delegate DateTime FileDateTimeDelegate(string path);
		#endregion

		#endregion
	}
}
