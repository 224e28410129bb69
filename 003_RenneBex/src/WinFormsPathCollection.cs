using System;
using System.Collections;
using System.Collections.Generic;
using IO = System.IO;
using System.Windows.Forms;

namespace RenneBex {
	/// <summary>
	/// <para>A generic .NET 2.0 IEnumerable collection of Paths which are either real files or virtual folders.</para>
	/// </summary>
	[Serializable]
	public class WinFormsPathCollection : PathCollection {
		/// <summary>
		/// A newly created instance collection is initially empty.
		/// </summary>
		public WinFormsPathCollection() {
		}

		/// <summary>
		/// Creates and fills a collection with objects representing the
		/// contents of IDataObject resulting from a DragNDrop operation.
		/// </summary>
		public WinFormsPathCollection(IDataObject p_dataObject) {
			// Duplicates are allowed so items from the id-list format and from file-group names
			// are all kept.
			AllowDuplicates = true;
			CysarenItemIdListCollection itemIdListCollection = new CysarenItemIdListCollection((System.Runtime.InteropServices.ComTypes.IDataObject)p_dataObject);
			if (itemIdListCollection != null) {
				if (itemIdListCollection.Count > 0) {
					Add(itemIdListCollection);
				}
			}
			// The Unicode file-group names are used first and the ANSI names only when those are
			// absent.
			string[] filePaths = ShellHelpers.GetFileGroupNamesUnicode(p_dataObject);
			if (filePaths == null)
				filePaths = ShellHelpers.GetFileGroupNamesAnsi(p_dataObject);
			if (filePaths != null)
				Add(filePaths);
		}

		#region notification

		/// <summary>
		/// Delegate definition for the callback method which looks like this:
		/// private void MyCallbackMethod(String path, long foldersize, int filecount, int foldercount, object state) { }
		/// </summary>
		public delegate void GetFolderSizeCallbackDelegate(String path, long foldersize, int filecount, int foldercount, object state);

		/// <summary>
		/// Carries the path, caller state and callback of one folder-size request to the worker
		/// thread.
		/// </summary>
		private class FolderSizeRequest {
			private string path;
			private object state;
			private WinFormsPathCollection.GetFolderSizeCallbackDelegate callback;

			public FolderSizeRequest(string path, WinFormsPathCollection.GetFolderSizeCallbackDelegate cbd, object state) {
				this.path = path;
				this.state = state;
				callback = cbd;
			}

			public string GetPath() {
				return path;
			}

			public void SetPath(string value) {
				path = value;
			}

			public WinFormsPathCollection.GetFolderSizeCallbackDelegate GetCallback() {
				return callback;
			}

			public void SetCallback(WinFormsPathCollection.GetFolderSizeCallbackDelegate value) {
				callback = value;
			}

			public object GetState() {
				return state;
			}

			public void SetState(object value) {
				state = value;
			}
		}

		/// <summary>
		/// Runs on a worker thread, so the callback is also invoked there and not on the UI thread.
		/// </summary>
		private static void ThrMain(object o) {
			FolderSizeRequest request = (FolderSizeRequest)o;
			int fileCount;
			int folderCount;
			// Totals for the folder are computed before the callback is invoked with them.
			long folderSize = PathCollection.GetFolderSize(request.GetPath(), out fileCount, out folderCount);
			request.GetCallback().Invoke(request.GetPath(), folderSize, fileCount, folderCount, request.GetState());
		}

		public static void GetFolderSize(string p_Path, GetFolderSizeCallbackDelegate p_Callback, object p_State) {
			GetFolderSize(p_Path, p_Callback, p_State, 0);
		}

		/// <summary>
		/// Queues the measurement and returns at once; results arrive only through p_Callback, and
		/// handle is handed to the pool with the request.
		/// </summary>
		public static void GetFolderSize(String p_Path, GetFolderSizeCallbackDelegate p_Callback, object p_State, int handle) {
			WorkerThreadPool.Instance.QueueUserWorkItem(ThrMain, new FolderSizeRequest(p_Path, p_Callback, p_State), handle);
		}

		#endregion
	}
}
