using System.Threading;

namespace RenneBex
{
	public partial class WorkerThreadPool
	{
		// The names the worker threads call the pool by: the count of work items not yet done, handing a thread
		// back after its work item, and the notice that all work items are done.
		internal ref int au => ref m_WorkItemsCount;

		internal void Ⴓ(CysarenThread thread) {
			ReInsert(thread);
		}

		internal void Ⴗ() {
			AllDone();
		}
	}
}
