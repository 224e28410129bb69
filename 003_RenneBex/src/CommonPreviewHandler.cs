/*
 * Wraps a shell preview handler COM object and drives it for a host control. The constructor
 * creates the COM object from a CLSID. Load hands initialization to a worker thread pool and
 * raises OnLoadedPreview when that work item completes. Show and Resize place the handler in the
 * host window, and Unload queues its release on the same pool. The COM reference
 * m_PreviewHandlerCom is shared by these paths, and the static m_LockObject serializes Show and
 * the release step across all instances. PreviewHandlerGuidForType maps a file extension to a
 * handler CLSID through a chain of registry lookups.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.IO;

namespace RenneBex
{
    internal partial class CommonPreviewHandler : BasePreviewHandler
    {

        /// <summary>
        /// Rejects an empty Guid before any COM work. Handlers matched by cAcrobatHandlerGuid or
        /// IsOutlookHandler are created out of process through CoCreateInstance with Local_Server.
        /// Every other handler is created from the Type resolved by GetTypeFromCLSID.
        /// </summary>
        internal CommonPreviewHandler(Guid p_PreviewHandlerGUID, WorkerThreadPool pThreadPool)
        {
            if ( p_PreviewHandlerGUID == Guid.Empty )
            {
                throw new ArgumentOutOfRangeException("p_PreviewHandlerGUID", "A valid Guid must be supplied");
            }

            // The pool is kept for Load and Unload, which both queue their work on it instead of
            // running it on the calling thread.
            m_ThreadPool = pThreadPool;

            PreviewHandlerGuid = p_PreviewHandlerGUID;

            // Passing true makes an unregistered CLSID throw here rather than give a null Type.
            // Off Windows no COM class is registered (REGDB_E_CLASSNOTREG).
            Type _Type = OSVersion.IsWindows ? Type.GetTypeFromCLSID(this.PreviewHandlerGuid, true) : throw new COMException(null, unchecked((int)0x80040154));
            Log.LogDebugMessage(string.Format("Type: {0}", Log.GetNameForGuid(this.PreviewHandlerGuid)));

            // Only these handler CLSIDs are forced into a local server process; the rest use the
            // default activation of Activator.CreateInstance.
            if ( this.PreviewHandlerGuid.Equals(cAcrobatHandlerGuid)
                || IsOutlookHandler(this.PreviewHandlerGuid) )
            {
                object handler;
                int hr = ShellApi.NativeMethods.CoCreateInstance(this.PreviewHandlerGuid, IntPtr.Zero, (uint)CLSCTX.Local_Server, ShellApi.IID_IPreviewHandler, out handler);

                if ( !ShellApi.Succeeded(hr) )
                {
                    Log.LogDebugMessage(string.Format("Error instantiating the PreviewHandler as Local_Server: {0}: {1}", hr, ShellApi.GetErrorMessageText(hr)));

                    // The hint is only logged; the COMException below is thrown whether or not the
                    // domain name matches.
                    if ( AppDomain.CurrentDomain.FriendlyName.EndsWith("vshost.exe", StringComparison.OrdinalIgnoreCase) )
                    {
                        Log.LogMessage("Some PreviewHandlers don't work when the Visual Studio hosting process is running. Try disabling it in your project properties (\"Project properties\\Debug\\Enable Visual Studio hosting process\"");
                    }

                    throw new COMException(ShellApi.GetErrorMessageText(hr));
                }

                // The as-cast leaves the field null if the object lacks IPreviewHandler. Resize
                // and Unload tolerate null, while Show does not check for it.
                m_PreviewHandlerCom = handler as IPreviewHandler;
            }
            else
            {
                m_PreviewHandlerCom = Activator.CreateInstance(_Type) as IPreviewHandler;
            }

            Log.LogDebugMessage("ComObject created");

        }

        /// <summary>
        /// The stream is closed before Unload. Unload only queues the COM release on the thread
        /// pool, so the release is not performed inline here.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if ( m_PreviewStream != null )
            {
                m_PreviewStream.Close();
                m_PreviewStream.Dispose();
            }

            this.Unload();

            base.Dispose(disposing);
        }

        /// <summary>
        /// Returns true as soon as the work item is queued; the real outcome arrives later through
        /// OnLoadedPreview. LoadArgs starts with Success false and captures ItemIdList after the
        /// base call has run.
        /// </summary>
        public override bool Load(ICommonPreviewHandlerHost p_Parent, string p_Path, ItemIdList p_AbsolutePidl)
        {
            Log.LogDebugMessage(string.Format("Id {2}, Thread {1}: Loading {0}", p_Path, System.Threading.Thread.CurrentThread.ManagedThreadId, "-"));

            base.Load(p_Parent, p_Path, p_AbsolutePidl);

            LoadArgs state = new LoadArgs(this.ItemIdList, this, false);

            // The host control's synchronization context is passed with the work item, together
            // with the LoadArgs that the worker fills in.
            GUIWaitCallbackWorkItem workItem = new GUIWaitCallbackWorkItem(new System.Threading.WaitCallback(InitializeHandler_FromThreadPool), state, this.HostControl.GetSynchronizationContext());

            workItem.Completed += HandleLoadWorkItem_Completed;

            this.ThreadPool.AddWorkItem(workItem);

            return true;
        }

        /// <summary>
        /// Expects e.Result to be the LoadArgs, with Success and LoadException as set by
        /// InitializeHandler_FromThreadPool, and forwards them to subscribers.
        /// </summary>
        private void HandleLoadWorkItem_Completed(object sender, GUIWorkItemCompletedEventArgs e)
        {
            LoadArgs _Result = (LoadArgs)e.Result;
            this.OnLoadedPreview(this, _Result.IdList, _Result.Success, _Result.LoadException);
        }

        /// <summary>
        /// SetWindow runs before DoPreview so that the handler has its parent window and bounds
        /// before it renders. Both calls are made under the shared lock, so they cannot interleave
        /// with UnloadDelegate releasing the object.
        /// </summary>
        public override void Show()
        {
            Log.LogDebugMessage(string.Format("Id {2}, Thread {1}: Showing {0}", this.ItemIdList.Path, System.Threading.Thread.CurrentThread.ManagedThreadId, "-"));

            lock ( m_LockObject )
            {
                var rect = this.HostControl.GetDisplayRect();
                m_PreviewHandlerCom.SetWindow(this.HostControl.GetWindowHandle(), ref rect);
                m_PreviewHandlerCom.DoPreview();
            }

            Log.LogDebugMessage(string.Format("Id {2}, Thread {1}: Showing finished {0}", this.ItemIdList.Path, System.Threading.Thread.CurrentThread.ManagedThreadId, "-"));
        }

        /// <summary>
        /// The null check skips handlers that were never created or are already released. A
        /// COMException from SetRect is logged and swallowed, so a failed resize leaves the preview
        /// as it was.
        /// </summary>
        public override void Resize()
        {
            if ( m_PreviewHandlerCom != null )
            {
                var rect = this.HostControl.GetDisplayRect();
                try { m_PreviewHandlerCom.SetRect(ref rect); }
                catch ( COMException e ) { Log.LogException("ComException in SetRect", e); }
            }
        }

        /// <summary>
        /// Returns at once if the COM object is already gone. Otherwise the release runs in
        /// UnloadDelegate through the pool, and the completion callback does nothing.
        /// </summary>
        public override void Unload()
        {
            if ( m_PreviewHandlerCom == null )
            {
                return;
            }

            System.Threading.WaitCallback unloadDelegate = new System.Threading.WaitCallback(UnloadDelegate);

            Log.LogDebugMessage(string.Format("Id {2}, Thread {1} Unloading {0}", this.Path, System.Threading.Thread.CurrentThread.ManagedThreadId, "-"));
            this.ThreadPool.QueueGUIWorkItem(unloadDelegate, null, delegate(object sender, GUIWorkItemCompletedEventArgs e)
            {
                return;
            }, this.HostControl.GetSynchronizationContext());
        }

        /// <summary>
        /// HKCU\Software\Classes is checked before HKCR, so a per-user entry wins. Returns null if
        /// neither key exists.
        /// </summary>
        private static RegistryKey FindKeyInCuorCr(string path)
        {
            RegistryKey key;

            key = Registry.CurrentUser.OpenSubKey(string.Format("Software\\Classes\\{0}", path));
            if ( key == null )
            {
                key = Registry.ClassesRoot.OpenSubKey(path);
            }

            return key;
        }

        /// <summary>
        /// Tries four paths in order, each through FindKeyInCuorCr. For example, with ext ".xyz", a
        /// default value "xyzfile" and PerceivedType "text", it tries xyzfile\shellex\{key}, then
        /// .xyz\shellex\{key}, then SystemFileAssociations\.xyz\shellex\{key}, then
        /// SystemFileAssociations\text\shellex\{key}. The default value of the first key found is
        /// parsed as the result.
        /// </summary>
        internal static Guid PreviewHandlerGuidForType(string ext)
        {
            Guid result = Guid.Empty;
            // Name of the shellex subkey whose default value holds the preview handler CLSID.
            string ShellExKeyForPreview = "{8895b1c6-b41f-4c1c-a562-0d564250836f}"; // http://msdn.microsoft.com/de-de/library/windows/desktop/cc144156%28v=vs.85%29.aspx
            string perceivedType = null;
            RegistryKey regKey;
            RegistryKey regKeyShellEx;
            string progId = null;
            string valueData;

            // If the extension key is missing, progId and perceivedType stay null and only the
            // extension-based lookups are tried.
            regKey = Registry.ClassesRoot.OpenSubKey(ext);

            if ( regKey != null )
            {
                // Convert.ToString gives an empty string for a missing value: such a name is not
                // looked up (a key path that starts with a backslash is refused, by Mono's registry with an exception).
                progId = Convert.ToString(regKey.GetValue(null));
                perceivedType = Convert.ToString(regKey.GetValue("PerceivedType"));
            }

            regKeyShellEx = null;

            if ( !string.IsNullOrEmpty(progId) )
            {
                regKeyShellEx = FindKeyInCuorCr(string.Format("{0}\\shellex\\{1}", progId, ShellExKeyForPreview));
            }

            if ( regKeyShellEx == null )
            {
                regKeyShellEx = FindKeyInCuorCr(string.Format("{0}\\shellex\\{1}", ext, ShellExKeyForPreview));
            }

            if ( regKeyShellEx == null )
            {
                regKeyShellEx = FindKeyInCuorCr(string.Format("SystemFileAssociations\\{0}\\shellex\\{1}", ext, ShellExKeyForPreview));

                if ( regKeyShellEx == null )
                {
                    if ( !string.IsNullOrEmpty(perceivedType) )
                    {
                        regKeyShellEx = FindKeyInCuorCr(string.Format("SystemFileAssociations\\{0}\\shellex\\{1}", perceivedType, ShellExKeyForPreview));
                    }
                }
            }

            // Guid.Empty is returned when no path matched; the constructor rejects that value.
            if ( regKeyShellEx != null )
            {
                valueData = Convert.ToString(regKeyShellEx.GetValue(null));
                return new Guid(valueData);
            }
            else
            {
                return Guid.Empty;
            }
        }

        #region thread stuff

        /// <summary>
        /// Any exception is recorded in LoadException. A COMException, an InvalidComObjectException
        /// or a null HostControl turns it into Success false, which the completion handler reports.
        /// Other exceptions are rethrown, and then Success is never assigned.
        /// </summary>
        private void InitializeHandler_FromThreadPool(object state)
        {
            bool success;

            try
            {
                success = InitializeHandler((LoadArgs)state);
            }
            catch ( Exception e )
            {
                ((LoadArgs)state).LoadException = e;

                if ( HostControl == null || e is COMException || e is InvalidComObjectException )
                {
                    success = false;
                }
                else
                {
                    throw;
                }
            }

            ((LoadArgs)state).Success = success;
        }

        /// <summary>
        /// Runs on the pool. The lock makes the null check, Unload, ReleaseComObject and clearing
        /// the field one step, so a second queued unload finds null and returns.
        /// </summary>
        private void UnloadDelegate(object state)
        {
            try
            {
                lock ( m_LockObject )
                {
                    if ( m_PreviewHandlerCom == null )
                    {
                        return;
                    }

                    m_PreviewHandlerCom.Unload();
                    Marshal.ReleaseComObject(m_PreviewHandlerCom);

                    // Clearing the field makes later Resize and Unload calls skip the released
                    // object.
                    m_PreviewHandlerCom = null;

                    Log.LogDebugMessage(string.Format("Id {2}, Thread {1}: Unloading finished {0}", this.Path, System.Threading.Thread.CurrentThread.ManagedThreadId, "-"));
                }
            }
            catch ( COMException ce )
            {
                // Only these three exception types are logged and swallowed; any other propagates
                // out of the work item.
                Log.LogException("Error unloading ComObject: {0}", ce);
            }
            catch ( InvalidCastException ice )
            {
                Log.LogException("Error unloading ComObject: {0}", ice);
            }
            catch ( InvalidComObjectException icoe )
            {
                Log.LogException("Error unloading ComObject: {0}", icoe);
            }
        }
        #endregion

        /// <summary>
        /// Carries the item, the handler and the load result from Load, through the worker thread,
        /// to HandleLoadWorkItem_Completed.
        /// </summary>
        protected class LoadArgs
        {
            private ItemIdList m_ItemIdList;

            public ItemIdList IdList
            {
                get { return m_ItemIdList; }
                set { m_ItemIdList = value; }
            }

            private CommonPreviewHandler m_PreviewHandler;

            public CommonPreviewHandler PreviewHandler
            {
                get { return m_PreviewHandler; }
                set { m_PreviewHandler = value; }
            }

            private bool m_Success;

            public bool Success
            {
                get { return m_Success; }
                set { m_Success = value; }
            }

            private Exception m_LoadException;

            public Exception LoadException
            {
                get { return m_LoadException; }
                set { m_LoadException = value; }
            }

            public LoadArgs(ItemIdList itemIdList, CommonPreviewHandler previewHandler, bool success)
            {
                this.IdList = itemIdList;
                this.PreviewHandler = previewHandler;
                this.Success = success;
            }
        }

        /// <summary>
        /// Signature of OnLoadedPreview, which is raised once per completed load work item with the
        /// outcome and any recorded exception.
        /// </summary>
        internal delegate void LoadedEventHandler(IShellPreviewHandler sender, ItemIdList pItemIdList, bool succeeded, Exception loadException);

        internal event LoadedEventHandler OnLoadedPreview;

        internal static readonly Guid cMapiHandlerGuid;
        internal static readonly Guid cOutlook2010HandlerGUID;
        internal static readonly Guid cAcrobatHandlerGuid;

        public static readonly Guid cWebPreviewHandler;

        /// <summary>
        /// Returns true when value equals either of the two handler GUIDs.
        /// </summary>
        internal static bool IsOutlookHandler(Guid value)
        {
            switch ( value.Equals(cMapiHandlerGuid) || value.Equals(cOutlook2010HandlerGUID) )
            {
                case true:
                    return true;
            }

            return false;
        }

        private IPreviewHandler m_PreviewHandlerCom;

        private System.IO.Stream m_PreviewStream;

        /// <summary>
        /// Setting a new stream closes the previous one before replacing it; assigning null just
        /// closes the current stream.
        /// </summary>
        private System.IO.Stream PreviewStream
        {
            get { return m_PreviewStream; }
            set
            {
                if ( m_PreviewStream != null )
                {
                    m_PreviewStream.Close();
                }

                m_PreviewStream = value;
            }
        }

        private WorkerThreadPool m_ThreadPool;

        internal WorkerThreadPool ThreadPool
        {
            get { return m_ThreadPool; }
        }

        /// <summary>
        /// The GUID fields and the lock are static, so one lock object is shared by every
        /// CommonPreviewHandler instance.
        /// </summary>
        static CommonPreviewHandler()
        {
            cAcrobatHandlerGuid = new Guid("{dc6efb56-9cfa-464d-8880-44885d7dc193}");
            cMapiHandlerGuid = new Guid("{53bedf0b-4e5b-4183-8dc9-b844344fa104}");
            cOutlook2010HandlerGUID = new Guid("{435fdba0-964c-43a7-8aff-cc94e21b2249}");
            cWebPreviewHandler = new Guid("{d99d682b-76e3-471e-8f43-afc1ec720414}");
            m_LockObject = new object();
        }

        private static object m_LockObject;
    }
}
