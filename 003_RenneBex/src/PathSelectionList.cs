using System;
using System.Collections;
using System.Collections.Generic;
using System.Security;
using System.Threading;
using System.Windows.Forms;

using RenneBex.IO;

namespace RenneBex {
	/// <summary>
	/// This class stores the selected files and folders of a shell operation.
	/// Duplicate entries will be automaticaly filtered out.
	/// </summary>
	[Serializable()]
	public class PathSelectionList :
		BaseSelectionList,
		IEnumerable<string> {
		
		private int m_CurrentCalculations;
		private bool m_HandleShellLinks = true;
		private volatile bool m_CurrentlyUpdating = true;
		private object m_ReadLockObj = new object();
		
		///<summary>Constructor</summary>
		public PathSelectionList() : base() { }

		/// <summary>Formats and checks a path to match a valid path format for selection objects.</summary>
		/// <param name="p_Path">The path to check and format.</param>
		/// <returns>True if the path is an existing file or folder otherwise false.</returns>
		/// <exception cref="System.ArgumentNullException">If p_Path is null or empty.</exception>
		protected static bool FormatSelectionPath(ref string p_Path) {
			if(String.IsNullOrEmpty(p_Path)) throw new ArgumentNullException("p_Path");
			
			// The length test cannot be true after the check above; "." and ".." are never
			// selectable.
			if(p_Path.Length == 0 || p_Path == "." || p_Path == "..")
				return false;
			
			/* Cutting "*" at the end, which means all files */
			p_Path = p_Path.TrimEnd(new char[] {'*'});
			
			/* qualified path and wildcard*/
			bool FileExists = File.Exists(p_Path);
			// A folder gets a trailing "\*" so that it is stored as the wildcard for all its
			// content. Example: "C:\a" becomes "C:\a\*".
			bool FolderExists = (!FileExists) && Directory.Exists(p_Path);
			if(FolderExists)
				p_Path = Path.Combine(p_Path, "*");
			
			return (FileExists || FolderExists);
		}
		
		/// <summary>Determines whether a path is selected with the whole set of files and subfolders recursively.</summary>
		/// <param name="p_Path">Path to check.</param>
		/// <returns>True if all files and subfolders are selected otherwise false.</returns>
		/// <exception cref="System.ArgumentNullException"> if <paramref name="p_Path"/> is null or empty.</exception>
		protected bool IsItemFullSelected(string p_Path) {
			if(String.IsNullOrEmpty(p_Path)) throw new ArgumentNullException("p_Path");
			
			if(Contains(p_Path)) return true;
			
			string ParentPath;
			// A wildcard or UNC path is trimmed to its folder before the parent is taken. Example:
			// "C:\a\b\*" gives "C:\a\b", then parent "C:\a", then "C:\a\*".
			if(p_Path.EndsWith("*", StringComparison.Ordinal) || PathCollection.IsUNCPath(p_Path)) {
				// cuttin "\\*" or "/*"
				ParentPath = p_Path.TrimEnd(new char[] { '*' }).TrimEnd(new char[] { Path.DirectorySeparatorChar });
				if(String.IsNullOrEmpty(ParentPath)) return false;
				ParentPath = PathCollection.GetParentPathFromPath(ParentPath);
				if(String.IsNullOrEmpty(ParentPath)) return false;
				ParentPath = Path.Combine(ParentPath, "*");
			}
			else
				ParentPath = Path.Combine(PathCollection.GetParentPathFromPath(p_Path),"*");
			
			// Recursion stops when the parent wildcard equals the path, which happens at a root,
			// so it climbs one level per call until a wildcard entry is found or the top is
			// reached.
			return (!PathCollection.SamePath(ParentPath, p_Path)) &&  
			  IsItemFullSelected(ParentPath);
		}
		
		/// <summary>Gets the selection property for a fully qualified path.</summary>
		/// <param name="p_Path">A fully qualified path.</param>
		/// <param name="bIsSubItemOf">True if given path is a subitem of an item in the list.</param>
		/// <exception cref="System.ArgumentNullException"> if <paramref name="p_Path"/> is null or empty.</exception>
		protected CheckState GetCheckState(string p_Path, ref bool bIsSubItemOf) {
			if(String.IsNullOrEmpty(p_Path)) throw new ArgumentNullException("p_Path");
			bIsSubItemOf = false;
			
			if(Contains(p_Path)) return CheckState.Checked;
			if (IsItemFullSelected(p_Path)) {
				bIsSubItemOf = true;
				return CheckState.Checked;
			}
			
			string[] mpaths;
			lock(m_ReadLockObj) {
				mpaths = new string[this.Count];
				this.CopyTo(mpaths, 0);
			}
			// The list is copied under the lock so the subpath scan runs on a snapshot; any entry
			// below the path makes it partly selected.
			foreach(string mpath in mpaths)
				if(PathCollection.IsSubPathOf(p_Path, mpath))
					return CheckState.Grayed;
			
			return CheckState.UnChecked;
		}
		
		/// <summary>Removes all entries which are subfolders of p_Path.</summary>
		/// <param name="p_Path">The path where all subpaths should be removed.</param>
		protected void RemoveSubFolders(string p_Path) {
			if(String.IsNullOrEmpty(p_Path)) return;
			string mPath = p_Path.TrimEnd(new char[] { '*' });
			
			// Walks backwards because DeleteEntry removes by index and would shift the entries
			// still to be visited.
			for (int i = this.Count-1; i >= 0; i--) {
				string m_Path = this[i];
				if (PathCollection.IsSubPathOf(mPath, m_Path)) {
					DeleteEntry(i);
				}
			}
		}
		
		/// <summary>Calculates the size and file count of the given path and updates internal props.</summary>
		/// <param name="p_Path">Path to calculate.</param>
		/// <param name="p_Subtract">True to subtract the result instead of adding it.</param>
		protected override void CalculateAndUpdateSize(string p_Path, bool p_Subtract) {
			if (String.IsNullOrEmpty(p_Path)) {
				throw new ArgumentNullException("p_Path");
			}
			if(!CalculateSelectedFiles) return;
			
			// Every calculation raises the pending count; folder sizes finish in the callback,
			// while files finish below. The event fires only when the count is back to zero.
			Interlocked.Increment(ref m_CurrentCalculations);
			
			if (p_Path.EndsWith("*", StringComparison.Ordinal) ||
			    Directory.Exists(p_Path))	{
				WinFormsPathCollection.GetFolderSize(p_Path.TrimEnd(new char[] { '*' }),
				                                     GetFolderSizeCallback,
				                                     p_Subtract,
				                                     GetHashCode());
				// The pending count is decremented later by GetFolderSizeCallback, not here.
				return;
			}
			
			if (!p_Subtract) {
				Interlocked.Increment(ref m_FileCount);
				Size += File.GetSize(p_Path);
			}
			else {
				Size -= File.GetSize(p_Path);
				Interlocked.Decrement(ref m_FileCount);
			}
			
			Interlocked.Decrement(ref m_CurrentCalculations);
			OnCompletedSizeCalculation();
		}
		
		/// <summary>Callback from size calculation with the results for a folder.</summary>
		/// <param name="p_Path">The calculated folder.</param>
		/// <param name="p_Size">Size of the folder.</param>
		/// <param name="p_FileCount">Number of files in the folder.</param>
		/// <param name="p_FolderCount">Number of subfolders in the folder.</param>
		/// <param name="p_State">True if the result is subtracted.</param>
		protected void GetFolderSizeCallback(string p_Path, long p_Size, int p_FileCount, int p_FolderCount, object p_State) {
			// The state object is the subtract flag passed to GetFolderSize, so it is always a
			// bool.
			bool p_Subtract = (bool)p_State;
			
			if (!p_Subtract) {
				Interlocked.Add(ref m_Size, p_Size);
				Interlocked.Add(ref m_FileCount, p_FileCount);
				Interlocked.Add(ref m_FolderCount, p_FolderCount);
			}
			else {
				Interlocked.Add(ref m_Size, -p_Size);
				Interlocked.Add(ref m_FileCount, -p_FileCount);
				Interlocked.Add(ref m_FolderCount, -p_FolderCount);
			}
			
			Interlocked.Decrement(ref m_CurrentCalculations);
			OnCompletedSizeCalculation();
		}
		
		/// <summary>Fires CompletedSizeCalculation Event if all calculations have finished.</summary>
		protected void OnCompletedSizeCalculation() {
			// The event is held back while an add or remove is still in progress, as well as while
			// calculations are pending.
			if(Object.Equals(m_CurrentCalculations, 0))
			if(!m_CurrentlyUpdating) {
				if(CompletedSizeCalculation != null)
					CompletedSizeCalculation(this, new EventArgs());
			}
		}
		
		/// <summary>
		/// Adds all files and subfolders beneath the path except the excluded one,
		/// continuing with the parent path as long as it is selected.
		/// </summary>
		/// <param name="p_Path">Path whose children are added.</param>
		/// <param name="p_ExcludeFolder">Folder to exclude.</param>
		/// <returns>The last path whose children were added.</returns>
		protected string AddAllExclude(string p_Path, string p_ExcludeFolder)
		{
			// Every subfolder except the excluded one goes in as a wildcard and every file goes in
			// directly, so the selection stays the same with the excluded child left out.
			string[] subdirlst = Directory.GetDirectories(p_Path);
			
			for (int i = 0; i < subdirlst.Length; i++) {
				string subpath = subdirlst[i];
				if(!PathCollection.SamePath(subpath, p_ExcludeFolder)) {
					AddPath(PathCollection.IncludeTrailingPathDelimiter(subpath) + "*");
				}
			}
		
			string[] files = Directory.GetFiles(p_Path);
			for (int i = 0; i < files.Length; i++) {
				string file = files[i];
				if(!PathCollection.SamePath(file, p_ExcludeFolder)) {
					AddPath(file);
				}
			}
			
			// If the parent is also fully selected, the climb goes on with this folder excluded
			// there, and it returns the topmost folder reached.
			if(IsPathSelected(PathCollection.GetParentPathFromPath(p_Path)) == CheckState.Checked)
				return AddAllExclude(PathCollection.GetParentPathFromPath(p_Path), p_Path);
			else
				return p_Path;
		}
		
		/// <summary>Determines whether a path or all of its children are selected.</summary>
		/// <param name="sFQPath"> Path to check.</param>
		/// <returns>True if subitems are all selected otherwise false.</returns>
		protected bool CompleteChildPathSelected(string sFQPath) {
			if(String.IsNullOrEmpty(sFQPath)) return false;
			sFQPath = PathCollection.ExcludeTrailingPathDelimiter(sFQPath);
			if(this.Contains(sFQPath) ||
			   this.Contains(sFQPath+Path.DirectorySeparatorChar+"*"))
				return true;
			
			if(File.Exists(sFQPath))
				return false;
			
			try {
			
			// Recursion checks every entry; an empty folder counts as not complete unless it is
			// listed itself, and folders that cannot be read count as incomplete.
			string[] FSI = Directory.GetFileSystemEntries(sFQPath);
			
			if(FSI.Length == 0) return false;
			
			foreach(string sPath in FSI) {
				if(!CompleteChildPathSelected(sPath)) return false;
			}
			}
			catch(SystemException) {
				return false;
			}
			return true;
		}
		
		/// <summary>Determines whether the path is selected.</summary>
		/// <param name="pPath">Path to check.</param>
		/// <param name="pIsSubItemOf">True if pPath is a subitem of an item in the list.</param>
		/// <returns>checked if all items are selected inside a path or unchecked if not or 
		/// grayed if any item is selected.</returns>
		protected override CheckState PathSelected(string pPath, out bool pIsSubItemOf) {
			pIsSubItemOf = false;
			if(String.IsNullOrEmpty(pPath)) return CheckState.None;
			
			if(!PathCollection.FileOrFolderExists(pPath)) return CheckState.None;
			
			if(IsLinkedPath(pPath)) {
				if(!m_HandleShellLinks) return CheckState.None;
				pPath = ShellLinkHelper.GetLinkTarget(pPath);
			}
			if(String.IsNullOrEmpty(pPath)) return CheckState.None;
			
			FormatSelectionPath(ref pPath);
			return GetCheckState(pPath, ref pIsSubItemOf);
		}
		
		[System.ComponentModel.Description("Returns the CheckState for the passed path.")]
		public CheckState IsPathSelected(string aPath) {
			bool IsSubItemOf;
			return this.PathSelected(aPath, out IsSubItemOf);
		}
		
		internal CheckState GetItemCheckState(ItemIdList pItemList) {
			if(pItemList == null) return CheckState.None;
			
			ShellFolder mstat = pItemList.SpecialFolder;
			switch(mstat) {
				case ShellFolder.Desktop:
				case ShellFolder.Drives:
					// Desktop and Drives are shown as partly selected whenever any drive path is
					// selected, since they can never be selected whole.
					if(IsLocalPathSelected) return CheckState.Grayed;
					return CheckState.None;
				
				case ShellFolder.Network:
					if(IsUNCPathSelected) return CheckState.Grayed;
					return CheckState.None;
			}
			
			string sPath = pItemList.Path;
			
			bool IsSubItemOf = false;
			if(!String.IsNullOrEmpty(sPath)) {
				return PathSelected(sPath, out IsSubItemOf);
			}
			else
				return CheckState.None;
		}
		
		/// <summary>Returns a value if the path is a folder link containing a target.lnk file.</summary>
		/// <param name="sFQPath">Path to check.</param>
		/// <returns>true if the path contains a target.lnk file otherwise false.</returns>
		/// <exception cref="System.ArgumentNullException">If <paramref name="sFQPath"/> is null or empty.</exception>
		protected static bool IsLinkedPath(string sFQPath) {
			if(String.IsNullOrEmpty(sFQPath)) throw new ArgumentNullException("sFQPath");
			String s;
			if(sFQPath.EndsWith("*",StringComparison.Ordinal))
				s = sFQPath.Substring(0, sFQPath.Length - 1);
			else
				s = PathCollection.IncludeTrailingPathDelimiter(sFQPath);
			// A folder shortcut is recognised by a "target.lnk" file inside it.
			return File.Exists(s + "target.lnk");
		}
		
		/// <summary>Is called by an external shell operation if a path is renamed.</summary>
		/// <param name="pOldPath">The old path.</param>
		/// <param name="pNewPath">The new path.</param>
		public override void PathWasRenamed(string pOldPath, string pNewPath) {
			// Renamed entries are collected first and re-added after the loop, because AddPath
			// inside the loop would change the list while it is being walked by index.
			List<string> SubPathsOfPNewPath = new List<string>();
			
			for(int i = 0; i < Count; i++) {
				// Removing at i shifts the later entries down one, so i is stepped back to visit
				// the entry that moved into slot i.
				string Path = this[i];
				if(Path.Equals(pOldPath, StringComparison.OrdinalIgnoreCase)) {
					BaseRemoveAt(i);
					SubPathsOfPNewPath.Add(pNewPath);
					i--;
					continue;
				}
				// Only entries below the old folder are rebased; the separator is appended so a
				// sibling such as "C:\ab" is not taken as a child of "C:\a". This test is case
				// sensitive while the exact match above ignores case.
				if(!Path.StartsWith(pOldPath + "\\", StringComparison.Ordinal))
					continue;
				// Example: old "C:\a", new "C:\b", entry "C:\a\x\*" becomes "C:\b\x\*".
				Path = pNewPath + Path.Substring(pOldPath.Length);
				BaseRemoveAt(i);
				SubPathsOfPNewPath.Add(Path);
				i--;
			}
			
			foreach(string path in SubPathsOfPNewPath) {
				AddPath(path);
			}
		}
	
		///<summary>Converts a boolean value to a CheckState.</summary>
		///<param name="p_Value">Value to convert.</param>
		///<returns>CheckState.Checked if value is true otherwise CheckState.UnChecked.</returns>
		public static CheckState BoolToSelectionState(bool p_Value) {
			return (p_Value)?CheckState.Checked:CheckState.UnChecked;
		}

		/// <summary>Sends all registered callbacks the update is finished.</summary>
		public override void EndUpdate() {
			base.EndUpdate();
			if(!IsUpdating())
				OnSelectionChanged();
		}

		/// <summary>Adds a entry to the internal list as path name.</summary>
		/// <param name="p_Path">Path to add.</param>
		[System.ComponentModel.Description("Adds a path to the list of selected paths.")]
		public override void AddPathToSelection(string p_Path) {
			AddPathToSelection(p_Path, false);
		}
		
		private void AddPathToSelection(string pPath, bool pDoNotResetUpdatingFlag)
	  {
			if(String.IsNullOrEmpty(pPath)) return;
			BeginUpdate();
			m_CurrentlyUpdating = true;
			try {
			
			if(IsLinkedPath(pPath) && m_HandleShellLinks)
				pPath = ShellLinkHelper.GetLinkTarget(pPath);
			
			if(!FormatSelectionPath(ref pPath)) return; // Not a valid file or folder path
			
			bool mIsSubItemOf;
			CheckState SelectionState = PathSelected(pPath, out mIsSubItemOf);
			
			// Already fully selected, either directly or through a selected ancestor, so adding
			// again would count the size twice.
			if(SelectionState == CheckState.Checked) return; // Already added

			// Partly selected: the child entries are removed (subtracting their sizes) before the
			// folder itself is added, so nothing is counted twice.
			if(SelectionState == CheckState.Grayed)
				RemoveSubFolders(pPath);
			
			CalculateAndUpdateSize(pPath, false);
			
			AddPath(pPath);
			
			// After adding, the parent folder may now be complete; CompletePathSelected climbs to
			// the highest complete folder so its children can be folded into one wildcard entry.
			if(IsItemFullSelected(pPath)) {
				string ParentPath;
				try {
				if(String.IsNullOrEmpty(pPath)) return;
				
				ParentPath = pPath.TrimEnd(new char[] { '*' });
				ParentPath = PathCollection.ExcludeTrailingPathDelimiter(ParentPath);
				ParentPath = CompletePathSelected(ParentPath);
				}
				catch(ArgumentNullException ex) {
					// Only a null-argument error whose message mentions "Folder" ends the climb
					// quietly; any other one is thrown again.
					if (!ex.Message.Contains("Folder"))
						throw new ArgumentNullException(ex.Message, ex);
					return;
				}
				
				// The recursive call passes true so the updating flag stays set until the
				// outermost call finishes, keeping CompletedSizeCalculation from firing part way
				// through.
				if (!PathCollection.SamePath(ParentPath, pPath))
					AddPathToSelection(ParentPath, true);
			}
			
			}
			finally {
			  // Only the outermost call clears the flag, and it does so before EndUpdate so the
			  // end-of-update handling sees a finished state.
			  if (!pDoNotResetUpdatingFlag)
			    m_CurrentlyUpdating = false;
				EndUpdate();
				if (!pDoNotResetUpdatingFlag)
					OnCompletedSizeCalculation();
			}
		}
		
		/// <summary>Removes an entry from the internal list by index and recalculates size and listitems.</summary>
		/// <param name="pIndex">Index of selected files list to remove.</param>
		/// <exception cref="System.ArgumentOutOfRangeException">If <paramref name="pIndex"/> is negative or outside bounds.</exception>
		protected void DeleteEntry(int pIndex) {
			DeleteEntry(pIndex, true);
		}

		/// <summary>Removes an entry from the internal list by index and recalculates size and listitems.</summary>
		/// <param name="pIndex">Index of selected files list to remove.</param>
		/// <param name="pCalculateSizeAndCount">True to subtract the size and count of the entry.</param>
		/// <exception cref="System.ArgumentOutOfRangeException">If <paramref name="pIndex"/> is negative or outside bounds.</exception>
		protected void DeleteEntry(int pIndex, bool pCalculateSizeAndCount) {
			string pPath = BaseGetKey(pIndex);
			
			if(CalculateSelectedFiles && pCalculateSizeAndCount)
				CalculateAndUpdateSize(pPath, true);
			
			Delete(pIndex);
		}
		
		/// <summary>Remove item from selection list via full qualified path.</summary>
		/// <param name="pPath">Path to remove.</param>
		/// <exception cref="System.ArgumentNullException">If <paramref name="pPath"/> is null.</exception>
		[System.ComponentModel.Description("Remove item from selection list via full qualified path.")]
		public override void RemovePathFromSelection(string pPath) {
			RemovePathFromSelection(pPath, false);
		}
		
		private void RemovePathFromSelection(string pPath, bool pDoNotResetUpdatingFlag) {
			BeginUpdate();
			try {
				if(String.IsNullOrEmpty(pPath)) throw new ArgumentNullException("pPath");
				pPath = PathCollection.ExcludeTrailingPathDelimiter(pPath.TrimEnd(new char[] { '*' }));
			
				string sPath = pPath;
				
				if(IsLinkedPath(sPath)) {
					if(m_HandleShellLinks)
						sPath = ShellLinkHelper.GetLinkTarget(sPath);
				}
				
				bool mIsSubItemOf;
				CheckState SelectionState = PathSelected(sPath, out mIsSubItemOf);
				
				if(SelectionState == CheckState.UnChecked) return; // item not selected
				
				if(SelectionState == CheckState.Checked ||
			       SelectionState == CheckState.None)
				{
					string ParentPath = !pPath.EndsWith("*",StringComparison.Ordinal)
						? Path.GetDirectoryName(pPath)
						: PathCollection.GetParentPathFromPath(pPath);
					
					// When the parent counts as fully selected and the path is a direct entry, the
					// parent's total is taken away before the entry itself is removed.
					if(IsPathSelected(ParentPath) == CheckState.Checked && 
					   String.Compare(pPath, ParentPath, StringComparison.OrdinalIgnoreCase) != 0 &&
					   !mIsSubItemOf)
						CalculateAndUpdateSize(ParentPath, true);
					
					
					// The path is selected only through an ancestor wildcard: its siblings are
					// added one by one, climbing while each parent is selected, and then the
					// topmost wildcard that covered it is deleted without subtracting again.
					if(mIsSubItemOf)
					{
						sPath = AddAllExclude(PathCollection.GetParentPathFromPath(pPath), pPath);
						CalculateAndUpdateSize(pPath, true);
						FormatSelectionPath(ref sPath);

						int index = IndexOf(sPath);
						
						if(index >= 0) {
							DeleteEntry(index, false);
						}
					}
					else {
						FormatSelectionPath(ref sPath);
						
						int index = IndexOf(sPath);
						
						// An entry whose state is None no longer exists on disk, so its size is
						// not subtracted.
						if(index >= 0)
							DeleteEntry(index, (SelectionState != CheckState.None));
					}
				}
				
				if(SelectionState == CheckState.Grayed)
					RemoveSubFolders(sPath);
			}
			finally {
				EndUpdate();
				// Unlike the add path, the flag is cleared after EndUpdate here.
				if (!pDoNotResetUpdatingFlag)
				{
				  m_CurrentlyUpdating = false;
				  OnCompletedSizeCalculation();
				}
			}
		}
		
		/// <summary>
		/// Tests if all child items of a path are in selection list.
		/// </summary>
		/// <param name="p_Path">The path to complete if complete.</param>
		/// <returns>Complete path if complete otherwise ipput path.</returns>
		/// <exception cref="ArgumentNullException">If p_Path is null.</exception>
		protected override string CompletePathSelected(string p_Path) {
			// Example: "C:\a\b\*" tests the siblings of "C:\a\b" inside "C:\a".
			if(String.IsNullOrEmpty(p_Path)) throw new ArgumentNullException("p_Path");
			
			string mDir = Path.GetDirectoryName(p_Path);
			
			string mExPath = p_Path.TrimEnd(new char[] { Path.DirectorySeparatorChar }).TrimEnd(new char[] { '*' });
			
			return CompletePathSelectedExclude(mDir, mExPath);
		}
		
		/// <summary>
		/// Tests if all child items of a path are in selection list. 
		/// The property pExFolder will not tested.
		/// </summary>
		/// <param name="pFolder">The path to complete if complete.</param>
		/// <param name="pExFolder">The path there the child items will not be tested.</param>
		/// <returns>pExFolder if pFolder is complete or when it is the root path otherwise pFolder.</returns>
		/// <exception cref="ArgumentNullException">If pFolder or pExFolder is null.</exception>
		protected string CompletePathSelectedExclude(string pFolder, string pExFolder) {
			if(String.IsNullOrEmpty(pFolder))
				throw new ArgumentNullException("pFolder");

			if(String.IsNullOrEmpty(pExFolder))
				throw new ArgumentNullException("pExFolder");

			bool b = true;
			if(pFolder.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
				pFolder = PathCollection.ExcludeTrailingPathDelimiter(pFolder);
				
			if(Directory.Exists(pFolder)) {
				string[] path = 
					Directory.GetFileSystemEntries(PathCollection.IncludeTrailingPathDelimiter(pFolder));
				for(int i = 0; i < path.Length; i++) {
					string tpath = path[i];
					if(tpath.Equals(pExFolder, StringComparison.OrdinalIgnoreCase))
						continue;
					
					// The excluded child is skipped because it is the one just completed; any
					// incomplete sibling ends the climb at pExFolder.
					b &= CompleteChildPathSelected(tpath);
					if(!b)
						return pExFolder;
				}
			}
			
			if((!b) || (pFolder == pExFolder))
				return PathCollection.IncludeTrailingPathDelimiter(pExFolder);
			
			// A root has no directory name, so the climb stops there.
			if(Path.GetDirectoryName(pFolder) == null)
				return PathCollection.IncludeTrailingPathDelimiter(pFolder);
			
			// The folder is complete, so the check moves one level up with this folder as the
			// excluded child.
			return CompletePathSelectedExclude(Path.GetDirectoryName(pFolder), pFolder);
		}
		
		/// <summary>Resets the size informations.</summary>
		private new void Clear() {
			// Subtracting the current value resets each counter with an atomic add.
			Interlocked.Add(ref m_FileCount, -m_FileCount);
			Interlocked.Add(ref m_FolderCount, -m_FolderCount);
			Interlocked.Add(ref m_Size, -m_Size);
		}
		
		/// <summary>Sends all registered callbacks the selection has changed.</summary>
		protected void OnSelectionChanged() {
			if(SelectionChanged != null) SelectionChanged(this, new EventArgs());
		}
		
		/// <summary>Returns true, if files on local drives are selected.</summary>
		[System.ComponentModel.Description("Returns true, if files on local drives are selected.")]
		[System.ComponentModel.Browsable(false)]
		[
		System.ComponentModel.EditorBrowsable
		(System.ComponentModel.EditorBrowsableState.Never)
		]
		[
		System.ComponentModel.DesignerSerializationVisibility
		(System.ComponentModel.DesignerSerializationVisibility.Hidden)
		]
		public bool IsLocalPathSelected {
			get {
				foreach(String NextValue in this) {
					// Treats a drive letter entry such as "C:\x" as local; entries are assumed to
					// be at least two characters long.
					if(NextValue[1].CompareTo(':') == 0)
						return true;
				}
				return false;
			}
		}
		
		/// <summary>Returns true, if files on UNC paths are selected.</summary>
		[System.ComponentModel.Description("Returns true, if files on UNC paths are selected.")]
		[System.ComponentModel.Browsable(false)]
		[
		System.ComponentModel.EditorBrowsable
		(System.ComponentModel.EditorBrowsableState.Never)
		]
		[
		System.ComponentModel.DesignerSerializationVisibility
		(System.ComponentModel.DesignerSerializationVisibility.Hidden)
		]
		public bool IsUNCPathSelected {
			get {
				foreach(String NextValue in this) {
					if(NextValue[0].CompareTo('\\') == 0)
						if(NextValue[1].CompareTo('\\')	== 0)
							return true;
				}
				return false;
			}
		}
		
		/// <summary>
		/// Fires after the size calculation is done
		/// </summary>
		[System.ComponentModel.Category("ShellBrowser")]
		public event EventHandler CompletedSizeCalculation;
		
		/// <summary>
		/// Fires when the selection has changed
		/// </summary>
		[System.ComponentModel.Category("ShellBrowser")]
		public event EventHandler SelectionChanged;
		
		/// <summary>Gets a enumerator over all items.</summary>
		/// <returns>A enumerator over all items.</returns>
		public IEnumerable<string> GetFileEnumerator() {
			return new PathEnumerator(this);
		}
	}
}
