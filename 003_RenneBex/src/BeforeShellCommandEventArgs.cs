using System;
using System.ComponentModel;


namespace RenneBex
{
    [Description("The BeforeShellCommandEventArgs contains data for the BeforeShellCommand event.")]
    public class BeforeShellCommandEventArgs : EventArgs
    {
        private string m_Verb;
        private PathCollection m_Paths;
        private bool m_ExecuteShellCommand;


        public string Verb
        {
            get
            {
                return m_Verb;
            }
        }

        public PathCollection Paths
        {
            get
            {
                return m_Paths;
            }
        }

        public bool ExecuteShellCommand
        {
            get
            {
                return m_ExecuteShellCommand;
            }
            set
            {
                m_ExecuteShellCommand = value;
            }
        }

        /// <summary>
        /// Execution defaults to true, so handlers must set ExecuteShellCommand to false to
        /// suppress the command.
        /// </summary>
        public BeforeShellCommandEventArgs(string verb, PathCollection paths)
        {
            m_ExecuteShellCommand = true;
            m_Verb = verb;
            m_Paths = paths as PathCollection;
        }
    }
}
