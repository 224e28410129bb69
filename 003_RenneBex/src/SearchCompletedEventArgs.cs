/*
 * Event data for a finished search, where each constructor sets at most one of the cancelled flag
 * or the error, and the parameterless one sets neither.
 */
using System;

namespace RenneBex
{
	public class SearchCompletedEventArgs : EventArgs
	{
		readonly bool _Cancelled;
		readonly Exception _Error;

		public SearchCompletedEventArgs()
		{
		}

		public SearchCompletedEventArgs(bool p_Cancelled)
		{
			_Cancelled = p_Cancelled;
		}

		public SearchCompletedEventArgs(Exception p_Error)
		{
			_Error = p_Error;
		}

		public bool Cancelled
		{
			get { return _Cancelled; }
		}

		public Exception Error
		{
			get { return _Error; }
		}
	}
}
