/*
 * Hosts a shell preview handler inside a Windows Forms control and forwards load, show, resize and
 * unload to a CommonPreviewHandler built from a class id and worker thread pool. Load subscribes
 * to the handler's loaded event, and completion is passed back to the owning file preview control
 * with this control as the source. Unload disposes the control, which in turn unloads and disposes
 * the handler.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Threading;

namespace RenneBex
{
	[ToolboxItem(false)]
	class PreviewHostControl : Control, IShellPreviewHandler, ICommonPreviewHandlerHost
	{
		private CommonPreviewHandler m_PreviewHandler;
		private ICommonPreviewHandlerHost m_FilePreviewControl;

		public PreviewHostControl(ShellFilePreview bv_FilePreviewControl, Guid bv_ClsId,WorkerThreadPool bv_ThreadPool)
		{
			m_FilePreviewControl = bv_FilePreviewControl;
			m_PreviewHandler = new CommonPreviewHandler(bv_ClsId, bv_ThreadPool);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (m_PreviewHandler != null))
			{
				m_PreviewHandler.Unload();
				m_PreviewHandler.Dispose();
			}
			base.Dispose(disposing);
		}

		#region ICommonPreviewHandlerHost Members

		public RECT GetDisplayRect() 
		{
			return new RECT(ClientRectangle);
		}

		public SynchronizationContext GetSynchronizationContext()
		{
			// The parent is cast to ShellFilePreview, so this control must sit inside one; with no
			// parent, null is returned.
			return Parent != null ? ((ShellFilePreview)Parent).GetUiSynchronizationContext() : null;
		}

		public IntPtr GetWindowHandle()
		{
			return Handle;
		}

		public bool Load(ICommonPreviewHandlerHost bv_FilePreviewHandler, string bv_FilePath, ItemIdList bv_ItemIdList)
		{
			m_PreviewHandler.OnLoadedPreview += OnCommonPreviewHandlerLoaded;
			return m_PreviewHandler.Load(this, bv_FilePath, bv_ItemIdList);
		}

		public void OnCommonPreviewHandlerLoaded(IShellPreviewHandler bv_FilePreviewHandler, ItemIdList bv_ItemIdList, bool bv_Success, Exception bv_Exception)
		{
			m_FilePreviewControl.OnCommonPreviewHandlerLoaded(this,bv_ItemIdList, bv_Success, bv_Exception);
		}

		public void Unload()
		{
			Dispose();
		}

		public new void Show()
		{
			// The control stays hidden while the handler shows, and the finally block makes it
			// visible again even if Show throws.
			Visible = false;
			try
			{
				m_PreviewHandler.Show();
			}
			finally
			{
				Visible = true;
			}
		}

		void IShellPreviewHandler.Resize()
		{
			m_PreviewHandler.Resize();
		}

		#endregion
	}
}
