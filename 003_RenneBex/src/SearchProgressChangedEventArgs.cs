/*
 * Progress event data for a search, where the last file seen, the current folder and an estimated
 * percentage are fixed at construction and the match count stays settable.
 */
using System;

namespace RenneBex
{
	public class SearchProgressChangedEventArgs : EventArgs
	{
		readonly string _LastSeenFile;
		readonly string _CurrentFolder;
		readonly int _PercentageEstimated;
		/// <summary>
		/// Neither constructor sets this field, so it is 0 until assigned.
		/// </summary>
		int _MatchCount;

		/// <summary>
		/// Chains to the full constructor with a percentage of 0.
		/// </summary>
		public SearchProgressChangedEventArgs(string p_LastSeenFile, string p_CurrentFolder)
			: this(p_LastSeenFile, p_CurrentFolder, 0)
		{
		}
		
		public SearchProgressChangedEventArgs(string p_LastSeenFile, string p_CurrentFolder, int p_PercentageEstimated)
		{
			_CurrentFolder = p_CurrentFolder;
			_PercentageEstimated = p_PercentageEstimated;
			_LastSeenFile = p_LastSeenFile;
		}

		public string LastFileSeen
		{
			get { return _LastSeenFile; }
		}

		public string CurrentFolder
		{
			get { return _CurrentFolder; }
		}

		public int PercentageEstimated
		{
			get { return _PercentageEstimated; }
		}

		public int MatchCount
		{
			get { return _MatchCount; }
			set { _MatchCount = value; }
		}
	}
}
