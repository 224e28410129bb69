/*
 * Forwards directory operations to static methods of Alphaleonis.Win32.Filesystem.Directory, which
 * it finds by reflection in the assembly given to the constructor, so no compile-time reference to
 * that library is needed. On its first call, each override looks up its target method by name and
 * exact parameter types and binds it into a private delegate kept in its own field. After that it
 * only invokes the delegate. The resolved Type is held in a static field shared by all instances,
 * while the delegates belong to each instance.
 */
using System;
using System.Reflection;

namespace RenneBex.IO
{
	internal class AlphaFSDirectory : SystemIODirectory, IDirectory
	{
		#region Fields

		private Assembly m_Assembly;
		/// <summary>
		/// Static, so the first successful lookup is reused by every instance, even one built with
		/// another assembly. A null result is not cached and is retried on the next access.
		/// </summary>
		private static Type m_DirectoryType;

		// Delegates

		private DirectoryExistsDelegate m_DirExistsDelegate;
		private DirectoryDeleteDelegate m_DirDeleteDelegate;
		private DirectoyInfoFromPathDelegate m_CreateDirectoryDelegate;
		private DirectoryGetStringArrayDelegate m_DirectoryGetFilesDelegate;
		private DirectoryGetStringArrayDelegate m_DirectoryGetFileEntriesDelegate;
		private DirectoryGetStringArrayDelegate m_DirectoryGetDirectoriesDelegate;
		private DirectoryVoidOperationOnPathDelegate m_DirectorySetCurrentDirectoryDelegate;

		#endregion
		#region Properties

		private Type DirectoryType
		{
			get
			{
				// If the assembly lacks this type, GetType returns null and the callers' GetMethod
				// calls throw NullReferenceException.
				if (m_DirectoryType == null)
					m_DirectoryType = m_Assembly.GetType("Alphaleonis.Win32.Filesystem.Directory");
				return m_DirectoryType;
			}
		}

		#endregion
		#region Initialization
		internal AlphaFSDirectory(Assembly p_Assembly)
		{
			m_Assembly = p_Assembly;
		}

		#endregion
		#region Members

		public override bool Exists(string path)
		{
			MethodInfo mi = null;

			// Reflection runs only on the first call per instance. If no method has this exact
			// signature, GetMethod returns null and CreateDelegate throws ArgumentNullException.
			if (m_DirExistsDelegate == null)
			{
				mi = DirectoryType.GetMethod(
					"Exists", new Type[] { typeof(String) }
				);

				// A null target binds an open delegate to the static method. If the delegate's
				// signature does not match the resolved method, CreateDelegate throws
				// ArgumentException.
				m_DirExistsDelegate =
					(DirectoryExistsDelegate)Delegate.CreateDelegate(
						typeof(DirectoryExistsDelegate), null, mi
						);
			}

			return m_DirExistsDelegate(path);
		}

		public override void Delete(string path, bool recursive)
		{
			MethodInfo mi = null;

			if (m_DirDeleteDelegate == null)
			{
				// The (string, bool) parameter list selects the overload that takes a recursive
				// flag.
				mi = DirectoryType.GetMethod(
					"Delete", new Type[] { typeof(String), typeof(bool) }
				);

				m_DirDeleteDelegate =
					(DirectoryDeleteDelegate)Delegate.CreateDelegate(
						typeof(DirectoryDeleteDelegate), null, mi
						);
			}

			m_DirDeleteDelegate(path, recursive);
		}

		public override IDirectoryInfo CreateDirectory(string path)
		{
			object mi = null;

			if (m_CreateDirectoryDelegate == null)
			{
				var mt = DirectoryType.GetMethod(
					"CreateDirectory", new Type[] { typeof(String) }
				);

				// The delegate returns object, which binding accepts for any reference return
				// type, so the library's directory-info type never appears in this code and the
				// result is wrapped below.
				m_CreateDirectoryDelegate =
					(DirectoyInfoFromPathDelegate)Delegate.CreateDelegate(
						typeof(DirectoyInfoFromPathDelegate), null, mt
						);
			}

			mi = m_CreateDirectoryDelegate(path);

			return new AlphaFSDirectoryInfo(mi);
		}

		public override string[] GetFiles(string path)
		{
			MethodInfo mi = null;

			if (m_DirectoryGetFilesDelegate == null)
			{
				mi = DirectoryType.GetMethod(
					"GetFiles", new Type[] { typeof(String) }
				);

				m_DirectoryGetFilesDelegate =
					(DirectoryGetStringArrayDelegate)Delegate.CreateDelegate(
						typeof(DirectoryGetStringArrayDelegate), null, mi
						);
			}

			return m_DirectoryGetFilesDelegate(path);
		}

		public override string[] GetFileSystemEntries(string path)
		{
			MethodInfo mi = null;

			if (m_DirectoryGetFileEntriesDelegate == null)
			{
				mi = DirectoryType.GetMethod(
					"GetFileSystemEntries", new Type[] { typeof(String) }
				);

				m_DirectoryGetFileEntriesDelegate =
					(DirectoryGetStringArrayDelegate)Delegate.CreateDelegate(
						typeof(DirectoryGetStringArrayDelegate), null, mi
						);
			}

			return m_DirectoryGetFileEntriesDelegate(path);
		}

		public override string[] GetDirectories(string path)
		{
			MethodInfo mi = null;

			if (m_DirectoryGetDirectoriesDelegate == null)
			{
				mi = DirectoryType.GetMethod(
					"GetDirectories", new Type[] { typeof(String) }
				);

				m_DirectoryGetDirectoriesDelegate =
					(DirectoryGetStringArrayDelegate)Delegate.CreateDelegate(
						typeof(DirectoryGetStringArrayDelegate), null, mi
						);
			}

			return m_DirectoryGetDirectoriesDelegate(path);
		}

		public override void SetCurrentDirectory(string path)
		{
			MethodInfo mi = null;

			if (m_DirectorySetCurrentDirectoryDelegate == null)
			{
				mi = DirectoryType.GetMethod(
					"SetCurrentDirectory", new Type[] { typeof(String) }
				);

				m_DirectorySetCurrentDirectoryDelegate =
					(DirectoryVoidOperationOnPathDelegate)Delegate.CreateDelegate(
						typeof(DirectoryVoidOperationOnPathDelegate), null, mi
						);
			}

			m_DirectorySetCurrentDirectoryDelegate(path);
		}

		#endregion
		#region Delegate definitions
		/// <summary>
		/// Private signatures used only for binding. GetFiles, GetFileSystemEntries and
		/// GetDirectories share one, since each takes a path and returns a string array.
		/// </summary>
		private delegate bool DirectoryExistsDelegate(string path);
		private delegate void DirectoryDeleteDelegate(string path, bool recursive);
		private delegate object DirectoyInfoFromPathDelegate(string path);
		private delegate string[] DirectoryGetStringArrayDelegate(string path);
		private delegate void DirectoryVoidOperationOnPathDelegate(string path);
		#endregion
	}
}
