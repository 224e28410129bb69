/*
 * Carries a shell verb and the paths it targets to handlers that run before the command, and lets
 * them stop it. ExecuteShellCommand and Cancel read and write one shared flag, which starts as
 * true. One constructor takes paths directly. The other takes id lists and builds the paths from
 * each item's Path.
 */
using System;
using System.ComponentModel;


namespace RenneBex
{
    [Description("The BeforeShellCommandEventArgs contains data for the BeforeShellCommand event.")]
    public class BeforeShellCommandEventArgs : EventArgs
    {
        private string m_Verb;
        private PathCollection m_Paths;
        /// <summary>
        /// Single backing flag for both ExecuteShellCommand and Cancel, so setting either one
        /// changes the other.
        /// </summary>
        private bool m_ExecuteShellCommand;
        private CysarenItemIdListCollection m_Items;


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
        /// Set to true to stop the command; the inverse of <see cref="ExecuteShellCommand"/>.
        /// </summary>
        public bool Cancel
        {
            get
            {
                return !m_ExecuteShellCommand;
            }
            set
            {
                m_ExecuteShellCommand = !value;
            }
        }

        /// <summary>
        /// The absolute id lists of the objects the command is executed for.
        /// </summary>
        public CysarenItemIdListCollection Items
        {
            get
            {
                return m_Items;
            }
            set
            {
                m_Items = value;
            }
        }

        public BeforeShellCommandEventArgs(string verb, PathCollection paths)
        {
            m_ExecuteShellCommand = true;
            m_Verb = verb;
            // The paths are stored as given, so a null argument leaves Paths null.
            m_Paths = paths as PathCollection;
            // Items starts as an empty collection rather than null.
            m_Items = new CysarenItemIdListCollection();
        }

        /// <summary>
        /// The paths are taken from the id lists of the objects.
        /// </summary>
        public BeforeShellCommandEventArgs(string verb, CysarenItemIdListCollection items) : this(verb, new PathCollection())
        {
            // A null argument becomes an empty collection, which leaves Paths empty. The chained
            // constructor has already made an empty PathCollection, so Paths[i] lines up with
            // Items[i]. For example, three id lists give three paths in the same order.
            m_Items = items ?? new CysarenItemIdListCollection();
            for (int i = 0; i < m_Items.Count; i++)
                m_Paths.Add(m_Items[i].Path);
        }
    }
}
