/*
 * Base class for the preview handlers: it keeps the host, file path and absolute item id list that
 * Load records, and leaves building, showing, resizing and tearing down the preview to subclasses.
 * Subclasses override Load, call this base version first so the properties are filled, and then
 * create their own control. Dispose follows the usual pattern: the public Dispose and the
 * finalizer both route into the virtual Dispose(bool) for subclasses to override.
 */
using System;
using System.Runtime.InteropServices;
using System.IO;

namespace RenneBex
{
    abstract class BasePreviewHandler : RenneBex.Com.IShellPreviewHandler
    {
        private string m_Path;

        private ItemIdList m_ItemIdList;

        private Guid m_PreviewHandlerGuid;

        private ICommonPreviewHandlerHost m_HostControl;

        protected internal string Path
        {
            get { return m_Path; }
            set { m_Path = value; }
        }

        protected internal ItemIdList ItemIdList
        {
            get { return m_ItemIdList; }
            set { m_ItemIdList = value; }
        }

        protected internal Guid PreviewHandlerGuid
        {
            get { return m_PreviewHandlerGuid; }
            set { m_PreviewHandlerGuid = value; }
        }

        protected internal ICommonPreviewHandlerHost HostControl
        {
            get
            {
                return m_HostControl;
            }
            set
            {
                m_HostControl = value;
            }
        }

        protected virtual void Dispose(Boolean disposing)
        {
        }

        public void Dispose()
        {
            this.Dispose(true);
            // The finalizer is skipped once Dispose has run, so the overridden Dispose(bool) is
            // not entered a second time for the same object.
            GC.SuppressFinalize(this);
        }

        ~BasePreviewHandler()
        {
            this.Dispose(false);
        }

        /// <summary>
        /// Records all three arguments and returns true, so an override can start by calling this
        /// method before it adds anything of its own.
        /// </summary>
        public virtual Boolean Load(ICommonPreviewHandlerHost p_Parent, string p_Path, ItemIdList p_AbsolutePidl)
        {
            m_HostControl = p_Parent;

            m_Path = p_Path;

            this.ItemIdList = p_AbsolutePidl;

            return true;
        }

        public abstract void Unload();

        public abstract void Show();

        public abstract void Resize();
    }
}
