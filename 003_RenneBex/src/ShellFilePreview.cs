using System;
using System.ComponentModel;
using System.Threading;
using System.Windows.Forms;

namespace RenneBex
{
	/// <summary>
	/// Preview pane for a shell item. A file with a registered preview handler is shown by that
	/// handler in a child window; PDF files without one by the PDF control; everything else, and
	/// files whose handler fails, as a thumbnail.
	/// </summary>
	[ToolboxItem(true), Description("Shows a preview of the selected file.")]
	public class ShellFilePreview : Control, ICommonPreviewHandlerHost, IShellControlConnectorTarget
	{
		private readonly SynchronizationContext m_UiContext;
		private IShellPreviewHandler m_Handler;
		private ItemIdList m_ItemIdList;
		private ShellControlConnector m_ShellControlConnector;

		public ShellFilePreview()
		{
			m_UiContext = SynchronizationContext.Current ?? new WindowsFormsSynchronizationContext();
		}

		/// <summary>Occurs when a preview has been loaded.</summary>
		[Category("ShellBrowser"), Description("Occurs when a preview has been loaded.")]
		public event EventHandler AfterPreviewLoaded;

		/// <summary>
		/// The previewed item; setting it loads its preview, null clears the pane.
		/// </summary>
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public ItemIdList ItemIdList
		{
			get { return m_ItemIdList; }
			set { LoadPreview(value); }
		}

		/// <summary>Connects the pane to the selection of the other connected controls.</summary>
		[Category("ShellBrowser"), DefaultValue(null)]
		public ShellControlConnector ShellControlConnector
		{
			get { return m_ShellControlConnector; }
			set
			{
				if (m_ShellControlConnector != null)
					m_ShellControlConnector.DeregisterShellControl(this);
				m_ShellControlConnector = value;
				if (m_ShellControlConnector != null)
					m_ShellControlConnector.RegisterShellControl(this);
			}
		}

		public void FolderChanged(ItemIdList p_ItemIdList)
		{
			LoadPreview(null);
		}

		public void SelectedFileChange(ItemIdList p_ItemIdList)
		{
			LoadPreview(p_ItemIdList);
		}

		private void LoadPreview(ItemIdList item)
		{
			UnloadPreview();
			m_ItemIdList = item;
			if (ItemIdList.IsNullOrInvalid(item))
				return;

			string path = item.Path;
			string extension = item.IsFolder || string.IsNullOrEmpty(path) ? string.Empty : RenneBex.IO.Path.GetExtension(path);
			Guid handlerId = extension.Length > 0 ? CommonPreviewHandler.PreviewHandlerGuidForType(extension) : Guid.Empty;
			if (handlerId != Guid.Empty)
			{
				PreviewHostControl host = null;
				try
				{
					host = new PreviewHostControl(this, handlerId, WorkerThreadPool.Instance);
					host.Dock = DockStyle.Fill;
					Controls.Add(host);
					m_Handler = host;
					// The outcome arrives in OnCommonPreviewHandlerLoaded.
					host.Load(this, path, item);
					return;
				}
				catch (Exception e)
				{
					Log.LogException("Creating the preview handler failed", e);
					m_Handler = null;
					if (host != null)
						host.Dispose();
				}
			}

			BasePreviewHandler handler = null;
			if (string.Equals(extension, ".pdf", StringComparison.OrdinalIgnoreCase))
			{
				handler = new PdfPreviewHandler();
				if (!handler.Load(this, path, item))
				{
					handler.Dispose();
					handler = null;
				}
			}
			if (handler == null)
			{
				handler = new ThumbnailPreviewHandler();
				handler.Load(this, path, item);
			}
			m_Handler = handler;
			handler.Show();
		}

		private void UnloadPreview()
		{
			IShellPreviewHandler handler = m_Handler;
			m_Handler = null;
			m_ItemIdList = null;
			if (handler == null)
				return;
			handler.Unload();
			BasePreviewHandler basePreviewHandler = handler as BasePreviewHandler;
			if (basePreviewHandler != null)
				basePreviewHandler.Dispose();
		}

		#region ICommonPreviewHandlerHost Members

		public SynchronizationContext GetSynchronizationContext()
		{
			return m_UiContext;
		}

		public RECT GetDisplayRect()
		{
			return new RECT(ClientRectangle);
		}

		public IntPtr GetWindowHandle()
		{
			return Handle;
		}

		/// <summary>
		/// Shows the loaded preview; when the handler failed, the item is shown as a thumbnail
		/// instead. Results of a preview that was replaced meanwhile are ignored.
		/// </summary>
		public void OnCommonPreviewHandlerLoaded(IShellPreviewHandler sender, ItemIdList pItemIdList, bool succeeded, Exception loadException)
		{
			if (sender == null || !ReferenceEquals(sender, m_Handler))
				return;
			if (succeeded)
			{
				sender.Show();
				OnAfterPreviewLoaded(new AfterLoadedPreviewEventArgs(pItemIdList.Path, true));
				return;
			}

			if (loadException != null)
				Log.LogException("Loading the preview failed", loadException);
			ItemIdList item = m_ItemIdList;
			UnloadPreview();
			m_ItemIdList = item;
			ImagePreviewHandler handler = new ImagePreviewHandler();
			handler.Load(this, item.Path, item);
			m_Handler = handler;
			handler.Show();
		}

		#endregion

		/// <summary>
		/// The synchronization context of the UI thread the pane was created on.
		/// </summary>
		public SynchronizationContext GetUiSynchronizationContext()
		{
			return m_UiContext;
		}

		protected internal virtual void OnAfterPreviewLoaded(EventArgs e)
		{
			EventHandler handler = AfterPreviewLoaded;
			if (handler != null)
				handler(this, e);
		}

		/// <summary>Raises Click for a click on the preview.</summary>
		internal new void OnClick(EventArgs e)
		{
			base.OnClick(e);
		}

		/// <summary>Raises DoubleClick for a double-click on the preview.</summary>
		internal new void OnDoubleClick(EventArgs e)
		{
			base.OnDoubleClick(e);
		}

		internal void RaiseClick(EventArgs e)
		{
			base.OnClick(e);
		}

		internal void RaiseDoubleClick(EventArgs e)
		{
			base.OnDoubleClick(e);
		}

		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			if (m_Handler != null)
				m_Handler.Resize();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				ShellControlConnector = null;
				UnloadPreview();
			}
			base.Dispose(disposing);
		}
	}
}
