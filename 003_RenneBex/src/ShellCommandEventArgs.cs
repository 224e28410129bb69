using System;
using System.ComponentModel;

namespace RenneBex
{
	/// <summary>
	/// Result of an executed shell command: its verb, the paths it ran on and whether it succeeded.
	/// </summary>
	[Description("The ShellCommandEventArgs contains data for the AfterShellCommand event.")]
	public class ShellCommandEventArgs : EventArgs
	{
		private readonly string m_Verb;
		private readonly PathCollection m_Paths;
		private readonly Exception m_Error;
		private readonly bool m_CommandSucceeded;

		public ShellCommandEventArgs(string verb, PathCollection paths, Exception error, bool commandSucceeded)
		{
			m_Verb = verb;
			m_Paths = paths;
			m_CommandSucceeded = commandSucceeded;
			m_Error = error;
		}

		public string Verb
		{
			get { return m_Verb; }
		}

		public PathCollection Paths
		{
			get { return m_Paths; }
		}

		/// <summary>
		/// The exception the command failed with, or null.
		/// </summary>
		public Exception Error
		{
			get { return m_Error; }
		}

		public bool CommandSucceeded
		{
			get { return m_CommandSucceeded; }
		}
	}
}
