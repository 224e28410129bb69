using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing.Design;
using System.Text.RegularExpressions;

namespace RenneBex
{
	/// <summary>
	/// This class declares the properties which are needed to specify which
	/// PIDLs should be included/filtered. You can use the properties
	/// either within your code or use the designer to specify
	/// the filter criterias.
	/// </summary>
	[ToolboxItem(false)]
	public class ShellItemFilter :  Component
	{
		/// <summary>
		/// A struct held by value, so assigning its fields here changes this filter's copy only.
		/// </summary>
		ShellListParentFolderItem.FilterSettings settings;
		#region IncludeFlags

		string pattern;
		Regex filterRegex;

		bool isFileSystemOnly = false;

		internal ShellBrowser Browser
		{
			get { return settings.Browser; }
			set { settings.Browser = value; }
		}

		internal ShellBrowser ShellBrowser
		{
			set { Browser = value; }
		}

		/// <summary>
		/// Controls, if files should be included
		/// </summary>
		[Browsable(true), DefaultValue(true), Description("If set to true, files will be shown in the control")]
		public bool ShowFiles
		{
			get { return settings.ShowFiles; }
			set
			{
				if (settings.ShowFiles != value)
				{
					settings.ShowFiles = value;
					OnFilterChanged();
				}
			}
		}

		/// <summary>
		/// Controls, if folders should be included
		/// </summary>
		[DefaultValue(true), Description("Allow folders in the control.")]
		public bool ShowFolders
		{
			get { return showFolders; }
			set
			{
				if (showFolders != value)
				{
					showFolders = value;
					OnFilterChanged();
				}
			}
		}

        /// <summary>
        /// Controls, if hidden files and folders should be included.
        /// </summary>
		[DefaultValue(true), Description("Is set to 'true', hidden elements will also be shown")]
		public bool ShowHidden
		{
			get { return settings.ShowHidden; }
			set
			{
				if (settings.ShowHidden != value)
				{
					settings.ShowHidden = value;
					OnFilterChanged();
				}
			}
		}

        /// <summary>
        /// Controls, if the network neighbourgood should be included.
        /// </summary>
		[DefaultValue(true), Description("If set to 'false', the Network Neighbourhood will be hidden")]
		public bool ShowNethood
		{
			get { return settings.ShowNethood; }
			set
			{
				if (settings.ShowNethood != value)
				{
					settings.ShowNethood = value;
					OnFilterChanged();
				}
			}
		}

		/// <summary>
		/// Controls, if the recycle bin shoud be included.
		/// </summary>
        [DefaultValue(true), Description("If set to true, the recycle bin will be visible, otherwise hidden")]
		public bool ShowRecycleBin
		{
			get { return settings.ShowRecycleBin; }
			set
			{
				if (settings.ShowRecycleBin != value)
				{
					settings.ShowRecycleBin = value;
					OnFilterChanged();
				}
			}
		}
		#endregion

		#region OtherFilters
		/// <summary>
		/// Use FileSystemOnly to specify, if only file system objects should be displayed.
		/// </summary>
		[DefaultValue(false), Description("Use FileSystemOnly to specify, if only file system objects should be displayed.")]
		public bool FileSystemOnly
		{
			get { return isFileSystemOnly; }
			set
			{
				if (isFileSystemOnly != value)
				{
					isFileSystemOnly = value;
					OnFilterChanged();
				}
			}
		}

		/// <summary>
		/// Allows you to filter objects by filename patterns. E.g. <c>'*.png;*.jpg'</c>
		/// </summary>
		[DefaultValue(null), Description("Allows you to filter objects by filename patterns. E.g. '*.png;*.jpg'")]
		public string FilePatternFilter
		{
			get { return pattern; }
			set
			{
				// Setting the same pattern again neither rebuilds the regex nor raises
				// FilterChanged.
				if (string.Equals(pattern, value))
					return;
				pattern = value;
				// The regex is derived from the pattern, so setting FilePatternFilter replaces any
				// regex assigned through FilterRegex.
				filterRegex = ShellBrowserBase.Filter2Regex(value);
				OnFilterChanged();
			}
		}


		/// <summary>
		/// Allows you to filter objects by regular expressions. Use this property within your code.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden),
			Description("Allows you to filter objects by regular expressions. Use this property within your code."),
			Category("ShellBrowser")]
		public Regex FilterRegex
		{
			get { return filterRegex; }
			set
			{
				// Always raises FilterChanged, even when the same instance is assigned, and leaves
				// FilePatternFilter unchanged.
				filterRegex = value;
				OnFilterChanged();
			}
		}
		#endregion

		internal ItemIdList ParentFolder
		{
			// Reads and writes the shared browser's folder, so it depends on the browser being
			// set.
			get { return settings.Browser.FolderIdList; }
			set { settings.Browser.FolderIdList = value; }
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		public ShellItemFilter()
			: this(new ShellBrowser())
		{}

		/// <summary>
		/// Constructor
		/// </summary>		
		public ShellItemFilter(ShellBrowser pShellBrowser)
		{
			// Fields are set directly first so the property setters below find equal values and
			// raise no FilterChanged during construction.
			settings = new ShellListParentFolderItem.FilterSettings();
			settings.ShowFiles = true;
			showFolders = true;
			settings.ShowHidden = true;
			settings.ShowNethood = true;
			settings.ShowRecycleBin = true;
			settings.Browser = pShellBrowser;
			this.ShowFiles = true;
			this.ShowFolders = true;
			this.ShowHidden = true;
			this.ShowNethood = true;
			this.ShowRecycleBin = true;
		}

		protected virtual void OnFilterChanged()
		{
			if (FilterChanged != null)
				FilterChanged(this, new EventArgs());
		}

        /// <summary>
        /// Checks if the <paramref name="path"/> matches the current filter.
        /// If so, or if no filter is set, <see langword="true"/> is returned.
        /// </summary>
        /// <param name="path">The string to check against.</param>        
		internal bool IsPatternFound(string path)
		{
			if (filterRegex == null)
				return true;

			// The regex must not see a null string; IsIncluded checks ObjectName before calling
			// this.
			return filterRegex.Match(path).Success;
		}

		/// <summary>
		/// Kept outside FilterSettings, unlike the other Show flags.
		/// </summary>
		bool showFolders;

		/// <summary>
		/// This method checks whether the relative pidl should be added to the list..
		/// Within a derived class you can override this and 
		/// return <see langword="true"/> or <see langword="false"/>.
		/// If this method is overriden in a derived class:
		/// all&#160;other flags like <see cref="ShowFiles"/> or <see cref="ShowFolders"/> are ignored.
		/// </summary>
        /// <param name="relativePidl">The child PIDL</param>
		/// <returns><see langword="true"/> if the specified PIDL should be shown. Otherwise <see langword="false"/>.</returns>
		protected internal virtual bool IsIncluded(ItemIdList relativePidl)
		{
			if (relativePidl == null)
				return false;

			if (relativePidl.IsInvalid)
				return false;

			// Inside the Drives folder every valid child is shown, so none of the flags below
			// apply there.
			if (Browser.SpecialFolder == ShellFolder.Drives)
				return true;
            
            // The browser is repointed at the child; every following check reads this child's
            // state, so this must precede them.
            Browser.ItemIdList = relativePidl;

            if (!ShowFiles)
            {
                if (!Browser.IsFolder)
                    return false;
            }

            if (!ShowFolders)
            {

                if(Browser.IsFolder)
                    return false;
            }

			if (!ShowHidden)
			{
				if (Browser.IsHidden())
					return false;
			}
			
			if (!ShowRecycleBin)
			{
				if (Browser.SpecialFolder == ShellFolder.BitBucket)
					return false;
			}

			if (!ShowNethood)
			{
				if (Browser.SpecialFolder == ShellFolder.Nethood)
					return false;
			}

			// Network uses the same ShowNethood flag as Nethood, so one switch hides both.
			if (!ShowNethood)
			{
				if (Browser.SpecialFolder == ShellFolder.Network)
					return false;
			}

            if (isFileSystemOnly)
            {
                // Items that are file system objects or contain them pass; this keeps folders that
                // lead to files.
                if (!(Browser.HasAttributes(SFGAOF.SFGAO_FILESYSTEM) | Browser.HasAttributes(SFGAOF.SFGAO_FILESYSANCESTOR)))                
                    return false;                
            }
            
            // These two are excluded only when ShowNethood is false.
            if (!ShowNethood && Browser.SpecialObject == ShellFolder.Nethood)
                return false;
            
            if (!ShowNethood && Browser.SpecialFolder == ShellFolder.Network) 
                return false;
            
			//we have to check the object name, since Regex-classes throws an exception if an object name is null..
			if (!string.IsNullOrEmpty(Browser.ObjectName))
			{
                // Folders are never tested against the pattern, so a pattern like '*.png' still
                // lets folders show so they can be navigated.
                if (!Browser.IsFolder)
                {
                    if (!IsPatternFound(Browser.ObjectName))
                        return false;
                }
			}
			return true;
		}

        /// <summary>
        /// Checks, of a specified filter is set.
        /// </summary>
        /// <returns>Returns <see langword="true"/> if a filter is set, otherwise <see langword="false"/>.</returns>
		public bool IsSet()
		{
			// Each flag away from its default counts as a set filter.
			if (!ShowFiles)
				return true;
			if (!ShowFolders)
				return true;
			if (!ShowHidden)
				return true;
			if (!ShowNethood)
				return true;
			if (!ShowRecycleBin)
				return true;
			if (this.isFileSystemOnly)
				return true;

			// A pattern is counted through its derived regex; an empty or unconvertible pattern
			// that yields null counts as unset.
			if (FilterRegex != null)
				return true;

			return false;
		}

		/// <summary>
		/// Gets informed, when the filter changes.
		/// </summary>
		[Browsable(false)]
		public event EventHandler FilterChanged;
	}
}
