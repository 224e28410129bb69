/*
 * Plays the same role as the path-based change arguments but carries item identifier lists instead
 * of path strings. The event type and both lists are kept together in one FileMatchEventArgs.Pidl
 * field, and the properties only read that field back.
 */
using System;
using System.ComponentModel;
using RenneBex;

namespace RenneBex
{
    /// <summary>
    /// provides a structure for holding the information of a <c>ShellChangeNotifyControl</c>s
    /// <c>OnChange</c> event.
    /// <para>--------------------------------------------------------------------------------</para>
    /// <para>!!! ChangeNotifier server side object, don`t use in client object or in general !!!</para>
    /// </summary>
    [Description("The ChangeNotificationEventArgs contains data for the OnChange event.")]
    public class ChangeNotificationPidlEventArgs : EventArgs
    {
        #region Fields (1) 

        private FileMatchEventArgs.Pidl _Pidl;

        #endregion Fields 

        #region Constructors (1) 

        /// <summary>
        /// Internal, so only code in this assembly builds these arguments; both lists are stored
        /// without any check.
        /// </summary>
        internal ChangeNotificationPidlEventArgs(NotificationEvents aEvent, ItemIdList aPidl1, ItemIdList aPidl2)
        {
            _Pidl.Event = aEvent;
            _Pidl.Pidl1 = aPidl1;
            _Pidl.Pidl2 = aPidl2 as ItemIdList;
        }

        #endregion Constructors 

        #region Properties (3) 

        [Description("Contains the type of the event.")]
        public NotificationEvents Event
        {
            get { return _Pidl.Event; }
        }

        [Description("The variable path1 contains the path of the file or folder for that the event occurred.")]
        public ItemIdList Pidl1
        {
            get { return _Pidl.Pidl1; }
        }

        [Description("The variable path2 contains the destination path for the events: FolderRename, FileRename.")]
        public ItemIdList Pidl2
        {
            // Pidl2 is the second list from the constructor, the counterpart of Path2 in the
            // path-based arguments.
            get { return _Pidl.Pidl2; }
        }

        #endregion Properties 
    }
}
