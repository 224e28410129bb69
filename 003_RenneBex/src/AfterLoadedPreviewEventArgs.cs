using System;

namespace RenneBex
{
	/// <summary>
	/// Raised by ShellFilePreview after a preview was loaded for a file.
	/// </summary>
	public class AfterLoadedPreviewEventArgs : EventArgs
	{
		private readonly string m_Path;
		private readonly bool m_Succeeded;

		public AfterLoadedPreviewEventArgs(string path, bool succeeded)
		{
			m_Path = path;
			m_Succeeded = succeeded;
		}

		public string Path
		{
			get { return m_Path; }
		}

		public bool Succeeded
		{
			get { return m_Succeeded; }
		}
	}
}
