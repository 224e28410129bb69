using System;

namespace RenneBex
{
	/// <summary>
	/// Data of WorkerThreadPool.NewWorkItemEvent: the work item that is just being handed to a worker thread.
	/// </summary>
	public class NewWorkItemEventArgs : EventArgs
	{
		private readonly IWorkItem m_WorkItem;

		public NewWorkItemEventArgs(IWorkItem workItem)
		{
			m_WorkItem = workItem;
		}

		public IWorkItem WorkItem
		{
			get { return m_WorkItem; }
		}
	}
}
