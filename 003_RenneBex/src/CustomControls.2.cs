/*
 * Provides a check-state event argument type, two preview handlers for a ShellFilePreview host,
 * and a drive list item whose size columns are filled in the background. The thumbnail handler's
 * Load builds a hidden, disabled ThumbnailImage. Show feeds it the current item and enables it.
 * Unload or Dispose releases it. The placeholder handler shows a PreviewPanel set from outside. A
 * drive item queues at most one DetailsWorkItem at a time. Its loader reads capacity on a worker
 * thread and posts list changes back through BeginInvoke. The work item's completion handler then
 * writes the columns and clears the pending marker.
 */
using System;
using System.Globalization;
using System.Threading;
using System.Windows.Forms;
namespace RenneBex
{
	/// <summary>
	/// Only closes the generic argument type over ShellListBaseItem and passes both values to the
	/// base constructor.
	/// </summary>
	public class CheckStateChangedEventArgs : ItemCheckStateChangedEventArgs<ShellListBaseItem>
	{
		public CheckStateChangedEventArgs(ShellListBaseItem item, CheckState oldCheckState) : base(item, oldCheckState)
		{
		}
	}
}
namespace RenneBex
{
	internal class ThumbnailPreviewHandler : PreviewHandlerBase
	{
		private ThumbnailImage Thumbnail;

		private ShellFilePreview FilePreview;

		/// <summary>
		/// Unload nulls Thumbnail after disposing it, so a later Dispose skips it rather than
		/// disposing it twice.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if(this.Thumbnail != null)
			{
				this.Thumbnail.Dispose();
				this.Thumbnail = null;
			}

			base.Dispose(disposing);
		}
		/// <summary>
		/// The control is created disabled and invisible and only becomes visible in Show. Its
		/// Click, DoubleClick and ThumbnailLoaded handlers all forward to FilePreview, so that
		/// field must be set first.
		/// </summary>
		public override bool Load(ICommonPreviewHandlerHost p_Parent, string p_Path, ItemIdList p_AbsolutePidl)
		{
			bool dc = base.Load(p_Parent, p_Path, p_AbsolutePidl);

			this.FilePreview = p_Parent as ShellFilePreview;

			bool hh = true;

			this.Thumbnail = new ThumbnailImage();
			this.Thumbnail.Dock = DockStyle.Fill;
			this.Thumbnail.Parent = this.FilePreview;

			this.Thumbnail.Enabled = false;

			this.Thumbnail.Visible = false;
			this.Thumbnail.IconsAsThumnbnails = false;

			this.Thumbnail.DoubleClick += new EventHandler(Thumbnail_DoubleClick);
			this.Thumbnail.Click += new EventHandler(Thumbnail_Click);
			this.Thumbnail.ThumbnailLoaded += new EventHandler(Thumbnail_ThumbnailLoaded);

			this.FilePreview.Controls.Add(this.Thumbnail);
			this.Thumbnail.EndInit();

			return hh;
		}
		/// <summary>
		/// The null check makes Show do nothing before Load or after Unload.
		/// </summary>
		public override void Show()
		{
			if(this.Thumbnail != null)
			{
				this.Thumbnail.SelectedFileChange(base.__nbd7333b06d436e7cae2560e0());
				this.Thumbnail.Show();
				this.Thumbnail.Enabled = true;
			}
		}
		public override void Resize()
		{
			this.Thumbnail.Refresh();
		}
		public override void Unload()
		{
			if(this.Thumbnail != null)
			{
				this.Thumbnail.ClearImage();
				this.Thumbnail.Dispose();
				this.Thumbnail = null;
			}
		}
		/// <summary>
		/// When no image could be made, the control is hidden again and the host is told through
		/// the second argument, which is true exactly when Image is null.
		/// </summary>
		private void Thumbnail_ThumbnailLoaded(object sender, EventArgs e)
		{
			if(this.Thumbnail.Image == null)
			{
				this.Thumbnail.Visible = false;
				this.Thumbnail.Enabled = false;
			}

			this.FilePreview.OnAfterPreviewLoaded(new AfterLoadedPreviewEventArgs(base.__nbd7333b06d436e7cae2560e0().DisplayPath, (this.Thumbnail.Image == null)));
		}
		private void Thumbnail_Click(object sender, EventArgs e)
		{
			this.FilePreview.ov(e);
		}
		private void Thumbnail_DoubleClick(object sender, EventArgs e)
		{
			// Ignores double-clicks while either control is disabled or no item id list is
			// available.
			if(!this.FilePreview.Enabled || !this.Thumbnail.Enabled || (base.__nbd7333b06d436e7cae2560e0() == null))
			{
				return;
			}

			ShellBrowser th = default(ShellBrowser);

			// A temporary ShellBrowser is aimed at the item to run the command. The using block
			// disposes it before FilePreview.ow is raised.
			using(th = new ShellBrowser())
			{
				th.AbsoluteItemIdList = base.__nbd7333b06d436e7cae2560e0();
				th.InvokeContextMenuCommand((ShellCommand)string.Empty);
			}

			this.FilePreview.ow(e);
		}
	}
}
namespace RenneBex
{
	/// <summary>
	/// Form and FileSystemItem are assigned from outside this class. Show reports the preview as
	/// loaded with a false flag, and Resize does nothing.
	/// </summary>
	internal class PlaceholderPreviewHandler : PreviewHandlerBase
	{
		internal PreviewPanel Form;

		internal ShellFilePreview FileSystemItem;

		public override void Show()
		{
			if(this.Form != null)
			{
				this.Form.Show();
				this.Form.Enabled = true;

				this.FileSystemItem.OnAfterPreviewLoaded(new AfterLoadedPreviewEventArgs(base.__nbd7333b06d436e7cae2560e0().DisplayPath, false));
			}
		}
		public override void Resize()
		{
		}
		public override void Unload()
		{
			if(this.Form != null)
			{
				this.Form.Dispose();
				this.Form = null;
			}
		}
	}
}
namespace RenneBex
{
	[Serializable]
	public class DriveListItem : CustomFileListItem
	{
		private long totalBytes;

		private long availableBytes;

		private int imageIndex;

		public DriveListItem()
		{
			// Starts with the small folder icon. LoadDetails later replaces this with the drive's
			// own index.
			this.imageIndex = SystemImageList.GetFolderIconNumber(false, SystemImageListSize.SmallIcons);
		}

		public DriveListItem(string pPath)
			: base(pPath)
		{
			this.imageIndex = SystemImageList.GetFolderIconNumber(false, SystemImageListSize.SmallIcons);
			Path = pPath;
		}

		/// <summary>
		/// Setting Path also sets Text, so the item's label always shows the path.
		/// </summary>
		public override string Path
		{
			get
			{
				return base.Path;
			}
			set
			{
				base.Path = value;
				base.Text = value;
			}
		}

		public long TotalBytes
		{
			get
			{
				return this.totalBytes;
			}
		}

		public long AvailableBytes
		{
			get
			{
				return this.availableBytes;
			}
		}

		/// <summary>
		/// For 25 available of 100 total this gives 25. A total of zero or less yields 0 instead of
		/// dividing by zero.
		/// </summary>
		public double AvailablePercent
		{
			get
			{
				return (TotalBytes <= 0) ? 0 : ((double)AvailableBytes / (double)TotalBytes) * 100;
			}
		}

		/// <summary>
		/// Left empty, so the image index comes only from the constructors and LoadDetails.
		/// </summary>
		protected internal override void AcquireImageIndecesViaThreadPool()
		{
		}

		/// <summary>
		/// Clears both flags that make CompleteDetails return early, so the next call loads details
		/// again.
		/// </summary>
		internal void ResetDetails()
		{
			this.ColumnInfoAvailable = false;

			this.DetailsCompleted = false;

			this.CompleteDetails();
		}

		public override void CompleteDetails(CysarenBaseShellListView pListView)
		{
			DetailsLoader loader = new DetailsLoader();
			loader.Item = this;
			loader.ShellListView = pListView;

			if(this.ColumnInfoAvailable || this.DetailsCompleted)
			{
				return;
			}

			if(loader.ShellListView == null)
			{
				return;
			}

			// With no size known yet, the columns are written with zero values. That call also
			// sets ColumnInfoAvailable.
			if(this.totalBytes == 0)
			{
				this.FillSubitems(-1);
			}

			// A non-null ItemIdListWorkItem marks a load already queued, so at most one runs per
			// item.
			if(this.ItemIdListWorkItem != null)
			{
				return;
			}

			// Captures the calling thread's SynchronizationContext together with the worker and
			// completion callbacks.
			DetailsWorkItem workItem = new DetailsWorkItem(this, loader.ShellListView.ip(), SynchronizationContext.Current, new WaitCallback(loader.LoadDetails), new EventHandler<GUIWorkItemCompletedEventArgs>(loader.OnWorkItemCompleted));

			this.ItemIdListWorkItem = workItem;

			WorkerThreadPool.Instance.AddWorkItem(workItem);
		}

		/// <summary>
		/// Pads with empty strings until there is one subitem per shell column, so indexes 1 to 3
		/// exist in FillSubitems.
		/// </summary>
		internal override void PrepareSubitems(CysarenBaseShellListView pShellListView)
		{
			while(base.SubItems.Count < pShellListView.NumShellColumns)
			{
				base.SubItems.Add(string.Empty);
			}
		}

		internal override void FillSubitems()
		{
			this.CompleteDetails();
		}

		/// <summary>
		/// Needs at least four columns. For 500 total and 125 available bytes, column 3 shows
		/// "25.0%" in the current culture.
		/// </summary>
		internal override void FillSubitems(int pIndex)
		{
			DriveList tDriveList = base.ListView as DriveList;

			if(tDriveList == null || tDriveList.NumShellColumns < 4)
			{
				return;
			}

			this.PrepareSubitems(tDriveList);

			base.ImageIndex = this.imageIndex;
			base.SubItems[1].Text = NativeMethods.ByteSizeFormat.__ncf35563bb82f59cca8962952(this.TotalBytes, false);
			base.SubItems[2].Text = NativeMethods.ByteSizeFormat.__ncf35563bb82f59cca8962952(this.AvailableBytes, false);
			base.SubItems[3].Text = string.Format(CultureInfo.CurrentCulture, "{0:0.0}%", this.AvailablePercent);

			this.ColumnInfoAvailable = true;
		}

		private sealed class DetailsLoader
		{
			internal DriveListItem Item;

			internal CysarenBaseShellListView ShellListView;

			public DetailsLoader()
			{
			}

			/// <summary>
			/// Runs on a worker thread. On a failed parse, TryParse leaves the field at 0. List
			/// changes are posted with BeginInvoke, and only once the handle exists.
			/// </summary>
			internal void LoadDetails(object state)
			{
				object tCapacity = null;
				ItemIdList tItemIdList = this.Item.AbsoluteItemIdList;

				if(tItemIdList.Reload())
				{
					this.Item.imageIndex = SystemImageList.GetIndexFromItemIdList(tItemIdList, false);

					tItemIdList.__n258cf5fc0db750e348b7ab62(SHCOLUMNID.ShellColumnName);

					tCapacity = tItemIdList.GetPropertyVariantValue(SHCOLUMNID.ShellColumnVolumeFullCapacity);

					if(tCapacity != null)
					{
						long.TryParse(tCapacity.ToString(), out this.Item.totalBytes);
					}

					// A zero capacity, whether missing or unparsable, removes the drive from the
					// list.
					if(this.Item.totalBytes == 0 && this.ShellListView.IsHandleCreated)
					{
						this.ShellListView.BeginInvoke(new MethodInvoker(RemoveFromList));
					}

					object tFreeSize = tItemIdList.GetPropertyVariantValue(SHCOLUMNID.ShellColumnVolumeFreeSize);

					if(tFreeSize != null)
					{
						long.TryParse(tFreeSize.ToString(), out this.Item.availableBytes);
					}

					if(this.ShellListView.CheckBoxes && this.ShellListView.IsHandleCreated)
					{
						this.ShellListView.BeginInvoke(new MethodInvoker(RefreshCheckStateCallback));
					}

					// Only reached when Reload succeeds. After a failed reload the item is removed
					// only if the DriveList has CheckIfExists set.
					this.Item.DetailsCompleted = true;

					return;
				}

				if((this.ShellListView as DriveList).CheckIfExists && this.ShellListView.IsHandleCreated)
				{
					this.ShellListView.BeginInvoke(new MethodInvoker(RemoveLaterFromList));
				}
			}

			internal void RemoveFromList()
			{
				this.ShellListView.RemoveItemFromList(this.Item);
			}

			internal void RefreshCheckStateCallback()
			{
				this.Item.RefreshCheckState();
			}

			internal void RemoveLaterFromList()
			{
				this.ShellListView.RemoveItemFromList(this.Item);
			}

			/// <summary>
			/// Writes the columns only while the item still belongs to a list. Clearing the work
			/// item lets CompleteDetails queue another load.
			/// </summary>
			internal void OnWorkItemCompleted(object sender, GUIWorkItemCompletedEventArgs e)
			{
				ListView tListView = this.Item.ListView;

				if(tListView != null)
				{
					this.Item.FillSubitems(-1);
				}

				this.Item.ItemIdListWorkItem = null;
			}
		}
	}
}
