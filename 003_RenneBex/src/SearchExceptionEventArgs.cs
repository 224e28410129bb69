/*
 * Event data for an exception raised on a file during a search, with the exception and file path
 * fixed at construction and two flags that handlers may set.
 */
using System;

namespace RenneBex
{
	public class SearchExceptionEventArgs : EventArgs
	{
		readonly Exception _Exception;
		readonly string _CurrentFile;
		/// <summary>
		/// Both flags start false until a handler sets them.
		/// </summary>
		bool _ExceptionHandled;
		bool _ExceptionPermanent;

		public Exception Exception
		{
			get { return _Exception; }
		}

		public string CurrentFile
		{
			get { return _CurrentFile; }
		}

		public bool ExceptionHandled
		{
			get { return _ExceptionHandled; }
			set { _ExceptionHandled = value; }
		}

		public bool ExceptionPermanent
		{
			get { return _ExceptionPermanent; }
			set { _ExceptionPermanent = value; }
		}

		public SearchExceptionEventArgs(Exception p_Exception, string p_CurrentFileFullPath)
		{
			_Exception = p_Exception;
			_CurrentFile = p_CurrentFileFullPath;
		}
	}
}
