using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.ComponentModel;

namespace RenneBex
{
	/// <summary>
	/// Options to use when enumerating files and folders.
	/// </summary>
	[DebuggerDisplay("RecursiveSearch={RecursiveSearch} Filter={Filter} (Regex is {FilterRegex}) MaxFileSize={MaxFileSize} MinFileSize={MinFileSize} FilesOnly={FilesOnly}")]
	[TypeConverter(typeof(ExpandableObjectConverter))]
	public class SearchOptions
	{
		private long _MaxFileSize;
		private long _MinFileSize;
		private bool _RecursiveSearch;
		private DateTimeInterval _CreationTimeInterval;
		private DateTimeInterval _AccessTimeInterval;
		private DateTimeInterval _LastWriteTimeInterval;
		private bool myFilesOnly;
		private bool _IncludeHidden;
		private string _Filter;
		private Regex _FilterRegex;
		private bool myFilterIgnoreCase = true;
		private List<string> _FilterList;
		/// <summary>
		/// Null by default; this is reached only through GetFindData and SetFindData.
		/// </summary>
		private WIN32_FIND_DATA? myFindDataFilter = null;

		internal WIN32_FIND_DATA? GetFindData()
		{
			return this.myFindDataFilter;
		}

		internal void SetFindData(WIN32_FIND_DATA? value)
		{
			this.myFindDataFilter = value;
		}

		/// <summary>
		/// The find data of the item being checked by the search, read by the file matcher.
		/// </summary>
		internal WIN32_FIND_DATA? GetFindInfo()
		{
			return GetFindData();
		}

		internal WIN32_FIND_DATA CurrentlySearchedItem
		{
			set { SetFindData(value); }
		}

		public long MaxFileSize
		{
			get
			{
				return this._MaxFileSize;
			}
			set
			{
				this._MaxFileSize = value;
			}
		}

		public long MinFileSize
		{
			get
			{
				return this._MinFileSize;
			}
			set
			{
				this._MinFileSize = value;
			}
		}

		public bool RecursiveSearch
		{
			get
			{
				return this._RecursiveSearch;
			}
			set
			{
				this._RecursiveSearch = value;
			}
		}

		[Browsable(false)]
		[Obsolete("Use Filter")]
		public string[] FilterList
		{
			// Returns a new array on every call, so changes to it do not reach the options.
			get { return _FilterList.ToArray(); }
		}

		[Browsable(false)]
		public DateTimeInterval CreationInterval
		{
			get { return _CreationTimeInterval; }
			set { _CreationTimeInterval = value; }
		}

		[Browsable(false)]
		public DateTimeInterval AccessInterval
		{
			get { return _AccessTimeInterval; }
			set { _AccessTimeInterval = value; }
		}

		[Browsable(false)]
		public DateTimeInterval LastWriteInterval
		{
			get { return _LastWriteTimeInterval; }
			set { _LastWriteTimeInterval = value; }
		}

		/// <summary>
		/// Set this to true if you want to only include files in your search.
		/// </summary>
		[Description("Set this to true if you want to only include files in your search.")]
		[DefaultValue(false)]
		[Category("ShellBrowser")]
		public bool FilesOnly
		{
			get
			{
				return this.myFilesOnly;
			}
			set
			{
				this.myFilesOnly = value;
			}
		}
		/// <summary>
		/// Define a filter like *.txt so that only certain files will be enumerated
		/// </summary>
		[Description("Define a filter like *.txt so that only certain files will be enumerated")]
		[DefaultValue("*")]
		[Category("ShellBrowser")]
		public string Filter
		{
			get { return _Filter; }
			set
			{
				// A null value is stored as an empty string. Every assignment rebuilds FilterRegex
				// and replaces any regex set through RegexPattern.
				this._Filter = value == null ? string.Empty : value;
				_FilterRegex = FilterIgnoreCase
					? ShellBrowserBase.Filter2Regex(value)
					: ShellBrowserBase.Filter2Regex(value, RegexOptions.None);
			}
		}
		[Browsable(false)]
		public Regex FilterRegex
		{
			get { return _FilterRegex; }
			set
			{
				_FilterRegex = value;
			}
		}
		/// <summary>
		/// Set this to check if a string matches a pattern using regular expressions.
		/// </summary>
		[Description("Set the RegexPattern property to match against a regular expression. This property is also set if the 'Filter' property is modified.")]
		[Category("ShellBrowser")]
		public string RegexPattern
		{
			get { return FilterRegex != null ? FilterRegex.ToString() : string.Empty; }
			set
			{
				// An empty pattern clears the regex, so FilterMatches accepts every name.
				FilterRegex = !string.IsNullOrEmpty(value)
					? new Regex(value, FilterIgnoreCase ? RegexOptions.IgnoreCase : RegexOptions.None)
					: null;
				// Filter reads empty afterwards because the active regex no longer comes from it.
				_Filter = string.Empty;
			}
		}
		/// <summary>
		/// Per default this property is true, if the Filter property is set to a wildcard, the files are filtered case-insensitive. If this property is false,
		/// the files returned are case sensitive, e.g. setting Filter to "*.png" will
		/// not return any files with extensions like ".PNG".
		/// </summary>
		[Description("Per default this property is true, if the Filter property is set to a wildcard, the files are filtered case-insensitive. If this property is false,"
			+ "the files returned are case sensitive, e.g. setting Filter to \"*.png\" will "
			+ "notreturn any files with extensions like \".PNG\".")]
		[DefaultValue(true)]
		[Category("ShellBrowser")]
		public bool FilterIgnoreCase
		{
			get { return myFilterIgnoreCase; }
			set
			{
				// The regex is rebuilt only when the flag actually changes. Reassigning Filter, or
				// RegexPattern when the regex was set directly, applies the new case option.
				if (this.myFilterIgnoreCase != value)
				{
					this.myFilterIgnoreCase = value;
					if (string.IsNullOrEmpty(this._Filter) && this._FilterRegex != null)
						this.RegexPattern = this.RegexPattern;
					else
						this.Filter = this.Filter;
				}
			}
		}
		[Description("If this is set to true, the search will include hidden files and folders")]
		[DefaultValue(false)]
		public bool IncludeHidden
		{
			get { return _IncludeHidden; }
			set
			{
				this._IncludeHidden = value;
			}
		}

		/// <summary>
		/// The defaults are a recursive search and no upper size limit. _Filter is set directly, so
		/// FilterRegex stays null and every name matches until Filter or RegexPattern is assigned.
		/// </summary>
		public SearchOptions()
		{
			this._RecursiveSearch = true;
			this._MaxFileSize = long.MaxValue;
			this._Filter = "*";	//By default, every file should be included

			this._FilterList = new List<string>();
		}

		/// <summary>
		/// Fields that Assign does not copy keep their field defaults, so FilterIgnoreCase starts
		/// true.
		/// </summary>
		public SearchOptions(SearchOptions other)
		{
			this.Assign(other);
		}

		/// <summary>
		/// Copies the filter text and regex, the size limits, hidden, recursion and files-only flags,
		/// and the intervals. The intervals are shared references, while the filter list becomes a
		/// new list.
		/// </summary>
		public void Assign(SearchOptions other)
		{
			this._Filter = other._Filter;
			this._FilterRegex = other._FilterRegex;
			this._MaxFileSize = other._MaxFileSize;
			this._MinFileSize = other._MinFileSize;
			this._FilterList = new List<string>(other._FilterList);
			this._IncludeHidden = other._IncludeHidden;
			this._LastWriteTimeInterval = other._LastWriteTimeInterval;
			this._AccessTimeInterval = other._AccessTimeInterval;
			this._CreationTimeInterval = other._CreationTimeInterval;
			this._RecursiveSearch = other._RecursiveSearch;
			this.myFilesOnly = other.myFilesOnly;
		}

		/// <summary>
		/// A null regex matches every name.
		/// </summary>
		public bool FilterMatches(string p_ObjectName)
		{
			return FilterRegex == null
					|| FilterRegex.Match(p_ObjectName).Success;
		}
	}
}
