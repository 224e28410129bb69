/*
 * Keeps a selection of paths together with running totals of size, file count and folder count,
 * which subclasses maintain through the abstract add, remove and size hooks. Totals go back to
 * zero when the selection is cleared, size calculation is switched, or background work is aborted.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace RenneBex
{
	#region BaseSelectionList

	[Serializable]
	public abstract class BaseSelectionList : WinFormsPathCollection
	{
		/// <summary>
		/// When true, subclasses' size calculation runs; changing it resets the totals in the
		/// setter below.
		/// </summary>
		private bool m_CalculateSelectedFiles = true;
		protected long m_Size;
		protected int m_FileCount;
		protected int m_FolderCount;

		/// <summary>
		/// The setter below calls this with false while rebuilding totals, so false adds a path's
		/// contribution.
		/// </summary>
		protected abstract void CalculateAndUpdateSize(string p_Path, bool p_Subtract);
		protected abstract CheckState PathSelected(string pPath, out bool pIsSubItemOf);
		protected abstract string CompletePathSelected(string p_Path);
		public abstract void AddPathToSelection(string p_Path);
		public abstract void RemovePathFromSelection(string p_Path);

		protected BaseSelectionList()
		{
			CheckIfExists = true;
		}

		~BaseSelectionList()
		{
			// The finalizer passes false, so queued size work is aborted only on an explicit
			// Dispose.
			Dispose(false);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				AbortSizeCalculation();
			}
			base.Dispose(disposing);
		}

		[Description("Aborts the calculation of the selected files size.")]
		protected void AbortSizeCalculation()
		{
			// Terminates the worker-pool items whose tag is this object's hash code.
			WorkerThreadPool.Instance.TerminateWorkItemsForTag(GetHashCode());
			// Adding the negated current value brings each total back to zero through an atomic
			// update.
			System.Threading.Interlocked.Add(ref m_FolderCount, -m_FolderCount);
			System.Threading.Interlocked.Add(ref m_Size, -m_Size);
			System.Threading.Interlocked.Add(ref m_FileCount, -m_FileCount);
		}

        [System.ComponentModel.Description("Get the total size of the selected items.")]
		public long Size
		{
			get { return m_Size; }
			protected set { m_Size = value; }
		}

        [System.ComponentModel.Description("Get the total number of selected files.")]
		public int FileCount
		{
			get { return m_FileCount; }
			protected set { m_FileCount = value; }
		}

        [System.ComponentModel.Description("Get the total number of selected folders.")]
		public int FolderCount
		{
			get { return m_FolderCount; }
			protected set { m_FolderCount = value; }
		}

		/// <summary>
		/// Starts a batch of changes: Change is held back until the matching EndUpdate.
		/// </summary>
		public void BeginUpdate()
		{
			m_UpdateCounter++;
		}

		/// <summary>
		/// Ends a batch of changes; the outermost call raises Change once.
		/// </summary>
		public virtual void EndUpdate()
		{
			// The counter never drops below zero: Begin, Begin, End leaves 1 and raises nothing,
			// and the second End reaches 0 and raises Change. An unmatched End also raises it.
			if (m_UpdateCounter > 0)
				m_UpdateCounter--;
			if (m_UpdateCounter == 0)
				OnChanged();
		}

		public bool IsUpdating()
		{
			return m_UpdateCounter > 0;
		}

		protected string GetListItem(int pIndex)
		{
			return base.BaseGet(pIndex).ToString();
		}

		public override void Clear()
		{
			// Unlike the setter below, this also resets the folder count before the base list is
			// emptied.
			System.Threading.Interlocked.Add(ref m_FolderCount, -m_FolderCount);
			System.Threading.Interlocked.Add(ref m_Size, -m_Size);
			System.Threading.Interlocked.Add(ref m_FileCount, -m_FileCount);
			base.Clear();
		}

		[Description("Controls whether the size and count of the selected files is calculated.")]
		public bool CalculateSelectedFiles
		{
			get { return m_CalculateSelectedFiles; }
			set
			{
				if (value != m_CalculateSelectedFiles)
				{
					m_CalculateSelectedFiles = value;
					// The folder count is left as is; only size and file count are reset.
					System.Threading.Interlocked.Add(ref m_Size, -m_Size);
					System.Threading.Interlocked.Add(ref m_FileCount, -m_FileCount);

					if (m_CalculateSelectedFiles)
					{
						// Rebuilds the totals by adding every current entry.
						foreach (string item in this)
						{
							CalculateAndUpdateSize(item, false);
						}
					}
				}
			}
		}
	}

	#endregion
}
