/*
 * Abstract list item that ties a file-system path to lazily built absolute and relative item-id
 * lists. Setting Path clears both lists, so the next GetItemPidls call rebuilds them from the new
 * path. SetItemIdList instead supplies a ready absolute list. IsFolder and GetParentPath use the
 * id list when it exists and otherwise fall back to path-based lookups.
 */
using System;
using System.Windows.Forms;

namespace RenneBex
{
	/// <summary>
	/// Base class for special items for use in <see cref="Cysaren.Windows.Forms.ShellListView"/>-control.
	/// </summary>
	[Serializable]
	public abstract class CustomFileListItem : ShellListBaseItem
	{
		#region Constructor

		protected CustomFileListItem()
			: base(String.Empty)
		{ }

		protected CustomFileListItem(string p_Caption)
			: base(p_Caption)
		{ }

		#endregion

		private string m_Path;

		internal override void GetItemPidls()
		{
			// The absolute list is built only when missing, so one given through SetItemIdList is
			// kept; the relative list is recomputed from it on every call.
			if (AbsoluteItemIdList_Internal == null)
			{
				AbsoluteItemIdList_Internal = new ItemIdList(Path);
			}

			RelativeItemIdList_Internal = AbsoluteItemIdList_Internal.LastPart();
		}

		internal void SetItemIdList(ItemIdList p_AbsolutePidl)
		{
			AbsoluteItemIdList_Internal = p_AbsolutePidl;
			RelativeItemIdList_Internal = AbsoluteItemIdList_Internal.LastPart();
		}

		protected internal abstract void AcquireImageIndecesViaThreadPool();

		public virtual string Path
		{
			get { return m_Path; }
			set
			{
				if (m_Path == value) return;
				m_Path = value;
				// Clearing both lists makes the next GetItemPidls call rebuild them from the new
				// path.
				AbsoluteItemIdList_Internal = null;
				RelativeItemIdList_Internal = null;
			}
		}

		private bool m_IsPathBeingChecked;

		internal bool GetIsPathBeingChecked()
		{
			return m_IsPathBeingChecked;
		}

		internal void SetIsPathBeingChecked(bool p_IsPathBeingChecked)
		{
			m_IsPathBeingChecked = p_IsPathBeingChecked;
		}

		private bool? m_IsFolder;
		/// <summary>
		/// Gets if this item represents a folder or not.
		/// </summary>
		public override bool IsFolder
		{
			get
			{
				// Worked out on the first read and cached; the internal setter can preset it.
				if (!m_IsFolder.HasValue)
				{
					if (AbsoluteItemIdList_Internal != null)
					{
						m_IsFolder = AbsoluteItemIdList_Internal.IsFolder;
					}
					else
					{
						m_IsFolder = RenneBex.IO.Directory.Exists(Path);
					}
				}

				return m_IsFolder.Value;
			}
			internal set { m_IsFolder = value; }
		}

		/// <summary>
		/// Used internally for optimization.
		/// </summary>
		internal string GetParentPath()
		{
			if (AbsoluteItemIdList_Internal != null)
			{
				return AbsoluteItemIdList_Internal.ParentPath;
			}

			return PathCollection.GetParentPathFromPath(Path);
		}

		/// <summary>
		/// Holds -1 until a size is assigned.
		/// </summary>
		private long m_FileSize = -1;
		public virtual long FileSize
		{
			get { return m_FileSize; }
			set { m_FileSize = value; }
		}
	}
}
