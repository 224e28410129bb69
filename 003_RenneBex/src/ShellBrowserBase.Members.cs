using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Threading;

namespace RenneBex
{
   public partial class ShellBrowserBase
   {
      /// <summary>
      /// Creates a <see cref="ShellBrowserBase"/> object with the same folder, object and options as <paramref name="source"/>.
      /// </summary>
      protected ShellBrowserBase(ShellBrowserBase source) : this()
      {
         if (source == null)
            return;

         mErrorMode = source.mErrorMode;
         myFileSystemOnly = source.myFileSystemOnly;
         Filter = source.Filter;
         if (!RenneBex.ItemIdList.IsNullOrInvalid(source.myFolderIdList))
         {
            myFolderIdList = new ItemIdList(source.myFolderIdList);
            FolderInterface = source.FolderInterface;
         }

         if (!RenneBex.ItemIdList.IsNullOrInvalid(source.m_ItemIdList))
            m_ItemIdList = new ItemIdList(source.m_ItemIdList);
      }

      /// <summary>
      /// Fired before a shell command is executed; handlers may cancel it.
      /// </summary>
      [Category("ShellBrowser"), Description("Fired before a shell command is executed. Set Cancel to stop it.")]
      public event EventHandler<BeforeShellCommandEventArgs> BeforeShellCommand;

      /// <summary>
      /// Makes <paramref name="value"/> the active folder: keeps a copy of the id list, binds its IShellFolder and
      /// clears the active object.
      /// </summary>
      protected void SetFolderIdList(ItemIdList value)
      {
         if (RenneBex.ItemIdList.IsNullOrInvalid(value))
            throw new System.IO.DirectoryNotFoundException("The folder id list is invalid.");

         IShellFolder folder = ShellApi.Desktop;
         if (value.Count > 0 && !ShellApi.Succeeded(ShellApi.Desktop.BindToObject(value.Win32Ptr, IntPtr.Zero, ShellApi.IID_IShellFolder, out folder)))
            throw new System.IO.DirectoryNotFoundException(value.Path);

         myFolderIdList = new ItemIdList(value);
         this.FolderInterface = folder;
         this.ItemIdList = null;
      }

      /// <summary>
      /// Makes <paramref name="value"/> the active object: its parent becomes the active folder (rebound only when
      /// it changes) and its last item the active object. The desktop itself becomes the active folder.
      /// </summary>
      protected void SetAbsoluteItemIdList(ItemIdList value)
      {
         if (RenneBex.ItemIdList.IsNullOrInvalid(value))
         {
            this.ItemIdList = null;
            return;
         }

         if (value.Count == 0)
         {
            SetFolderIdList(value);
            return;
         }

         using (ItemIdList parent = value.Parent)
         {
            if (RenneBex.ItemIdList.IsNullOrInvalid(myFolderIdList) || myFolderIdList.CompareTo(parent, ItemIdListComparison.Default) != 0)
               SetFolderIdList(parent);
         }

         this.ItemIdList = value.LastPart();
      }

      /// <summary>
      /// The file system name of the active object (the whole root for drives) or an empty string.
      /// </summary>
      protected string GetObjectName()
      {
         ItemIdList item = RenneBex.ItemIdList.IsNullOrInvalid(m_ItemIdList) ? null : this.AbsoluteItemIdList;
         return item == null ? string.Empty : item.Name;
      }

      /// <summary>
      /// The name of the active object as the shell shows it in its folder.
      /// </summary>
      [Description("Returns the display name of the currently active object.")]
      public string GetShellObjectName()
      {
         ItemIdList item = RenneBex.ItemIdList.IsNullOrInvalid(m_ItemIdList) ? null : this.AbsoluteItemIdList;
         return item == null ? string.Empty : item.Caption;
      }

      /// <summary>
      /// Returns which of the requested attributes the active object has.
      /// </summary>
      public SFGAOF GetAttributes(SFGAOF pAttributes)
      {
         ItemIdList item = RenneBex.ItemIdList.IsNullOrInvalid(m_ItemIdList) ? null : this.AbsoluteItemIdList;
         IShellItemNative shellItem = item == null ? null : item.NativeShellItem;
         SFGAOF ret;
         if (shellItem == null || !ShellApi.Succeeded(shellItem.GetAttributes(pAttributes, out ret)))
            return 0;

         return ret & pAttributes;
      }

      /// <summary>
      /// True if the active object is a folder whose content can be enumerated (an IShellFolder can be bound).
      /// </summary>
      [Browsable(false)]
      public bool IsEnumerable
      {
         get
         {
            ItemIdList item = RenneBex.ItemIdList.IsNullOrInvalid(m_ItemIdList) ? null : this.AbsoluteItemIdList;
            return item != null && HasAttributes(SFGAOF.SFGAO_FOLDER) && item.NativeShellFolder != null;
         }
      }

      /// <summary>
      /// Enumerates the next object of the active folder like <see cref="Next()"/> and reports the outcome:
      /// Normal for an object, Free when the folder has no more objects, ErrorFolderNotFound when there is no
      /// folder to enumerate and ErrorUnauthorizedAccess when access to it is denied.
      /// </summary>
      public AsyncResult Next(ShellChangeNotifier notifier, SynchronizationContext context = null)
      {
         if (this.FolderInterface == null)
            return AsyncResult.ErrorFolderNotFound;

         // A new enumeration makes the notifier watch the folder enumerated.
         if (notifier != null && myEnumIdList == null)
            notifier.SetPIDL(new ItemIdList(this.FolderIdList));

         try
         {
            return this.Next() ? AsyncResult.Normal : AsyncResult.Free;
         }
         catch (UnauthorizedAccessException)
         {
            return AsyncResult.ErrorUnauthorizedAccess;
         }
      }

      /// <summary>
      /// Creates a user interface object (IDataObject, IContextMenu …) for the given objects of the active folder;
      /// null entries are skipped.
      /// </summary>
      public object GetUIObject(Guid riid, ItemIdList[] items)
      {
         CheckIfValid(true, true);
         List<IntPtr> pidls = new List<IntPtr>();
         foreach (ItemIdList item in items)
            if (!RenneBex.ItemIdList.IsNullOrInvalid(item))
               pidls.Add(item.Win32Ptr);

         object ret;
         if (pidls.Count == 0 || !ShellApi.Succeeded(this.FolderInterface.GetUIObjectOf(
                this.GetWindowHandle(true), (uint)pidls.Count, pidls.ToArray(), ref riid, IntPtr.Zero, out ret)))
            return null;

         return ret;
      }

      /// <summary>
      /// Called before a shell command runs; raises <see cref="BeforeShellCommand"/>.
      /// </summary>
      [EditorBrowsable(EditorBrowsableState.Never)]
      public virtual void OnBeforeInvokeCommand(BeforeShellCommandEventArgs e)
      {
         EventHandler<BeforeShellCommandEventArgs> handler = BeforeShellCommand;
         if (handler != null)
            handler(this, e);
      }

      /// <summary>
      /// Called after a shell command ran. A succeeded command may have changed the active object, so its cached
      /// answers are dropped; a deleted object is no longer active.
      /// </summary>
      [EditorBrowsable(EditorBrowsableState.Never)]
      public virtual void OnAfterInvokeCommand(ShellCommandEventArgs e)
      {
         if (!e.CommandSucceeded)
            return;

         this.ItemIdList = ShellCommand.IsDelete(e.Verb) ? null : m_ItemIdList;
      }

      /// <summary>
      /// Invokes the shell command on the active object (or the objects in MultiObjects) through a
      /// <see cref="ShellBrowser"/> on the same folder.
      /// </summary>
      public virtual bool InvokeCommandOnSelected(ShellCommand command)
      {
         using (ShellBrowser browser = new ShellBrowser(this.AbsoluteItemIdList))
         {
            foreach (string name in m_MultiObjects)
               browser.MultiObjects.Add(name);

            return browser.InvokeContextMenuCommand(command);
         }
      }

      /// <summary>
      /// The version of this library.
      /// </summary>
      public static string GetVersion()
      {
         return Assembly.GetExecutingAssembly().GetName().Version.ToString();
      }

      /// <summary>
      /// The display name of the desktop, the root of the shell namespace.
      /// </summary>
      public static string GetDesktopName()
      {
         return RenneBex.ItemIdList.DESKTOP_ITEMIDLIST.GetDisplayName(RenneBex.ItemIdList.DisplayNameFormat.NormalDisplay);
      }

      /// <summary>
      /// Compares two file names the way the file system does, ignoring case.
      /// </summary>
      public static int CompareFilenames(string p_Name1, string p_Name2)
      {
         return string.Compare(p_Name1, p_Name2, StringComparison.OrdinalIgnoreCase);
      }
   }
}
