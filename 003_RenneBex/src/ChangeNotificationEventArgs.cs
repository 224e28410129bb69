/*
 * Carries one shell change event to OnChange handlers as an event type plus up to two path
 * strings. The constructor stores both paths inside a FileMatchEventArgs.Ref instance, and the
 * read-only properties hand them back unchanged, so handlers see exactly what the caller passed.
 */
using System;
using System.ComponentModel;
using System.IO;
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
    public class ChangeNotificationEventArgs : EventArgs
    {
        #region Fields (2) 

        /// <summary>
        /// Created at field initialisation, so the Ref instance exists before the constructor
        /// writes the two paths into it.
        /// </summary>
        private FileMatchEventArgs.Ref _Ref = new FileMatchEventArgs.Ref();
        private NotificationEvents _Event;

        #endregion Fields 

        #region Constructors (1) 

        /// <summary>
        /// No path is checked or normalised here; aPath2 is stored as given even for events that
        /// have no destination path.
        /// </summary>
        public ChangeNotificationEventArgs(NotificationEvents aEvent, string aPath1, string aPath2)
        {
            _Event = aEvent;
            _Ref.Path = aPath1;
            _Ref.Path2 = aPath2;
        }

        #endregion Constructors 

        #region Properties (3) 

        [Description("Contains the type of the event.")]
        public NotificationEvents Event
        {
            get { return _Event; }
        }

        [Description("The variable path1 contains the path of the file or folder for that the event occurred.")]
        public string Path1
        {
            get { return _Ref.Path; }
        }

        [Description("The variable path2 contains the destination path for the events: FolderRename, FileRename.")]
        public string Path2
        {
            // Path2 is the third constructor argument, read back from the same Ref instance as
            // Path1.
            get { return _Ref.Path2; }
        }

        #endregion Properties 
    }
}
