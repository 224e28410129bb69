using System;
using System.Runtime.InteropServices.ComTypes;
using System.Windows.Forms;

using GdiPlusPixelFormat = System.Drawing.Imaging.PixelFormat;
using System.ComponentModel;
using RenneBex.Com;
using WindowNative;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace RenneBex
{
    /// <summary>
    /// BeforeShellDropEventArgs contains the event data of the BeforeShellDrop event of the
    /// ShellIconView and ShellTreeView controls.
    /// </summary>
    [Description("The BeforeShellDropEventArgs contains data for the BeforeShellDrop event.")]
	public class BeforeShellDropEventArgs : EventArgs
	{
		private PathCollection m_Files;
		private System.Windows.Forms.IDataObject m_DataObject;
		private IShellItem m_Target;
		/// <summary>
		/// Defaults to true, so the drop runs unless a handler clears this.
		/// </summary>
		private bool m_ExecuteShellDrop = true;

		/// <summary>
		/// Constructor of the BeforeShellDropEventArgs class
		/// </summary>
		/// <param name="target">Current hovering shell item, the desitination to drop to.</param>
		/// <param name="files">List of paths of files to drop.</param>
		/// <param name="dataObject">Instance of the data object which contains all information about the dropping.</param>
		public BeforeShellDropEventArgs(IShellItem target, PathCollection files, System.Windows.Forms.IDataObject dataObject) 
        {
            // The arguments are stored as given, without null checks.
            m_Files = files;
            m_Target = target;
            m_DataObject = dataObject;
		}

		/// <summary>
		/// Paths of files which are either droped or pasted to the ShellTreeView or ShellIconView control.
		/// </summary>
		public PathCollection Files { get { return m_Files; } }

		/// <summary>
		/// The shell drop IShellItem (i.e. a folder) where the drop event occurs or hovers (in case of a cut/copy drag operation).
		/// </summary>
		public IShellItem Target { get { return this.m_Target; } }

		/// <summary>
		/// If TRUE then the ShellTreeView or ShellIconView executes the shell drop after the BeforeShellDrop event, otherwise if FALSE the view does not execute the drag and drop! 
		/// </summary>
		public bool ExecuteShellDrop
		{
			get { return m_ExecuteShellDrop; }
			set { m_ExecuteShellDrop = value; }
		}

		/// <summary>
		/// IDataObject reference to allow also to validate the file-paths, to add text-data or other data, or to set the drag-cursor (i.e. indicating which information the destination control will get from the dataobject?).
		/// </summary>
		public System.Windows.Forms.IDataObject DataObject { get { return m_DataObject; } }
	}

	/// <summary>
	/// ContextMenuItemSelectedEventArgs provides the event data of the 
	/// ContextMenuItemSelected events in the ShellIconView, ShellTreeView and 
	/// ShellFolderView controls.
	/// </summary>
    [Description("The ContextMenuItemSelectedEventArgs contains data for the ContextMenuItemSelected event.")]
	public class ContextMenuItemSelectedEventArgs : EventArgs
	{
		private string m_Command;
		/// <summary>
		/// Defaults to false, so the command is not executed unless a handler sets this.
		/// </summary>
		private bool m_ExecuteCommand = false;

		/// <summary>
		/// The constructor of the ContextMenuItemSelectedEventArgs class.
		/// </summary>
		/// <param name="aCommand">Command (Verb) of the context menu item.</param>
		public ContextMenuItemSelectedEventArgs(string aCommand)
		{
			this.m_Command = aCommand;
		}

		/// <summary>
		/// The Command (Verb) of the context menu item.
		/// </summary>
		public string Command { get { return this.m_Command; } }

		/// <summary>
		/// If TRUE then the ShellTreeView or ShellIconView do execute the selected context menu item after
		/// the event ContextMenuItemSelected, when FALSE only the context menu is closed and the selected
		/// command is not executed at all!
		/// </summary>
		public bool ExecuteCommand
		{
			get { return this.m_ExecuteCommand; }
			set { this.m_ExecuteCommand = value; }
		}
	}

	/// <summary>
	/// The SetCursor class can be used with a using statement (C#) to set the current mouse cursor back to the
	/// previous mouse cursor/icon.
	/// </summary>
	public sealed class SetCursor : IDisposable
	{
		/// <summary>
		/// This is the cursor captured at construction, restored on Dispose.
		/// </summary>
		private Cursor m_OldCursor;

		/// <summary>
		/// Constructor of the SetCursor class.
		/// </summary>
		public SetCursor() : this(Cursors.WaitCursor)
		{
		}

		/// <summary>
		/// Constructor of the SetCursor class.
		/// </summary>
		/// <param name="p_NewCursor">New Cursor to set. When not set, the cursor is changed to Cursors.WaitCursor.</param>
		public SetCursor(Cursor p_NewCursor)
		{
			// The current cursor is captured before it is replaced, so Dispose can restore it.
			this.m_OldCursor = Cursor.Current;
			Cursor.Current = p_NewCursor;
		}

		public void Dispose()
		{
			Cursor.Current = this.m_OldCursor;
			this.m_OldCursor = null;
		}
	}
}
