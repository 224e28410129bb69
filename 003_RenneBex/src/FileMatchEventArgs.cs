/*
 * Event data naming one file, with a flag that handlers may change saying whether the file meets
 * the search criterion.
 */
using System;

namespace RenneBex
{
	public partial class FileMatchEventArgs : EventArgs
	{
		readonly string _File;
		bool _FileMatchesSearchCriterion;

		public FileMatchEventArgs(string p_File)
		{
			_File = p_File;
			// The file counts as matching unless a handler clears the flag.
			_FileMatchesSearchCriterion = true;
		}

		public string File
		{
			get { return _File; }
		}

		public bool FileMatchesSearchCriterion
		{
			get { return _FileMatchesSearchCriterion; }
			set { _FileMatchesSearchCriterion = value; }
		}
	}
}
