/*
 * Fills a combo box with recently used file paths read from the per-user open/save MRU registry
 * data, and opens a picked path with its shell default command. SetCurrentActiveFilter parses a
 * dialog-style filter string into the pattern list, marks the cached results dirty on a mode
 * switch, and calls ApplyFilter. ApplyFilter reloads through ShowRecentlyUsedFiles only when the
 * cache is dirty, then shows either every path or only the paths with matching extensions.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace RenneBex.Controls
{
    [System.ComponentModel.ToolboxItem(false)]
    public class RecentlyUsedComboBox : CustomFolderComboBox
    {
        #region internals

        /// <summary>
        /// Holds patterns such as "*.txt"; after SetCurrentActiveFilter it holds either just "*" or
        /// only extension patterns.
        /// </summary>
        private List<string> filter;
        /// <summary>
        /// Starts true, so the first ApplyFilter always loads from the registry.
        /// </summary>
        private bool isFilterDirty;
        /// <summary>
        /// Caches the last ShowRecentlyUsedFiles result; ApplyFilter reuses it while isFilterDirty
        /// is false.
        /// </summary>
        private CysarenItemIdListCollection resultList;

        #endregion

        #region Properties

        public string Filter
        {
            get
            {
                // Each pattern gets a trailing separator, e.g. ["*.txt", "*.doc"] gives
                // "*.txt;*.doc;", and an empty list gives an empty string.
                string r = string.Empty;
                foreach (string s in this.filter)
                {
                    r += s + ";";
                }
                return r;
            }
            set
            {
                SetCurrentActiveFilter(value);
            }
        }

        #endregion

        #region CTor
        public RecentlyUsedComboBox()
        {
            this.filter = new List<string>();
            this.isFilterDirty = true;
        }

        #endregion

        /// <summary>
        /// Returns an empty collection when the MRU key is absent. With "all" only the "*" subkey
        /// is read, and with any other value every subkey except "*" is read. In each subkey that
        /// is read, every value except MRUListEx is taken as a PIDL byte array.
        /// </summary>
        public static CysarenItemIdListCollection ShowRecentlyUsedFiles(string pFilter)
        {
            Microsoft.Win32.RegistryKey regKey;
            CysarenItemIdListCollection tmpList = new CysarenItemIdListCollection();
            //HKEY_CURRENT_USER\Software\Microsoft\Windows\CurrentVersion\Explorer\ComDlg32\OpenSavePidlMRU
            string sRegKey = @"Software\Microsoft\Windows\CurrentVersion\Explorer\ComDlg32\OpenSavePidlMRU";

            regKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(sRegKey);
            if (regKey == null)
                return tmpList;
            string[] regKeys = regKey.GetSubKeyNames();

            for (int rEnum = 0; rEnum < regKeys.Length; rEnum++)
            {
                string s = regKeys[rEnum];

                if (s != "*")
                {
                    if (pFilter != "all")
                    {
                        Microsoft.Win32.RegistryKey tmp = regKey.OpenSubKey(s);
                        string[] valueNames = tmp.GetValueNames();

                        foreach (string valueName in valueNames)
                        {
                            if (valueName != "MRUListEx")
                            {
                                object o = tmp.GetValue(valueName);

                                // A single missing value aborts the whole load with this
                                // exception.
                                if (o == null)
                                    throw new System.NullReferenceException();

                                byte[] arPidl = (byte[])o;

                                // The byte value is copied into unmanaged memory because
                                // ItemIdList is built from a pointer; it owns the memory and
                                // frees it with the COM task allocator.
                                System.IntPtr weeIntPtr = Marshal.AllocCoTaskMem(arPidl.Length);

                                Marshal.Copy(arPidl, 0, weeIntPtr, arPidl.Length);

                                ItemIdList pidl = new ItemIdList(weeIntPtr);

                                tmpList.Add(pidl);
                            }
                        }
                    }
                }
                else if (s == "*" && pFilter == "all")
                {
                    Microsoft.Win32.RegistryKey tmp = regKey.OpenSubKey(s);
                    string[] valueNames = tmp.GetValueNames();

                    foreach (string valueName in valueNames)
                    {
                        if (valueName != "MRUListEx")
                        {
                            object o = tmp.GetValue(valueName);

                            if (o == null)
                                throw new System.NullReferenceException();

                            byte[] arPidl = (byte[])o;

                            System.IntPtr weeIntPtr = Marshal.AllocCoTaskMem(arPidl.Length);

                            Marshal.Copy(arPidl, 0, weeIntPtr, arPidl.Length);

                            ItemIdList pidl = new ItemIdList(weeIntPtr);

                            tmpList.Add(pidl);
                        }
                    }
                }
            }

            return tmpList;
        }

        /// <summary>
        /// The chosen entry (a recently used path) is opened with its default command.
        /// </summary>
        internal override void ActivateSelectedItem(string p_SelItem)
        {
            // Environment variables in the stored path are expanded before parsing, and an
            // unparsable or invalid result opens nothing.
            ItemIdList il = ItemIdList.Parse(System.Environment.ExpandEnvironmentVariables(p_SelItem));
            if (il == null || il.IsInvalid)
                return;

            using (ShellBrowser browser = new ShellBrowser(il))
                browser.InvokeContextMenuCommand(ShellCommand.Default);
            UpdateOverlayTextBox();
        }

        //uses the above method to show results
        public void ApplyFilter()
        {
            Items.Clear();

            Text = string.Empty;

            string loadType = "other";
            // SetCurrentActiveFilter collapses any list that contains "*" to just "*", so this
            // test selects all-files mode.
            if (this.filter.Contains("*"))
            {
                loadType = "all";     // display all files
            }

            // Only the first call or a mode switch reloads. Moving from one extension set to
            // another reuses resultList, because extension mode already holds the entries from
            // every non-"*" subkey.
            if (this.isFilterDirty)
            {
                this.resultList = ShowRecentlyUsedFiles(loadType);
                this.isFilterDirty = false;
            }

            if (loadType.Equals("other", System.StringComparison.Ordinal))
            {
                // by this point filter can only contain file types
 
                ItemIdList item;
                //display matching files
                foreach (ItemIdList tmp1 in this.resultList)
                {
                    item = tmp1;

                    foreach (string s in this.filter)
                    {
                        // Keeps the text from the first dot, e.g. "*.txt" becomes ".txt". A
                        // pattern with no dot makes IndexOf return -1, and Substring then throws
                        // ArgumentOutOfRangeException.
                        string tmp = s.Substring(s.IndexOf('.'));

                        // This is a case-sensitive suffix test on the full path, and a path that
                        // matches two patterns is added twice.
                        if (item.Path.EndsWith(tmp))
                        {
                            Items.Add(item.Path);
                        }
                    }
                }
            }
            else
            {
                //display everything
                ItemIdList item;
                foreach (ItemIdList tmp1 in resultList)
                {
                    item = tmp1;
                    Items.Add(item.Path);
                }
            }
        }

        //this is used for selecting the filter that is used to limit
        //the files displayed
        public void SetCurrentActiveFilter(string inFilter)
        {
            //strip unnecessary chars from filter
            if (inFilter.Contains("(") && inFilter.Contains(")"))
            {
                // Keeps only the text between "(" and the following ")", e.g. "Text files
                // (*.txt;*.log)" becomes "*.txt;*.log".
                inFilter = inFilter.Remove(0, inFilter.IndexOf('(') + 1);
                inFilter = inFilter.Remove(inFilter.IndexOf(')'));
            }

            // Normalizing an empty value to "*" also keeps the last-character check below from
            // indexing an empty string.
            if (string.IsNullOrEmpty(inFilter) || inFilter == "*.*")
                inFilter = "*";

            //we need to reprocess the data ? (if dirty and filter != *)
            if (this.filter.Count > 0 && this.filter[0] == "*" && inFilter != "*")
                this.isFilterDirty = true;
            else if (this.filter.Count > 0 && this.filter[0] != "*" && inFilter == "*")
                this.isFilterDirty = true;

            // The list is cleared only now because the dirty test above reads its previous first
            // entry. That test asks for a reload only on a switch between "*" and extension mode,
            // since the two modes read different registry subkeys.
            this.filter.Clear();
            

            string singleFilter;

            //we can have multiple filters seperated by ; 
            if(inFilter[inFilter.Length - 1].Equals(';') == false)
                inFilter += ";";
            
            // For example, "*.txt;*.doc" becomes "*.txt;*.doc;", and the loop yields "*.txt" and
            // then "*.doc" before IndexOf returns -1. An empty segment gives index 0 and also ends
            // the loop, so "*.txt;;*.doc" keeps only "*.txt".
            int i = inFilter.IndexOf(';');
            while (i > 0)
            {
                singleFilter = inFilter.Substring(0, i);
                inFilter = inFilter.Remove(0, i + 1);
                i = inFilter.IndexOf(';');

                this.filter.Add(singleFilter);
            }

            //we need to do some more processing
            //if filter contains a * then all files must be displayed
            if (this.filter.Contains("*"))
            {
                this.filter.Clear();
                this.filter.Add("*");
            }

            ApplyFilter();
        }
    }
}
