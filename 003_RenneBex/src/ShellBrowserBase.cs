/*
 * Wraps a shell folder and one active item within it, so callers can browse the shell namespace,
 * enumerate a folder's contents and query the active object. The active folder is held as an
 * absolute PIDL plus an IShellFolder interface, and the active object as a PIDL relative to that
 * folder. Next() lazily opens one shared IEnumIDList and moves the active object through the
 * folder's items, applying the FileSystemOnly and Filter rules. Changing the folder interface
 * discards the enumerator and cached IShellFolder2, and changing the active item clears the cached
 * absolute PIDL and subfolder answer. Callers should set a folder (Folder, SpecialFolder or
 * FolderIdList) before using ObjectName, Next or GetUIObject.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
// ReSharper disable RedundantNameQualifier

namespace RenneBex
{
   public partial class ShellBrowserBase : Component
   {
      /// <summary>
      /// Shell folder interface of the active folder. Assign it only through the FolderInterface
      /// property so that the enumerator and IShellFolder2 caches are reset with it.
      /// </summary>
      private IShellFolder myFolderInterface;
      /// <summary>
      /// Absolute PIDL of the active folder. A null value means no folder is active, and
      /// CheckIfValid and the Folder getter test for it.
      /// </summary>
      private ItemIdList myFolderIdList;
      /// <summary>
      /// PIDL of the active object, relative to the active folder. Next() replaces it for each item
      /// it enumerates.
      /// </summary>
      protected ItemIdList m_ItemIdList;
      /// <summary>
      /// Cached concatenation of the folder PIDL and the relative item PIDL. It is cleared whenever
      /// ItemIdList is assigned.
      /// </summary>
      private ItemIdList myAbsoluteItemIdList;
      /// <summary>
      /// Paths or names for an operation on several objects. A non-empty list lets CheckIfValid
      /// pass without an active item.
      /// </summary>
      protected StringCollection m_MultiObjects;
      private bool myFileSystemOnly;
      private ErrorModes mErrorMode;
      /// <summary>
      /// Tri-state cache for HasSubFolders: -1 means not yet computed, 0 means false and 1 means
      /// true.
      /// </summary>
      private int mHasSubFolders;
      private string mFilter;
      /// <summary>
      /// Enumerator of the active folder, or null when no enumeration is in progress. Next()
      /// creates it on demand and releases it when the enumeration ends.
      /// </summary>
      private IEnumIDList myEnumIdList;
      private IShellFolder2 mFolderInterface2;
      /// <summary>
      /// Set after a failed IShellDetails query so the query is not repeated. It is cleared
      /// whenever the folder interface changes.
      /// </summary>
      private bool mIShellDetails;
      /// <summary>
      /// Compiled form of Filter, or null when every item should pass.
      /// </summary>
      private Regex mFilterExpression;

      /// <summary>
      /// Creates a <see cref="ShellBrowserBase"/> object
      /// </summary>
      public ShellBrowserBase()
      {
         // The default mode sets the FailCriticalErrors flag, so ShowErrorMessages starts out
         // false.
         mErrorMode = ErrorModes.FailCriticalErrors;
         myFolderIdList = new ItemIdList();
         m_ItemIdList = new ItemIdList();
         // Start with no cached subfolder answer.
         mHasSubFolders = -1;
         m_MultiObjects = new StringCollection();
         mFilter = string.Empty;
      } // public ShellBrowserBase()

      /// <summary>
      /// Creates a <see cref="ShellBrowserBase"/> object with a special folder as the currently active folder 
      /// </summary>
      public ShellBrowserBase(ShellFolder p_ShellFolder)
      {
         // Same initial state as the parameterless constructor, so that the SpecialFolder
         // assignment below works on valid lists.
         mErrorMode = ErrorModes.FailCriticalErrors;
         myFolderIdList = new ItemIdList();
         m_ItemIdList = new ItemIdList();
         mHasSubFolders = -1;
         m_MultiObjects = new StringCollection();
         mFilter = string.Empty;

         // If selecting the special folder raises ArgumentException, the object is still
         // constructed, with the empty folder list created above.
         try
         {
            SpecialFolder = p_ShellFolder;
         }
         catch (ArgumentException)
         {
         }
      } // public ShellBrowserBase(ShellFolder p_ShellFolder)

      /// <summary>
      /// Releases all interfaces
      /// </summary>
      protected override void Dispose(bool disposing)
      {
         // Clearing FolderInterface through its setter also resets the enumerator and the
         // IShellFolder2 cache. The finally block makes sure the base component is disposed even
         // if that throws.
         try
         {
            this.FolderInterface = null;
            this.myEnumIdList = null;
            this.FolderInterface2 = (IShellFolder2)null;
            myFolderIdList = null;
            this.m_ItemIdList = null;
            myAbsoluteItemIdList = null;
         }
         finally
         {
            base.Dispose(disposing);
         } // try
      } // protected override void Dispose(bool disposing)

      /// <summary>
      /// Files system paths or domain names to show the context menu or invoke context menu commands for multiple files or folders
      /// </summary>
      [Category("ShellBrowser"),
       Description(
         "Full path of one or more file system objects to show the context menu or invoke context menu commands for multiple files or folders."
         )]
      public StringCollection MultiObjects { get { return m_MultiObjects; } }

      /// <summary>
      /// True to show error messages. False to suppress error messages. The default value is false.
      /// </summary>
      [Category("ShellBrowser"),
       Description(
         "If set to to 'true', error messages will be shown to the user. " +
         "If set to 'false', error messages will be suppressed.")]
      public bool ShowErrorMessages
      {
         // Errors are shown exactly when the FailCriticalErrors bit is clear in the current error
         // mode.
         get { return ((mErrorMode & ErrorModes.FailCriticalErrors) == 0); }
         // True selects Normal mode and false selects FailCriticalErrors. Next() applies this mode
         // to the thread while it opens an enumerator.
         set { mErrorMode = value ? ErrorModes.Normal : ErrorModes.FailCriticalErrors; }
      } // public bool ShowErrorMessages

      /// <summary>
      /// Saves an IShellFolder interface to the currently active parent folder.
      /// </summary>
      internal IShellFolder FolderInterface
      {
         get { return myFolderInterface; }
         // Only a different interface triggers the reset, so assigning the same folder keeps the
         // current enumeration running.
         private set
         {
            if (myFolderInterface != value)
            {
               // make sure to handle IShellFolder2 interfaces as well
               this.FolderInterface2 = null;
               // Allows GetIShellDetails to query the new folder again.
               mIShellDetails = false;

               // Drops the old folder's enumerator so the next Next() call enumerates the new
               // folder.
               this.Reset();
               // and save new folder
               myFolderInterface = value;
            }
         }
      } // internal IShellFolder FolderInterface

      /// <summary>
      /// Return an IShellFolder2 interface of the folder.
      /// </summary>
      internal IShellFolder2 FolderInterface2
      {
         get
         {
            // The IShellFolder2 cast is done once per folder and cached. It stays null for folders
            // that do not implement the interface, and the cast is then retried on each read.
            if ((mFolderInterface2 == null))
            {
               this.FolderInterface2 = this.FolderInterface as IShellFolder2;
            }

            return mFolderInterface2;
         }
         private set { mFolderInterface2 = value; }
      } // internal IShellFolder2 FolderInterface2

      /// <summary>
      /// Represents the version of this ShellBrowser
      /// </summary>
      [Category("ShellBrowser"),
       Description("The current version of the ShellBrowser."),
       EditorBrowsable(EditorBrowsableState.Always),
       Browsable(true)]
      public string Version { get { return Assembly.GetExecutingAssembly().GetName().Version.ToString(); } }

      /// <summary>
      /// Absolute PIDL of the active folder. Folder, SpecialFolder, BrowseObject and GetUIObject
      /// all change the folder through this setter.
      /// </summary>
      [Browsable(false),
       EditorBrowsable(EditorBrowsableState.Never),
       DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
      public ItemIdList FolderIdList
      {
         get { return myFolderIdList; }
         internal set { SetFolderIdList(value); }
      }

      /// <summary>
      /// Relative PIDL of the currently enumerated object or null.
      /// </summary>
      [EditorBrowsable(EditorBrowsableState.Never),
       Browsable(false),
       DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
      public ItemIdList ItemIdList
      {
         // ReSharper disable JoinDeclarationAndInitializer
         get
         {
            // Returns null when no item is active.
            ItemIdList itemIdList = null;
            if (m_ItemIdList != null)
               itemIdList = m_ItemIdList;
            return itemIdList;
         }
         // ReSharper restore JoinDeclarationAndInitializer
         set
         {
            // The cached absolute PIDL belongs to the previous item, so it has to be rebuilt on
            // the next read of AbsoluteItemIdList.
            if (myAbsoluteItemIdList != null)
               myAbsoluteItemIdList = null;

            if (m_ItemIdList != value)
               m_ItemIdList = value;

            // force new queries
            mHasSubFolders = -1;
         }
      }

      /// <summary>
      /// Checks that there is an active shell folder for which the command could be executed
      /// If not, the methods returns false or throws an exception 
      /// </summary>
      protected internal bool CheckIfValid(bool p_ThrowException)
      {
         return CheckIfValid(p_ThrowException, false);
      } // internal bool CheckIfValid()

      /// <summary>
      /// Validation in this order: a folder must exist and be valid, then, unless only the folder
      /// matters, an item must be valid. A missing item is still accepted when MultiObjects lists
      /// targets or when the active folder is the Desktop.
      /// </summary>
      protected internal bool CheckIfValid(bool p_ThrowException, bool p_FolderOnly)
      {
         if ((myFolderIdList == null))
         {
            if ((p_ThrowException))
            {
               throw new InvalidOperationException("An operation was performed when no folder was active");
            }

            return false;
         }

         if ((this.FolderIdList.IsInvalid))
         {
            if ((p_ThrowException))
            {
               throw new InvalidOperationException("An operation was performed when no folder was active");
            }

            return false;
         }

         if ((p_FolderOnly))
         {
            return true;
         }

         if ((this.ItemIdList == null) || (this.ItemIdList.IsInvalid))
         {
            // Multi-object operations take their targets from MultiObjects rather than from the
            // active item.
            if (m_MultiObjects.Count != 0)
            {
               return true;
            }

            if (this.SpecialFolder == ShellFolder.Desktop)
            {
               return true;
            }

            if ((p_ThrowException))
            {
               throw new InvalidOperationException("An operation was performed when no object was active");
            }

            return false;
         }

         return true;
      } // protected internal bool CheckIfValid(bool p_ThrowException, bool p_FolderOnly)

      /// <summary>
      /// Returns the absolute PIDL of the currently enumerated object or null.
      /// </summary>
      [EditorBrowsable(EditorBrowsableState.Never),
       Browsable(false),
       DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
      public ItemIdList AbsoluteItemIdList
      {
         get
         {
            // Returns null instead of throwing when there is no valid folder or object.
            if (!CheckIfValid(false))
               return null;

            // Builds the value lazily and caches it until ItemIdList changes. Example: folder
            // C:\Data plus item a.txt gives the absolute PIDL of C:\Data\a.txt.
            if (myAbsoluteItemIdList == null)
            {
               if (myFolderIdList != null)
                  myAbsoluteItemIdList = myFolderIdList.Concat(this.ItemIdList);
            }

            return myAbsoluteItemIdList;
         }
         set { SetAbsoluteItemIdList(value); }
      } // public ItemIdList AbsoluteItemIdList

      /// <summary>
      /// Get or set the folder path 
      /// </summary>
      [Category("ShellBrowser"),
       Description(
         "The file system path of the currently active folder. " +
         "Use Folder to specify the path of the folder, which should be browsed or to get the path that is currently active.")]
      public string Folder
      {
         // Returns the path with a trailing delimiter, for example C:\Windows becomes C:\Windows\.
         // A folder without a file system path gives an empty string.
         get
         {
            IConvertible folder;
            if (myFolderIdList == null)
               return string.Empty;

            folder = myFolderIdList.Path;
            if (((string)folder).Length > 0) folder = PathCollection.IncludeTrailingPathDelimiter(folder as string);

            return (string)folder;
         } // get ()
         set
         {
            // Setting the same non-empty path again is a no-op, so the current enumeration and
            // item are kept.
            if ((PathCollection.SamePath(value, this.Folder)) && !string.IsNullOrEmpty(value))
            {
               return;
            }

            IConvertible selectParent = this.Folder;
            ItemIdList myIdList = new ItemIdList(value);
            // An unparsable path restores the previous folder by assigning it back. That
            // assignment returns early when the path is unchanged and non-empty. The error is
            // thrown only when ShowErrorMessages is true, so by default the failure is silent.
            if ((myIdList.IsInvalid))
            {
               Folder = selectParent as string;
               if ((this.ShowErrorMessages))
               {
                  throw new System.IO.DirectoryNotFoundException(value);
               }

               return;
            }

            this.FolderIdList = myIdList;
         }
      } // public string Folder

      /// <summary>
      /// Full path of the active object, or empty when there is no valid absolute PIDL. Assigning
      /// it goes through ObjectName, so a full path also switches the active folder.
      /// </summary>
      [Browsable(false)]
      public string FullPath
      {
         get
         {
            if (this.AbsoluteItemIdList == null)
               return string.Empty;
            return this.AbsoluteItemIdList.Path;
         }
         set { this.ObjectName = value; }
      } // public string FullPath

      /// <summary>
      /// Get or set a special folder as the currently active folder.
      /// This is just a convenient way to set the folder by an enumeration value and saves 
      /// the time of creating an ItemIdList object for setting the folder
      /// </summary>
      [Category("ShellBrowser"),
       Description("Get or set a special folder as the currently active folder")]
      public ShellFolder SpecialFolder
      {
         // Reports the special folder that the active folder PIDL resolves to.
         get { return this.FolderIdList.SpecialFolder; } // get ()
         set
         {
            // Unknown is ignored so that a default value can be assigned without effect.
            if ((value == ShellFolder.Unknown))
            {
               return;
            }

            this.FolderIdList = new ItemIdList(value);
         }
      } // public ShellFolder SpecialFolder

      /// <summary>
      /// Special folder identity of the active object, as opposed to the active folder. It reads
      /// Unknown when no valid object is active.
      /// </summary>
      [Description("Get or set a special object as the currently active object"),
       Category("ShellBrowser")]
      public ShellFolder SpecialObject
      {
         get
         {
            if (!CheckIfValid(false))
               return ShellFolder.Unknown; // happens if no object is active
            return this.AbsoluteItemIdList.SpecialFolder;
         } // get
         set
         {
            if ((value == ShellFolder.Desktop))
            {
               throw new InvalidOperationException(
                 "The Desktop cannot be the active object as it is the root of the shell namespace and has no parent.");
            }

            if ((value == ShellFolder.Unknown))
            {
               return;
            }

            // Assigning an absolute PIDL lets SetAbsoluteItemIdList choose both the folder and the
            // item from one value.
            this.AbsoluteItemIdList = new ItemIdList(value);
         } // set
      } // public ShellFolder SpecialObject

      [Category("ShellBrowser"),
       Description("Name of the currently active object in the file system")]
      public string ObjectName
      {
         // Reading the name delegates to GetObjectName for the active item.
         get { return GetObjectName(); }
         set
         {
            // avoid dereferencing a null pointer
            if (value == null)
            {
               throw new ArgumentNullException("value");
            }

            // An empty string clears the active item without changing the folder.
            if (value.Length == 0)
            {
               this.ItemIdList = null;
               return;
            }

            // Only values longer than three characters lose a trailing delimiter, so drive roots
            // such as C:\ stay intact.
            if ((value.Length > 3))
            {
               value = PathCollection.ExcludeTrailingPathDelimiter(value);
            }

            // Values containing a directory separator are treated as paths. A drive root selects
            // the drive itself, and any other path selects its parent folder and then the leaf
            // name.
            if ((value.Contains(RenneBex.IO.Path.DirectorySeparatorChar.ToString())))
            {
               if (!PathCollection.IsDrive(value))
               {
                  try
                  {
                     // Example: C:\Data\a.txt makes C:\Data the folder, unless it already is, and
                     // then resolves a.txt through the recursive assignment below.
                     string myParentString = RenneBex.IO.Path.GetDirectoryName(value);

                     if (!string.IsNullOrEmpty(myParentString) && (!PathCollection.SamePath(myParentString, this.Folder)))
                     {
                        this.FolderIdList = new ItemIdList(RenneBex.IO.Path.GetDirectoryName(value));
                     }

                     if ((this.FolderIdList.IsInvalid))
                     {
                        throw new System.IO.FileNotFoundException("Cannot find object " + value);
                     }

                     this.ObjectName = RenneBex.IO.Path.GetFileName(value);
                  }
                  catch (System.IO.PathTooLongException)
                  {
                     // Over-long paths are ignored and leave the current state unchanged.
                     return;
                  }

                  return;
               }

               // A drive root that is already the active folder needs no change. Folder carries a
               // trailing delimiter, as does a three-character root like C:\.
               if (this.Folder.Equals(value, StringComparison.CurrentCultureIgnoreCase))
               {
                  return;
               }

               // The drive becomes the folder, and SelectParent then makes that folder's PIDL the
               // active object.
               this.Folder = value;
               SelectParent();
               return;
            }

            if (this.FolderInterface == null)
            {
               throw new InvalidOperationException(
                 "ShellBrowser.ObjectName: There is no active shell folder for which the command could be executed");
            }

            // Parsing runs with critical-error dialogs suppressed. The finally block restores the
            // previous mode even when parsing throws.
            var myErrorMode = new ChangeErrorMode(ErrorModes.FailCriticalErrors);
            try
            {
               this.ItemIdList = RenneBex.ItemIdList.ParseDisplayName(this.FolderInterface, value);
            }
            finally
            {
               myErrorMode.Dispose();
            }

            // A name the folder can parse is used directly, without enumerating.
            if ((this.ItemIdList != null) && !this.ItemIdList.IsInvalid)
            {
               return;
            }

            // search the folder for an object with the given name
            try
            {
               // Fallback: enumerate the folder and compare each item's name and shell display
               // name. On a match the item stays active and Reset only drops the enumerator.
               // Exceptions thrown during the scan end the search.
               while ((myFolderInterface != null) && this.Next())
               {
                  if (PathCollection.SamePath(value, this.ObjectName) ||
                      PathCollection.SamePath(value, this.GetShellObjectName()))
                  {
                     this.Reset();
                     return;
                  }
               }
            }
            catch (SystemException)
            {
            }

            // Reached when parsing and the scan both fail. By then the active item is whatever the
            // scan left behind.
            throw new System.IO.FileNotFoundException("Cannot find object " + value + " in folder: " + this.Folder);
         } // set
      } // public string ObjectName

      [Category("ShellBrowser"),
       Description("If set to 'true', only file system objects with a valid file system path will be returned by the Next() method."),
       DefaultValue(false)]
      public bool FileSystemOnly
      {
         // When true, Next() skips items that have neither the file system nor the file system
         // ancestor attribute, except for recycle bin, drive and network entries.
         get { return myFileSystemOnly; } // get
         set { myFileSystemOnly = value; } // set
      } // public bool FileSystemOnly

      [Category("ShellBrowser"),
       Description("Define a filter like *.txt so that only certain files will be enumerated"),
       DefaultValue("")]
      public string Filter
      {
         get { return mFilter; }
         set
         {
            // Null is stored as an empty string. The compiled expression is rebuilt on every
            // assignment, and no expression means no filtering.
            mFilter = value == null ? string.Empty : value;
            mFilterExpression = Filter2Regex(value);
         } // set
      } // public string Filter

      [Browsable(false),
       DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden),
       Description("Can be used to query if the currently active object is a folder or not.")]
      public bool IsFolder
      {
         get
         {
            // A missing or invalid item is never reported as a folder.
            if ((this.ItemIdList == null))
            {
               return false;
            } // if

            if ((this.ItemIdList.IsInvalid))
            {
               return false;
            } // if

            // In file system mode an item must be a shell folder and belong to the file system,
            // and .zip objects are refused even though the shell treats them as folders.
            if (this.FileSystemOnly)
            {
               if (!HasAttributes(SFGAOF.SFGAO_FOLDER))
               {
                  return false;
               } // if

               // ZIP files must not be accepted as folders
               if ((HasAttributes(SFGAOF.SFGAO_FILESYSANCESTOR)) || HasAttributes(SFGAOF.SFGAO_FILESYSTEM))
               {
                  return !HasFileExtension(this.ObjectName, ".ZIP");
               } // if

               return false;
            } // if

            // Outside file system mode any shell folder counts, including virtual folders.
            return (HasAttributes(SFGAOF.SFGAO_FOLDER));
         } // get
      } // public bool IsFolder

      /// <summary>
      /// True if the currently active object (folder, library, printer, control panel, shortcuts, ...) 
      /// has subfolders
      /// </summary>
      [Browsable(false),
       DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden),
       Description("Checks if the currently active object has subfolders.")]
      public bool HasSubFolders
      {
         get
         {
            // Unlike IsFolder, this throws when no item is active.
            if ((this.ItemIdList == null))
                throw new InvalidOperationException("No active Element in ShellBrowser. Cannot return a value for HasSubFolders()");
            
            // Returns the cached answer until ItemIdList changes.
            if ((mHasSubFolders >= 0)) return (mHasSubFolders > 0);

            // Example: archive.zip gives false when FileSystemOnly is true and true otherwise,
            // without querying attributes.
            if (HasFileExtension(this.ObjectName, ".ZIP"))
            {
               mHasSubFolders = this.FileSystemOnly ? 0 : 1;
            }
            else if (this.FileSystemOnly)
            {
               // HasAttributes requires every listed flag, so in file system mode all three
               // attributes must be present.
               mHasSubFolders = this.HasAttributes(SFGAOF.SFGAO_FILESYSANCESTOR | SFGAOF.SFGAO_FILESYSTEM | SFGAOF.SFGAO_HASSUBFOLDER) ? 1 : 0;
            }
            else if (this.SpecialFolder.Equals(ShellFolder.Controls))
            {
               // Items in the Controls folder are always reported as having subfolders.
               mHasSubFolders = 1;
            }
            else if (this.SpecialFolder.Equals(ShellFolder.Unknown) && string.IsNullOrEmpty(this.FullPath))
            {
               // Objects with no known special folder and no path are tested by whether they can
               // be enumerated.
               mHasSubFolders = this.IsEnumerable ? 1 : 0;
            }
            else
            {
               mHasSubFolders = this.HasAttributes(SFGAOF.SFGAO_HASSUBFOLDER) ? 1 : 0;
            } // if

            return (mHasSubFolders > 0);
         } // get
      } // public bool HasSubFolders

      /// <summary>
      /// Makes the active item the new folder, using its absolute PIDL. Returns false for
      /// non-folders or a folder that cannot be found, otherwise whether a folder interface was
      /// obtained for it.
      /// </summary>
      public bool BrowseObject()
      {
         if ((!this.IsFolder))
         {
            return false;
         }

         try
         {
            this.FolderIdList = AbsoluteItemIdList;
         }
         catch (System.IO.DirectoryNotFoundException)
         {
            return false;
         }

         return (FolderInterface != null);
      } // public bool BrowseObject()

      /// <summary>
      /// Makes one retry after a SystemException from Next() and reports false if the retry throws
      /// as well.
      /// </summary>
      private bool MoveNext()
      {
         try
         {
            return (this.Next());
         }
         catch (SystemException)
         {
            try
            {
               return (this.Next());
            }
            catch (SystemException)
            {
               return false;
            }
         }
      } // private bool MoveNext()

      /// <summary>
      /// Returns an enumeration of the currently active folder or an empty enumeration
      /// </summary>
      public IEnumerator GetEnumerator()
      {
         // Runs when iteration starts. It uses the instance's single enumerator, so calling Next,
         // ObjectName or other folder-changing members during a foreach moves the same cursor.
         this.Reset();
         while (this.MoveNext())
         {
            yield return this.ObjectName;
         }
      } // public IEnumerator GetEnumerator()

      /// <summary>
      /// Returns the domain name of the currently active object
      /// </summary>
      [Description("Returns the domain name of the currently active object.")]
      public string GetDomain()
      {
         // Passes the active folder interface together with the relative item PIDL.
         return ShellApi.GetDomainFromIdList(myFolderInterface, m_ItemIdList);
      } // public string GetDomain()

      /// <summary>
      /// Orders two paths for sorting. Before Windows XP the comparison is culture-aware and
      /// case-insensitive. Later versions use the shell's logical comparison, which orders embedded
      /// numbers by value, so file2 sorts before file10.
      /// </summary>
      internal static int CompareResults(string p_Path1, string p_Path2)
      {
         if ((!IsXpOrLater))
         {
            return string.Compare(p_Path1, p_Path2, true, CultureInfo.CurrentCulture);
         }

         return ShellApi.NativeMethods.StrCmpLogicalW(p_Path1, p_Path2);
      } // internal static int CompareResults(string p_Path1, string p_Path2)

      /// <summary>
      /// Checks whether an IShellDetails interface can be obtained for the active folder
      /// </summary>
      protected bool GetIShellDetails()
      {
         object myObject;
         if ((FolderInterface == null))
         {
            return false;
         }

         Guid myIid = ShellApi.IID_IShellDetails;
         // An IShellFolder2 already provides the details, so the view object query is skipped.
         if ((FolderInterface2 != null))
         {
            return true;
         }

         // CreateViewObject is tried once per folder. On failure the folder interface is dropped,
         // and mIShellDetails is set after that assignment because the setter clears it. The
         // created view object is not kept; only the availability is reported.
         if ((!(mIShellDetails == true)))
         {
            var hr = FolderInterface.CreateViewObject(this.GetWindowHandle(false), ref myIid, out myObject);
            if ((!(ShellApi.Succeeded(hr))))
            {
               FolderInterface = null;
               mIShellDetails = true;
            }
         }

         if ((FolderInterface == null))
         {
            return false;
         }

         return true;
      } // protected bool GetIShellDetails()

      /// <summary>
      /// Checks if the given attributes apply to the current objects.
      /// </summary>
      [Description("Checks if the given attributes apply to the current objects.")]
      public bool HasAttributes(SFGAOF pAttributes)
      {
         // Every requested flag must be present. Example: asking for SFGAO_FOLDER together with
         // SFGAO_FILESYSTEM fails if only SFGAO_FOLDER is set.
         if ((pAttributes & this.GetAttributes(pAttributes)) == pAttributes)
         {
            return true;
         } // if()
         return false;
      } // public bool HasAttributes(SFGAOF pAttributes)

      /// <summary>
      /// Compares case-insensitively and accepts the extension with or without a leading dot.
      /// Example: ("C:\Backup.ZIP\", "zip") becomes ".zip", the trailing delimiter is removed, and
      /// the result is true.
      /// </summary>
      public static bool HasFileExtension(string p_Path, string p_Extension)
      {
         // make sure that the extension starts with the dot
         if ((p_Extension.Length > 0))
         {
            if ((!p_Extension.StartsWith(".", StringComparison.Ordinal)))
            {
               p_Extension = "." + p_Extension;
            }
         }

         return (RenneBex.IO.Path.GetExtension(PathCollection.ExcludeTrailingPathDelimiter(p_Path)).
                    Equals(p_Extension, StringComparison.CurrentCultureIgnoreCase));
      } // public static bool HasFileExtension(string p_Path, string p_Extension)

      /// <summary>
      /// Returns a window handle appropriate for a file operation
      /// </summary>
      protected IntPtr GetWindowHandle(bool p_HandleRequired)
      {
         // Returns the process main window when errors should be shown or a handle is required;
         // otherwise a zero handle gives the shell no owner window.
         if ((ShowErrorMessages) || (p_HandleRequired))
         {
            return Process.GetCurrentProcess().MainWindowHandle;
         }

         // During an enumeration no owner window is supplied.
         if ((myEnumIdList != null))
         {
            return IntPtr.Zero;
         }

         if ((FolderIdList == null))
         {
            return IntPtr.Zero;
         }

         // Network drives and zip folders get the main window handle even when errors are
         // suppressed.
         if ((FolderIdList.IsInNetwork) && PathCollection.IsDrive(FolderIdList.Path))
         {
            return Process.GetCurrentProcess().MainWindowHandle;
         }

         if (HasFileExtension(this.Folder, ".ZIP")) return Process.GetCurrentProcess().MainWindowHandle;

         return IntPtr.Zero;
      } // protected IntPtr GetWindowHandle()

      /// <summary>
      /// Only forgets the enumerator, so the next Next() call starts enumerating from the first
      /// item.
      /// </summary>
      protected void Reset()
      {
         myEnumIdList = null;
      } // protected void Reset()

      /// <summary>
      /// Implements an IEnumerator for many of the members in this class
      /// </summary>
      public bool Next()
      {
         // Moves to the next matching item and makes it the active ItemIdList. Returns false at
         // the end, on failure or without a folder, and the call after that starts a new
         // enumeration.
         int myHr;
         if ((myEnumIdList == null))
         {
            // The configured error mode is applied only while the enumerator is created, and the
            // finally block restores it.
            var myErrorMode = new ChangeErrorMode(this.mErrorMode);
            try
            {
               // This loop makes a single pass: it breaks when EnumObjects succeeds and otherwise
               // throws or returns false.
               while (true)
               {
                  if (this.FolderInterface == null)
                  {
                     return false;
                  } // if 

                  // Requests folders, non-folders and hidden items. The Network folder is also
                  // enumerated with the asynchronous flag.
                  SHCONTF myShContf = SHCONTF.SHCONTF_FOLDERS | SHCONTF.SHCONTF_NONFOLDERS | SHCONTF.SHCONTF_INCLUDEHIDDEN;
                  if ((this.FolderIdList.IsSpecialFolder(ShellFolder.Network)))
                  {
                     myShContf |= SHCONTF.ENABLE_ASYNC;
                  }

                  myHr = this.FolderInterface.EnumObjects(this.GetWindowHandle(false), myShContf, out myEnumIdList);
                  if ((ShellApi.Succeeded(myHr)))
                  {
                     break;
                  }

                  // The code treats this HRESULT as access denied and reports it as
                  // UnauthorizedAccessException. Any other failure just ends the enumeration.
                  if ((myHr == -2147024891))
                  {
                     throw new UnauthorizedAccessException("Access denied");
                  }

                  return false;
               } // while()

               if ((myEnumIdList == null))
               {
                  return false;
               } // if()
            }
            finally
            {
               // ReSharper disable once RedundantAssignment
               myErrorMode.Dispose();
               myErrorMode = null;
            } // try
         } // if

         IntPtr myPointer;
         ulong myFetched;
         try
         {
            while (true)
            {
               // Fetches one item per call. Any non-zero HRESULT, including the end of the list,
               // leaves the loop and releases the enumerator below.
               myHr = myEnumIdList.Next(1, out myPointer, out myFetched);
               if ((myHr != 0))
               {
                  break;
               }

               // Assigning the item clears the cached absolute PIDL and subfolder answer, so the
               // attribute checks below see the new object.
               this.ItemIdList = new ItemIdList(myPointer);

               if ((FileSystemOnly))
               {
                  // In file system mode an item with neither file system attribute, and whose name
                  // does not start with RECYCLE, is dropped unless it is a drive or network object
                  // or the folder is Network. Outside Network, such an item with an empty name is
                  // dropped as well.
                  if ((!(HasAttributes(SFGAOF.SFGAO_FILESYSTEM))) &&
                      (!(HasAttributes(SFGAOF.SFGAO_FILESYSANCESTOR))) &&
                      (!ObjectName.StartsWith("RECYCLE", StringComparison.CurrentCultureIgnoreCase)))
                  {
                     if ((SpecialObject != ShellFolder.Drives) && (SpecialObject != ShellFolder.Network) &&
                         (SpecialFolder != ShellFolder.Network))
                     {
                        continue;
                     }

                     if ((SpecialFolder != ShellFolder.Network) && (string.IsNullOrEmpty(ObjectName)))
                     {
                        continue;
                     }
                  }
               } // if

               // Items that fail the Filter pattern are skipped, but the loop keeps fetching.
               if ((!(FilterMatch())))
               {
                  continue;
               }

               return true;
            } // while()
         }
         catch (AccessViolationException)
         {
            // Skip the invalid object and try the next one
            try
            {
               // After an access violation one more item is fetched and returned without the file
               // system and filter checks. If that fails too, the active item is cleared and the
               // enumeration ends.
               if ((ShellApi.Succeeded(myEnumIdList.Next(1, out myPointer, out myFetched))))
               {
                  this.ItemIdList = new ItemIdList(myPointer);
                  return true;
               }
            }
            catch (AccessViolationException)
            {
               // Reset object which could not be enumerated
               this.ItemIdList = null;
            } // try
         } // try

         // Releases the COM enumerator and nulls it so that the next Next() call enumerates from
         // the start.
         while (true)
         {
            if ((myEnumIdList == null))
            {
               break;
            }

            if (System.Runtime.InteropServices.Marshal.IsComObject(this.myEnumIdList)) System.Runtime.InteropServices.Marshal.ReleaseComObject(this.myEnumIdList);
            this.myEnumIdList = (IEnumIDList)null;
            break;
         } // while()

         return false;
      } // public bool Next()

      protected internal static Regex Filter2Regex(string value)
      {
         return Filter2Regex(value, RegexOptions.IgnoreCase);
      } // protected internal Regex Filter2Regex(string value)

      /// <summary>
      /// Converts a wildcard pattern into an anchored regex. Empty, * and *.* give null, meaning no
      /// filter. Example: *.txt;*.doc is escaped, \* becomes .* and \? becomes ., and the result is
      /// ^(?:.*\.txt|.*\.doc)$. Escaping leaves ; untouched, so semicolons separate alternatives.
      /// </summary>
      protected internal static Regex Filter2Regex(string value, RegexOptions regexOptions)
      {
         if (string.IsNullOrEmpty(value))
            return null;
         // avoid regular expression parser for most frequently used cases
         if ("*".Equals(value))
         {
            return null;
         }

         if ("*.*".Equals(value))
         {
            return null;
         }

         object expression = Regex.Escape(value);
         expression = (expression as String).Replace("\\*", ".*");
                  expression = (expression as String).Replace("\\?", ".");
         if ((expression as String).Contains(";"))
            expression = new Regex("^(?:" + (expression as String).Replace(';', '|') + ")$", regexOptions);
         else
            expression = new Regex('^' + (string)expression + '$', regexOptions);
         return (Regex)expression;
      } // protected internal Regex Filter2Regex(string value)

      public bool FilterMatch()
      {
         // Without an expression every item passes.
         if ((mFilterExpression == null))
         {
            return true;
         }

         // Filter will only apply to files and not to folders
         switch (this.IsFolder)
         {
            case true:
               return true;
         }

         // Links and recent items are not filtered
         switch (this.FolderIdList.IsSpecialFolder(ShellFolder.Links, ShellFolder.Recent))
         {
            case true:
               return true;
         }

         // Objects without an ObjectName are matched by their shell name
         if ((string.IsNullOrEmpty(this.ObjectName)))
         {
            // Objects with an empty ObjectName are matched by their shell name instead.
            return this.mFilterExpression.Match(this.GetShellObjectName()).Success;
         }

         return this.mFilterExpression.Match(this.ObjectName).Success;
      } // public bool FilterMatch()

      /// <summary>
      /// Makes the active folder itself the active object, by assigning the folder's PIDL as the
      /// absolute item PIDL. It always returns true.
      /// </summary>
      public bool SelectParent()
      {
         this.AbsoluteItemIdList = this.FolderIdList;
         return true;
      }

      /// <summary>
      /// Create an instance of a user interface object.
      /// </summary>
      public object GetUIObject(Guid riid)
      {
         // Throws when there is no valid folder and no target. The array has one slot per entry in
         // MultiObjects, or a single slot for the active item.
         CheckIfValid(true);
         ItemIdList[] myItems = new ItemIdList[(MultiObjects.Count > 0) ? MultiObjects.Count : 1];

         // For several objects each path is resolved to a PIDL, switching the active folder as
         // needed. The finally block disposes the PIDLs and restores the previous item and folder,
         // even if the overload throws.
         if ((MultiObjects.Count > 1))
         {
            // store current id lists and restore them later
            ItemIdList mySavedItemIdList = this.ItemIdList;
            ItemIdList mySavedFolderIdList = FolderIdList;
            try
            {
               for (var myIndex = 0; (myIndex <= MultiObjects.Count - 1); myIndex++)
               {
                  // Rooted paths are resolved against their root. Example: C:\Data\a.txt makes C:\
                  // the folder and parses Data\a.txt from it. Other entries are parsed in the
                  // current folder.
                  if (RenneBex.IO.Path.IsPathRooted(MultiObjects[myIndex]) && !PathCollection.IsDrive(MultiObjects[myIndex]))
                  {
                     Folder = PathCollection.IncludeTrailingPathDelimiter(RenneBex.IO.Path.GetPathRoot(MultiObjects[myIndex]));
                     myItems[myIndex] = RenneBex.ItemIdList.ParseDisplayName(FolderInterface, MultiObjects[myIndex].Substring(Folder.Length));
                  }
                  else
                     myItems[myIndex] = RenneBex.ItemIdList.ParseDisplayName(FolderInterface, MultiObjects[myIndex]);

                  // If parsing fails, a lookup through ObjectName is tried and its PIDL is copied.
                  // If that lookup cannot find the object, the invalid PIDL stays in the slot.
                  if (myItems[myIndex].IsInvalid)
                  {
                     try
                     {
                        ObjectName = MultiObjects[myIndex];
                        myItems[myIndex] = new ItemIdList(this.ItemIdList);
                     }
                     catch (System.IO.FileNotFoundException)
                     {
                     } // try
                  } // if
               } // for

               return GetUIObject(riid, myItems);
            }
            finally
            {
               for (var myIndex = 0; myIndex < myItems.Length; myIndex++)
               {
                  myItems[myIndex].Dispose();
               }

               this.ItemIdList = mySavedItemIdList;
               this.FolderIdList = mySavedFolderIdList;
            }
         }

         // A single entry is selected through ObjectName, and a copy of its PIDL is passed on.
         if ((MultiObjects.Count == 1))
         {
            ObjectName = MultiObjects[0];
            myItems[0] = new ItemIdList(this.ItemIdList);
         }
         else
         {
            // Without MultiObjects the active item itself is used.
            myItems[0] = this.ItemIdList;
         }

         return GetUIObject(riid, myItems);
      } // public object GetUIObject(Guid riid)

      /// <summary>
      /// The Windows version checks delegate to OSVersion. CompareResults uses the XP check.
      /// </summary>
      public static bool IsXpOrLater
      {
         get { return OSVersion.IsXpOrLater; }
      }

      public static bool IsVistaOrLater
      {
         get { return OSVersion.IsVistaOrLater; }
      }

      public static bool IsWindows7OrLater
      {
         get { return OSVersion.IsWindows7OrLater; }
      }

      public static bool IsWindows8OrLater
      {
         get { return OSVersion.IsWindows8OrLater; }
      }

      public static bool IsWindows10OrLater
      {
         get { return OSVersion.IsWindows10OrLater; }
      }

      /// <summary>
      /// Scans the loaded modules once. A WPF framework module wins and stops the scan. A Windows
      /// Forms module sets its flag but the scan goes on, so a WPF module found later still
      /// overrides it. If neither is found, both flags stay false.
      /// </summary>
      private static void SetWindowsForms()
      {
         cWpf = new bool?(false);
         cWindowsForms = new bool?(false);
         foreach (ProcessModule myProcessModule in Process.GetCurrentProcess().Modules)
         {
            if ((myProcessModule.ModuleName.Contains("PresentationFramework.dll")) ||
                (myProcessModule.ModuleName.Contains("PresentationFramework.ni.dll")))
            {
               cWpf = new bool?(true);
               cWindowsForms = new bool?(false);
               return;
            }

            if ((myProcessModule.ModuleName.Contains("Windows.Forms.dll")) ||
                (myProcessModule.ModuleName.Contains("Windows.Forms.ni.dll")))
            {
               cWpf = new bool?(false);
               cWindowsForms = new bool?(true);
            } // if()
         } // foreach()
      } // private static void SetWindowsForms()

      /// <summary>
      /// Detection runs lazily on first read, and the result is cached in the static fields below.
      /// </summary>
      internal static bool WindowsForms
      {
         get
         {
            if (!(cWindowsForms.HasValue))
            {
               SetWindowsForms();
            }

            return (bool)cWindowsForms;
         }
      }

      internal static bool Wpf
      {
         get
         {
            if (!(cWpf.HasValue))
            {
               SetWindowsForms();
            }

            return (bool)cWpf;
         }
      }

      private static bool? cWindowsForms = null;

      private static bool? cWpf = null;
   }
} // namespace RenneBex
