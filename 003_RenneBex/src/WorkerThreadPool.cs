/*
 * Runs queued work items on a bounded set of worker threads and supervises those threads.
 * AddWorkItem and the QueueUserWorkItem overloads enqueue items and then call
 * AddNewThreadIfNecessary, the dispatcher: it may add one thread, pairs waiting items with idle
 * threads by moving each thread to the busy queue, then prunes threads idle too long or busy too
 * long. A thread that finishes comes back through ReInsert, which moves it to the idle queue and
 * dispatches again. Thread counts and both thread queues are changed under m_Threads, and the
 * Terminated and Paused flags each have their own lock. TerminateProcessing, Dispose and the
 * application-exit hook all drop queued work and stop every thread, and WaitFinish blocks on the
 * event they set.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Security;
using System.Threading;
using System.Reflection;


namespace RenneBex {
	/// <summary>
	/// Pool of CysarenThread workers fed from a work item queue. Idle threads sit in m_ThreadQueue and
	/// busy ones in m_BusyQueue, and m_NumberOfWorkerThreads counts both. It is changed only under
	/// m_Threads.
	/// </summary>
	public partial class WorkerThreadPool : IDisposable {
		public static bool DEBUG = false;

		/// <summary>
		/// Shared by every pool instance; AddNewThreadIfNecessary reads its idle percentage to
		/// decide whether another thread may be added.
		/// </summary>
		private static readonly CpuUsage s_CpuUsage = new CpuUsage();

		#region Inner Type: WaitCallbackWorkItem
		/// <summary>
		/// Wraps a WaitCallback and its state; the handle overloads store it in Tag, which
		/// TerminateWorkItemsForTag matches on.
		/// </summary>
		internal class WaitCallbackWorkItem : BasicWorkItem {
			#region Private Fields
			private readonly WaitCallback m_WaitCallBack;
			private readonly object m_State;
			/// <summary>
			/// Delay before the callback runs, slept on the worker thread itself; zero or negative
			/// means no delay.
			/// </summary>
			private int m_timeToWait;
			#endregion
			#region Constructor
			public WaitCallbackWorkItem(WaitCallback waitCallBack, object state) {
				m_WaitCallBack = waitCallBack;
				m_State = state;
			}
			public WaitCallbackWorkItem(WaitCallback waitCallBack, object state, int handle) {
				m_WaitCallBack = waitCallBack;
				m_State = state;
				Tag = handle;
			}
			public WaitCallbackWorkItem(WaitCallback waitCallBack, object state, int handle, int timeToWait) {
				m_WaitCallBack = waitCallBack;
				m_State = state;
				Tag = handle;
				m_timeToWait = timeToWait;
			}
			#endregion
			#region Public Methods
			/// <summary>
			/// The IsTerminated check comes after the sleep, so a terminate during the delay skips
			/// the callback; e.g. with a 500 delay and a terminate at 200, the thread still sleeps
			/// the full 500 and then skips the callback.
			/// </summary>
			public override void DoWork() {
				if (m_timeToWait > 0) {
					Thread.Sleep(m_timeToWait);
				}
				if (!IsTerminated) {
					m_WaitCallBack(m_State);
				}
			}
			#endregion
		}
		#endregion // Inner Type WaitCallbackWorkItem


		#region Inner Type: ActionWorkItem
		/// <summary>
		/// Typed counterpart of WaitCallbackWorkItem; the optional name tag is what the pool's
		/// ToString lists for this item.
		/// </summary>
		private class ActionWorkItem<T> : BasicWorkItem where T : class {
			#region Private Fields
			private readonly Action<T> m_Action;
			private readonly T m_State;
			private readonly string m_NameTag = string.Empty;
			#endregion
			#region Constructor
			public ActionWorkItem(Action<T> action, T state) {
				m_Action = action;
				m_State = state;
			}
			public ActionWorkItem(Action<T> pAction, T pState, string pNameTag) {
				m_NameTag = pNameTag;
				m_Action = pAction;
				m_State = pState;
			}
			#endregion
			#region Public Methods
			public override void DoWork() {
				if (!IsTerminated) {
					m_Action(m_State);
				}
			}
			/// <summary>
			/// With no tag this returns an empty string, and the pool's ToString skips empty
			/// strings, so untagged items are left out of its listing.
			/// </summary>
			public override string ToString() {
				return m_NameTag;
			}
			#endregion
		}
		#endregion // Inner Type: ActionWorkItem


		#region Private Fields
		private int m_MaxWorkerThreads;
		private readonly ItemsQueue<CysarenThread> m_ThreadQueue;
		private readonly ItemsQueue<CysarenThread> m_BusyQueue;
		/// <summary>
		/// Raised with Interlocked on every accepted AddWorkItem and lowered by the terminate
		/// methods; reaching zero there raises AllDone.
		/// </summary>
		internal int m_WorkItemsCount;
		private readonly object m_QueueLock;
		private bool m_Terminated;
		private readonly object m_TerminatedLock;
		private bool m_Paused;
		private readonly object m_PausedLock;
		/// <summary>
		/// Filled by TerminateWorkitemForTag while the busy queue is iterated and reset at the
		/// start of each TerminateWorkItemsForTag call.
		/// </summary>
		private int m_TerminateCount;
		/// <summary>
		/// Passes the target type to the RemoveWorkItemOfType callback; it is set only for the
		/// duration of TerminateWorkItemsForType.
		/// </summary>
		private Type m_WorkItemTypeToTerminate;
		private int m_Tagfortermination;
		private readonly bool m_InstaceinitializesCOM;
		private int m_MaxIdleTime;
		private int m_MaxBusyTime;
		private EventHandler m_AllWorkItemsDone;
		private EventHandler<NewWorkItemEventArgs> m_NewWorkItemEvent;
		private bool m_queryCpuUsage;
		private int m_MaxCpuUsage;
		private int m_MaxTimeUntilHardTerminate;
		/// <summary>
		/// Lock object guarding m_ThreadQueue, m_BusyQueue and m_NumberOfWorkerThreads together;
		/// Monitor locks are reentrant, so helpers that lock it again from inside another holder do
		/// not block.
		/// </summary>
		private readonly object m_Threads;
		private readonly object m_IsDisposingLock;
		private bool m_IsDisposed;
		/// <summary>
		/// Set by AllDone and TerminateProcessing and waited on by WaitFinish; as an AutoResetEvent
		/// each Set releases a single wait.
		/// </summary>
		private readonly AutoResetEvent m_TerminateQueueProcessing;
		private readonly WorkItemsQueue m_ActiveWorkItemsQueue;
		private int m_MinWorkerThreads;
		private int m_NumberOfWorkerThreads;
		private bool m_useLIFO;
		#endregion
		#region Construction/Destruction
		public WorkerThreadPool()
			: this(false) {
		}
		/// <summary>
		/// Looks only at assemblies already loaded, so nothing is loaded here; returns false when
		/// the assembly, the Application type or its exit event is absent. The handler is rebuilt
		/// with Delegate.CreateDelegate for the event's own delegate type so OnApplicationExit can
		/// be attached to either framework's exit event.
		/// </summary>
		private bool setupEventHandling(bool useWpf) {
			string assemblyName = useWpf ? "PresentationFramework" : "System.Windows.Forms";
			string applicationTypeName = useWpf ? "System.Windows.Application" : "System.Windows.Forms.Application";
			string exitEventName = useWpf ? "Exit" : "ApplicationExit";
			string exitEventArgs = useWpf ? "System.Windows.ExitEventArgs" : "System.EventArgs";

			Assembly applicationAssembly = null;
			Type applicationType = null;
			Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();

			for (int i = 0; i < assemblies.Length; i++) {
				Assembly assembly = assemblies[i];
				if (!assembly.GetName().Name.Equals(assemblyName)) {
					continue;
				}
				applicationType = assembly.GetType(applicationTypeName);
				if (applicationType != null) {
					applicationAssembly = assembly;
					break;
				}
			}

			if (applicationAssembly == null || applicationType == null) {
				return false;
			}

			EventInfo appEvent = applicationType.GetEvent(exitEventName);
			if (appEvent == null) {
				return false;
			}
			Type eventHandlerType = appEvent.EventHandlerType;
			applicationAssembly.GetType(exitEventArgs);

			EventHandler eventHandler = new EventHandler(OnApplicationExit);

			// The WPF exit event belongs to the Application.Current instance, so there must be a
			// current application; the Windows Forms event is static and is attached with a null
			// target.
			if (useWpf) {
				object instance = applicationType.GetProperty("Current").GetValue(null, null);
				if (instance == null) {
					return false;
				}
				appEvent.AddEventHandler(instance, Delegate.CreateDelegate(eventHandlerType, eventHandler.Target, eventHandler.Method));
				return true;
			}

			appEvent.AddEventHandler(null, Delegate.CreateDelegate(eventHandlerType, eventHandler.Target, eventHandler.Method));
			return true;
		}
		/// <summary>
		/// Defaults: 1 minimum thread, 80 percent CPU ceiling, 3000 for hard terminate, 60*1000
		/// idle and 180*1000 busy limits, and a maximum of three threads per processor plus two,
		/// e.g. 4 processors give 14.
		/// </summary>
		public WorkerThreadPool(bool pInitializeCOM, bool pAutoShutDown) {
			m_ThreadQueue = new ItemsQueue<CysarenThread>();
			m_BusyQueue = new ItemsQueue<CysarenThread>();
			m_QueueLock = new object();
			m_TerminatedLock = new object();
			m_PausedLock = new object();
			m_IsDisposingLock = new object();
			m_TerminateQueueProcessing = new AutoResetEvent(false);
			m_queryCpuUsage = true;
			m_Threads = new object();
			m_Tagfortermination = int.MaxValue;
			m_MaxTimeUntilHardTerminate = 3000;
			m_MaxCpuUsage = 80;

			m_InstaceinitializesCOM = pInitializeCOM;
			m_ActiveWorkItemsQueue = new WorkItemsQueue();
			m_MinWorkerThreads = 1;
			m_MaxIdleTime = 60 * 1000;
			m_MaxBusyTime = 180 * 1000;
			m_MaxWorkerThreads = (Environment.ProcessorCount * 3) + 2;
			// Tries WPF first and falls back to Windows Forms; if both fail the pool runs with no
			// exit hook.
			if (pAutoShutDown && !setupEventHandling(true)) {
				setupEventHandling(false);
			}
			// Creates the single minimum thread up front.
			CheckAddNewWorkerThread();
		}
		/// <summary>
		/// Auto shutdown is on for this overload and for the parameterless constructor.
		/// </summary>
		public WorkerThreadPool(bool pInitializeCOM)
			: this(pInitializeCOM, true) {
		}
		/// <summary>
		/// Runs a forced termination, waiting up to MaxTimeUntilHardTerminate per busy thread.
		/// </summary>
		protected void OnApplicationExit(object sender, EventArgs e) {
			TerminateProcessing();
		}
		#endregion
		#region Public Events
		public event EventHandler AllWorkItemsDone {
			// Synchronized accessors lock on this instance while the delegate field is combined or
			// removed.
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { m_AllWorkItemsDone = (EventHandler)Delegate.Combine(m_AllWorkItemsDone, value); }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { m_AllWorkItemsDone = (EventHandler)Delegate.Remove(m_AllWorkItemsDone, value); }
		}
		public event EventHandler<NewWorkItemEventArgs> NewWorkItemEvent {
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { m_NewWorkItemEvent = (EventHandler<NewWorkItemEventArgs>)Delegate.Combine(m_NewWorkItemEvent, value); }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { m_NewWorkItemEvent = (EventHandler<NewWorkItemEventArgs>)Delegate.Remove(m_NewWorkItemEvent, value); }
		}
		#endregion
		#region Public Properties
		public int WorkItemsCount {
			get { return m_WorkItemsCount; }
		}
		/// <summary>
		/// When false, AddNewThreadIfNecessary ignores CPU load when deciding whether to add a
		/// thread.
		/// </summary>
		public bool QueryCpuUsage {
			get { return m_queryCpuUsage; }
			set { m_queryCpuUsage = value; }
		}
		/// <summary>
		/// Percentage; a thread beyond the minimum is added only while 100 minus the idle
		/// percentage is below this value.
		/// </summary>
		public int MaxCpuUsage {
			get { return m_MaxCpuUsage; }
			set { m_MaxCpuUsage = value; }
		}
		public int MinWorkerThreads {
			get { return m_MinWorkerThreads; }
			// Raising the minimum creates the missing threads at once; lowering it stops nothing,
			// but lets idle pruning remove the surplus.
			set {
				if (value < 1) {
					throw new ArgumentException("MinWorkerThreads");
				} else {
					m_MinWorkerThreads = value;
					CheckAddNewWorkerThread();
				}
			}
		}
		public int MaxWorkerThreads {
			get { return m_MaxWorkerThreads; }
			// Caps only growth in AddNewThreadIfNecessary; threads already running are not stopped
			// when it is lowered.
			set {
				if (value < MinWorkerThreads) {
					throw new ArgumentOutOfRangeException("value", "MaxWorkerThreads must at least be the size of MinWorkerThreads");
				} else {
					m_MaxWorkerThreads = value;
				}
			}
		}
		/// <summary>
		/// When true the newest waiting item is dispatched first instead of the oldest.
		/// </summary>
		public bool UseLIFO {
			get { return m_useLIFO; }
			set { m_useLIFO = value; }
		}
		#endregion
		/// <summary>
		/// Returns quietly on a disposed pool; otherwise creates threads until the count reaches
		/// the minimum, e.g. count 1 and minimum 4 create 3.
		/// </summary>
		protected virtual void CheckAddNewWorkerThread() {
			// Check if we need to create more Workerthreads
			try {
				CheckDisposed();
			} catch (ObjectDisposedException) {
				return;
			}
			lock (m_Threads) {
				int cnt = m_NumberOfWorkerThreads;
				while (cnt < m_MinWorkerThreads) {
					CreateWorkerThread();
					cnt++;
				}
			}
		}
		/// <summary>
		/// New threads start in the idle queue, and the count rises under the same lock so queue
		/// and counter stay in step.
		/// </summary>
		private CysarenThread CreateWorkerThread() {
			CysarenThread thread;
			lock (m_Threads) {
				// No matter what happens, do not throw exceptions out of constructor to keep lock consistant!
				thread = new CysarenThread(this, m_InstaceinitializesCOM);
				m_ThreadQueue.Add(thread);
				m_NumberOfWorkerThreads += 1;
			}
			return thread;
		}
		/// <summary>
		/// The count drops only if the thread was found in one of the queues; Stop runs outside the
		/// lock.
		/// </summary>
		private void RemoveOldWorkerThreads(CysarenThread thread) {
			bool removed;
			lock (m_Threads) {
				removed = m_ThreadQueue.Remove(thread);
				if (!removed) { removed = m_BusyQueue.Remove(thread); }
				if (removed) {
					m_NumberOfWorkerThreads -= 1;
				}
			}
			thread.Stop();
		}
		/// <summary>
		/// Predicate for ItemsQueue.RemoveItems: returning true removes the thread, and it is
		/// stopped before that happens.
		/// </summary>
		private bool RemoveIdleThreads(CysarenThread thread, Object obj) {
			long idle;
			int minWorkerThreads;
			int numberOfWorkerThreads;
			bool retVal;
			lock (m_Threads) {
				minWorkerThreads = m_MinWorkerThreads;
				numberOfWorkerThreads = m_NumberOfWorkerThreads;
			}

			// At or below the minimum no thread is removed, however long it has been idle.
			if (numberOfWorkerThreads <= minWorkerThreads) {
				retVal = false;
			} else {
				idle = thread.IdleTime;
				// The limit itself is kept: an idle time equal to MaxIdleTime leaves the thread,
				// one unit more stops it.
				if (idle <= m_MaxIdleTime) {
					retVal = false;
				} else {
					thread.Stop();
					retVal = true;
				}
			}
			return retVal;
		}
		/// <summary>
		/// Scans only the idle queue; the count is lowered by the number RemoveItems reports.
		/// </summary>
		public void RemoveThreadsExceedingMaxIdleTime() {
			int removeCount;

			if (Terminated) {
				return;
			}

			lock (m_Threads) {
				if (m_NumberOfWorkerThreads > m_MinWorkerThreads) {
					removeCount = m_ThreadQueue.RemoveItems(RemoveIdleThreads, null);
					if (removeCount > 0) {
						m_NumberOfWorkerThreads -= removeCount;
					}
				}
			}
		}
		/// <summary>
		/// A positive per-item MaxBusyTime overrides the pool's. Past the limit, an item that
		/// allows aborting gets 100 for a graceful stop before Abort; Terminate is called on the
		/// item either way, and true is returned so the thread leaves the busy queue and the count
		/// whether or not it was stopped.
		/// </summary>
		private bool StopBusyThread(CysarenThread thread, Object obj) {
			int maxBusyTime;
			IWorkItem workItem = thread.WorkItem;
			if (workItem != null) {
				maxBusyTime = workItem.MaxBusyTime > 0 ? workItem.MaxBusyTime : MaxBusyTime;
				if (thread.BusyTime > maxBusyTime) {
					if (workItem.AllowAbortUponExceedingTimeLimit && !thread.Stop(100)) {
						thread.Abort();
					}
					workItem.Terminate();
					return true;
				}
			}
			return false;
		}
		public void AbortThreadsExceedingMaxBusyTime() {
			int removeCount;

			if (Terminated) { return; }
			lock (m_Threads) {
				removeCount = m_BusyQueue.RemoveItems(StopBusyThread, null);
				if (removeCount > 0) {
					m_NumberOfWorkerThreads -= removeCount;
				}
			}
		}
		/// <summary>
		/// On a disposed pool neither the event nor the wait handle is signalled.
		/// </summary>
		internal void AllDone() {
			try {
				CheckDisposed();
				if (m_AllWorkItemsDone != null) {
					m_AllWorkItemsDone(this, new EventArgs());
				}
				m_TerminateQueueProcessing.Set();
			} catch (ObjectDisposedException) {
				return;
			}
		}

		/// <summary>
		/// Uses the same lock as Dispose, so the flag is never read while Dispose is half done.
		/// </summary>
		protected internal void CheckDisposed() {
			lock (m_IsDisposingLock) {
				if (m_IsDisposed) {
					throw new ObjectDisposedException("WorkerThreadPool");
				}
			}
		}

		#region IDisposable Implementation
		protected virtual void Dispose(bool disposing) {
			if (!disposing) {
				return;
			}

			// TerminateProcessing calls CheckDisposed on this same lock; reentrancy lets it
			// through, and because the flag is set only afterwards the termination runs in full,
			// while later calls see a disposed pool.
			lock (m_IsDisposingLock) {
				TerminateProcessing();
				m_IsDisposed = true;
			}
		}
		public void Dispose() {
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		#endregion
		#region Public Properties
		/// <summary>
		/// Counts only waiting items, not the ones running on busy threads.
		/// </summary>
		public int QueueLength {
			get { return m_ActiveWorkItemsQueue.Count; }
		}
		internal int BusyQueueLength {
			get { return m_BusyQueue.Count; }
		}
		#endregion
		public void AddWorkItem(IWorkItem workItem) {
			AddWorkItem(workItem, true);
		}
		/// <summary>
		/// Items added to a disposed pool are dropped silently. With immediatelyStartProcessing
		/// false the item just waits for the next dispatch from StartProcessing, ReInsert or
		/// another add; while Terminated it is queued and counted but not dispatched.
		/// </summary>
		public void AddWorkItem(IWorkItem workItem, bool immediatelyStartProcessing) {
			try {
				CheckDisposed();
			} catch (ObjectDisposedException) {
				return;
			}
			Interlocked.Increment(ref m_WorkItemsCount);
			m_ActiveWorkItemsQueue.Add(workItem);

			if (immediatelyStartProcessing) {
				AddNewThreadIfNecessary();
			}
		}
		#region QueueUserWorkItem
		public IWorkItem QueueUserWorkItem<T>(Action<T> action) where T : class {
			// T is a reference type, so the state passed is null.
			return this.QueueUserWorkItem(action, default(T));
		}
		public IWorkItem QueueUserWorkItem<T>(Action<T> pAction, T pState) where T : class {
			ActionWorkItem<T> actionWorkItem = new ActionWorkItem<T>(pAction, pState);
			AddWorkItem(actionWorkItem);
			return actionWorkItem;
		}
		public IWorkItem QueueUserWorkItem<T>(Action<T> pAction, T pState, string pNameTag) where T : class {
			ActionWorkItem<T> actionWorkItem = new ActionWorkItem<T>(pAction, pState, pNameTag);
			AddWorkItem(actionWorkItem);
			return actionWorkItem;
		}
		public IWorkItem QueueUserWorkItem(WaitCallback waitCallBack) {
			WaitCallbackWorkItem workItem = new WaitCallbackWorkItem(waitCallBack, null);
			AddWorkItem(workItem);
			return workItem;
		}
		public void QueueUserWorkItem(WaitCallback waitCallBack, object state) {
			AddWorkItem(new WaitCallbackWorkItem(waitCallBack, state));
		}
		public void QueueUserWorkItem(WaitCallback waitCallBack, object state, int handle) {
			AddWorkItem(new WaitCallbackWorkItem(waitCallBack, state, handle));
		}
		public void QueueUserWorkItem(WaitCallback waitCallBack, object state, int handle, int timeToWait) {
			AddWorkItem(new WaitCallbackWorkItem(waitCallBack, state, handle, timeToWait));
		}
		public void QueueGUIWorkItem(WaitCallback waitCallBack, object taskData, EventHandler<GUIWorkItemCompletedEventArgs> completedHandler, SynchronizationContext synchronizationContext) {
			GUIWaitCallbackWorkItem workItem = new GUIWaitCallbackWorkItem(waitCallBack, taskData, synchronizationContext);
			// The handler is attached before the item is queued, so it is in place before the item
			// can run.
			workItem.Completed += completedHandler;
			AddWorkItem(workItem);
		}
		#endregion
		public void StartProcessing() {
			try {
				CheckDisposed();
			} catch (ObjectDisposedException) {
				return;
			}
            // Clears the terminated state, so a pool stopped by TerminateProcessing accepts
            // dispatch again.
            Terminated = false;
			AddNewThreadIfNecessary();
		}
		protected bool Paused {
			get {
				bool retValue;
				lock (m_PausedLock) {
					retValue = m_Paused;
				}
				return retValue;
			}
			set {
				lock (m_PausedLock) {
					// Setting the current value does nothing, so StartProcessing runs only on a
					// change from paused to unpaused.
					if (value == m_Paused) {
						return;
					}
					m_Paused = value;

					if (!m_Paused) {
						StartProcessing();
					}
				}
			}
		}
		private void AddNewThreadIfNecessary() {
			CysarenThread thread;
			if (Terminated) { return; }

			IWorkItem workItem;

			#region determine if we need to start new worker thread
			// Adds at most one thread per call, and only when waiting items outnumber idle
			// threads; e.g. 3 items and 1 idle thread allow one more.
			if (m_ActiveWorkItemsQueue.Count > m_ThreadQueue.Count) {
				lock (m_Threads) {
					if (m_NumberOfWorkerThreads < m_MaxWorkerThreads) {
						// Below the minimum the CPU check is skipped; otherwise an idle value of
						// 25 gives 75 busy, under the default 80, and allows a thread, while 15
						// idle gives 85 and does not.
						if (m_NumberOfWorkerThreads < m_MinWorkerThreads || !QueryCpuUsage || 100 - s_CpuUsage.GetIdlePercentage() < m_MaxCpuUsage) {
							CreateWorkerThread();
						}
					}
				}
			}
			#endregion

			// Checked after growth, so threads may still be added while paused, but no items are
			// handed out.
			if (Paused) { return; }

			// Pairs items with idle threads until one side runs out; idle threads are always taken
			// oldest first, whatever UseLIFO says.
			while (m_ActiveWorkItemsQueue.Count > 0) {
				thread = m_ThreadQueue.DequeueFirst();
				if (thread == null) {
					break;
				}
				if (UseLIFO) {
					workItem = m_ActiveWorkItemsQueue.DequeueLast();
				} else {
					workItem = m_ActiveWorkItemsQueue.DequeueFirst();
				}

				// The thread is moved to the busy queue and the event raised before the item is
				// assigned.
				m_BusyQueue.Add(thread);
				if (m_NewWorkItemEvent != null) {
					m_NewWorkItemEvent(this, new NewWorkItemEventArgs(workItem));
				}
				thread.WorkItem = workItem;
			}

			// Pruning runs on every dispatch.
			RemoveThreadsExceedingMaxIdleTime();
			AbortThreadsExceedingMaxBusyTime();
		}

		/// <summary>Returns a worker thread from the busy queue to the idle queue</summary>
		internal void ReInsert(CysarenThread thread) {
			// Once terminated, the thread is not returned to the idle queue.
			if (Terminated) {
				return;
			}
			lock (m_Threads) {
				// The item is cleared first so an idle thread carries no work item for the
				// busy-time and tag checks to see.
				thread.WorkItem = null;
				m_BusyQueue.Remove(thread);
				m_ThreadQueue.Add(thread);
			}
			// Dispatches at once so the freed thread can take a waiting item.
			AddNewThreadIfNecessary();
		}

		internal void CleanUpInvokationList()
		{
			try {
				if (m_BusyQueue != null) {
					if (m_BusyQueue.Count > 0) {
						foreach (CysarenThread item in m_BusyQueue)
						{
							IWorkItem workItem = item.WorkItem;
						}
					}
				}
			} catch (Exception ex) {
				if (!(ex is InvalidOperationException || ex is NullReferenceException)) {
					throw;
				}
			}
		}
		#region Terminate Methods

		public void TerminateProcessing() {
			TerminateProcessing(true);
		}

		/// <summary>
		/// true waits up to MaxTimeUntilHardTerminate per busy thread before aborting; false passes
		/// -1 to Stop.
		/// </summary>
		public void TerminateProcessing(bool force) {
			if (force) {
				TerminateProcessing(m_MaxTimeUntilHardTerminate);
			} else {
				// Termination not forced at all, give queue the opportunity to run empty gracefully
				TerminateProcessing(-1);
			}
		}

		public void TerminateProcessing(int millis) {
			bool wasPaused;
			int threadCnt;

			try {
				CheckDisposed();
			} catch (ObjectDisposedException) {
				return;
			}
			// Pausing first stops ReInsert and dispatch from handing out new items while the
			// queues are emptied.
			wasPaused = Paused;

			Paused = true;
			Terminated = true;
			// Waiting items are discarded without Terminate being called on them.
			m_ActiveWorkItemsQueue.Clear();

			lock (m_Threads) {
				if (m_ThreadQueue.Count > 0) {
					// Idle threads get a null timeout, which TerminateThread turns into
					// MaxTimeUntilHardTerminate; busy threads get millis. TerminateThread always
					// returns true, so both queues end up empty.
					if ((threadCnt = m_ThreadQueue.RemoveItems(TerminateThread, null)) > 0) {
						m_NumberOfWorkerThreads -= threadCnt;
					}
				}

				if (m_BusyQueue.Count > 0) {
					if ((threadCnt = m_BusyQueue.RemoveItems(TerminateThread, millis)) > 0) {
						m_NumberOfWorkerThreads -= threadCnt;
					}
				}
			}

			// Brings the counter back to zero and raises AllDone only if items were still
			// outstanding; the event is set after that in every case.
			if (m_WorkItemsCount > 0) {
				Interlocked.Add(ref m_WorkItemsCount, -m_WorkItemsCount);
				AllDone();
			}

			m_TerminateQueueProcessing.Set();
			// If the pool was running, this change to unpaused calls StartProcessing, which clears
			// Terminated again, so the pool accepts new work and creates threads on demand; a pool
			// that was already paused stays terminated.
			Paused = wasPaused;
		}

		public bool Terminated {
			get {
				bool retValue;
				lock (m_TerminatedLock) {
					retValue = m_Terminated;
				}
				return retValue;
			}
			private set {
				lock (m_TerminatedLock) {
					m_Terminated = value;
				}
			}
		}
		/// <summary>
		/// A null obj means MaxTimeUntilHardTerminate, otherwise it must be a boxed int. The thread
		/// is aborted if it does not stop in time, its item is terminated and the thread disposed;
		/// it always returns true so RemoveItems removes it.
		/// </summary>
		private bool TerminateThread(CysarenThread thread, Object obj) {
			int timeout;
			if (obj == null) {
				timeout = m_MaxTimeUntilHardTerminate;
			} else {
				timeout = (int) obj;
			}
			if (thread.Stop(timeout) == false) {
				thread.Abort();
			}
			if (thread.WorkItem != null) {
				thread.WorkItem.Terminate();
			}
			thread.Dispose();

			return true;
		}

		#endregion Terminate Methods
		#region Termiante Items for Tag

		/// <summary>
		/// Only signals the matching item; the thread stays in the busy queue and in the count.
		/// </summary>
		private void TerminateWorkitemForTag(CysarenThread thread, Object tag) {
			if (thread.WorkItem == null) {
				return;
			}
			if (thread.WorkItem.Tag == (int) tag) {
				thread.WorkItem.Terminate();
				m_TerminateCount++;
			}
		}

		/// <summary>
		/// Returns waiting items removed plus running items signalled. Pausing keeps ReInsert from
		/// dispatching while the busy queue is walked; the finally leaves the pool unpaused
		/// whatever it was before, and that unpause dispatches waiting work.
		/// </summary>
		public virtual int TerminateWorkItemsForTag(int tag) {
			try {
				CheckDisposed();
			} catch (ObjectDisposedException) {
				return 0;
			}

			if (m_WorkItemsCount == 0) {
				return 0;
			}
			List<IWorkItem> workItemsToTerminate;

			workItemsToTerminate = m_ActiveWorkItemsQueue.RemoveItemsWithTag(tag);
			// E.g. 3 outstanding items, all 3 waiting with the tag, bring the counter to 0 and
			// raise AllDone.
			if (Interlocked.Add(ref m_WorkItemsCount, -workItemsToTerminate.Count) == 0) {
				AllDone();
			}
			m_TerminateCount = 0;

			Paused = true;
			try {
				m_BusyQueue.IterateList(TerminateWorkitemForTag, false, tag);
			} finally {
				Paused = false;
			}
			return workItemsToTerminate.Count + m_TerminateCount;
		}

		private bool RemoveWorkItemOfTag(CysarenThread thread, Object tag) {
			if (thread.WorkItem != null && thread.WorkItem.Tag == m_Tagfortermination) {
				thread.WorkItem.Terminate();
				return TerminateThread(thread, tag);
			}
			return false;
		}

		#endregion Termiante Items for Tag

		#region Termiante Items for Type

		/// <summary>
		/// Unlike the tag version this throws on a disposed pool. Matching is on the exact runtime
		/// type, so subclasses are not hit; running matches are terminated and their threads
		/// removed from the pool, but only the waiting items removed are counted in the result.
		/// </summary>
		public virtual int TerminateWorkItemsForType(Type type) {
			CheckDisposed();
			if (m_WorkItemsCount == 0) {
				return 0;
			}
			List<IWorkItem> workItemsToTerminate;

			workItemsToTerminate = m_ActiveWorkItemsQueue.RemoveItemsOfType(type);
			if (Interlocked.Add(ref m_WorkItemsCount, -workItemsToTerminate.Count) == 0) {
				AllDone();
			}

			m_WorkItemTypeToTerminate = type;

			try {
				lock (m_Threads) {
					int removeCount = m_BusyQueue.RemoveItems(RemoveWorkItemOfType, null);
					if (removeCount > 0) {
						m_NumberOfWorkerThreads -= removeCount;
					}
				}
			} finally {
				m_WorkItemTypeToTerminate = null;
			}
			return workItemsToTerminate.Count;
		}

		/// <summary>
		/// obj is null here, so TerminateThread waits MaxTimeUntilHardTerminate before aborting.
		/// </summary>
		private bool RemoveWorkItemOfType(CysarenThread thread, Object obj) {
			if (thread.WorkItem != null && thread.WorkItem.GetType() == m_WorkItemTypeToTerminate) {
				thread.WorkItem.Terminate();
				return TerminateThread(thread, obj);
			}
			return false;
		}
		#endregion Termiante Items for Type
		public int MaxIdleTime {
			get { return m_MaxIdleTime; }
			set { m_MaxIdleTime = value; }
		}
		public int MaxBusyTime {
			get { return m_MaxBusyTime; }
			set { m_MaxBusyTime = value; }
		}
		/// <summary>
		/// Gets or sets the max time until hard terminate.
		/// </summary>
		/// <value>The max time until hard terminate.</value>
		/// <remarks>After this time, the queue is force-closed, should it not terminate gracefully, threads terminate.</remarks>
		public int MaxTimeUntilHardTerminate {
			get { return m_MaxTimeUntilHardTerminate; }
			set { m_MaxTimeUntilHardTerminate = value; }
		}
		/// <summary>
		/// Returns the idle percentage as it stands; the dispatcher derives the busy share as 100
		/// minus this value.
		/// </summary>
		public static int GetCpuUsage() {
			return s_CpuUsage.GetIdlePercentage();
		}

		public void WaitFinish() {
			// -1 waits without a timeout.
			WaitFinish(-1);
		}

		/// <summary>
		/// Builds a diagnostic snapshot; the format indexes are out of order, so MinThreads comes
		/// from argument 6. Enumeration can race with the workers, so a collection change or a null
		/// is noted in the text and any other exception is rethrown.
		/// </summary>
		public override string ToString() {
			string o = string.Empty;
			o = o + string.Format("WorkerItemsQueue: {0} ThreadsIdle: {1}, ThreadsBusy: {2}, m_ThreadCount: {3}, MinThreads: {6}, Terminated: {4}, Paused: {5}" + Environment.NewLine,
				m_ActiveWorkItemsQueue.Count, m_ThreadQueue.Count, m_BusyQueue.Count,m_NumberOfWorkerThreads, Terminated, Paused, MinWorkerThreads);
			if ((m_BusyQueue != null) && m_BusyQueue.Count > 0) {
				o = (o as string) + "Processing Items:" + Environment.NewLine;
				try
				{
					foreach (object thread in m_BusyQueue)
				{
					if ((thread as CysarenThread).WorkItem != null)
					{
						if (!String.IsNullOrEmpty(((CysarenThread)thread).WorkItem.ToString()))
						{
							o = (o as string) + "\t- " + ((CysarenThread)thread).WorkItem.ToString() + Environment.NewLine;
						}
					}
					else
					{
						o = (o as string) + "\t- Thread without active workitem" + Environment.NewLine;
					}
				}
				}
				catch (Exception ex)
				{
					if (ex is InvalidOperationException || ex is NullReferenceException)
					{
						o = (o as string) + "Could not enumerate items, because the list has recently changed";
					}
					else
					{
						throw;
					}
				}
			}
			o = (o as string) + Environment.NewLine;
			if ((m_ActiveWorkItemsQueue) != null && m_ActiveWorkItemsQueue.Count > 0)
			{
				o = (o as string) + "Queued Items:" + Environment.NewLine;
				try
				{
					
					foreach (IWorkItem item in m_ActiveWorkItemsQueue)
				{
					if (!String.IsNullOrEmpty(((IWorkItem)item).ToString()))
					{
						o = (o as string) + "\t- " + ((IWorkItem)item).ToString() + Environment.NewLine;
					}
				}
				}
				catch (Exception ex)
				{
					if (ex is InvalidOperationException || ex is NullReferenceException)
					{
						o = (o as string) + "Could not enumerate items, because the list has recently changed";
					}
					else
					{
						throw;
					}
				}
			}
			return (string) o;
		}

		/// <summary>
		/// Returns false on timeout; a Set that happened before the call satisfies one wait.
		/// </summary>
		public bool WaitFinish(int millis) {
			return m_TerminateQueueProcessing.WaitOne(millis, false);
		}

		/// <summary>
		/// Read only once, when Instance is first built, so it must be set before the first access
		/// to Instance.
		/// </summary>
		public static bool InstanceUsesLIFO {
			get { return s_InstanceUsesLIFO; }
			set { s_InstanceUsesLIFO = value; }
		}

		public static bool InstanceInitializesCOM {
			get { return s_InstanceInitializesCOM; }
			set { s_InstanceInitializesCOM = value; }
		}

		private static bool s_InstanceUsesLIFO = false;
		private static bool s_InstanceInitializesCOM = true;

		/// <summary>
		/// The static constructor runs once, on the first Instance access, with auto shutdown on.
		/// The minimum is the processor count but at least 4 and the maximum twice that, e.g. 2
		/// processors give 4 and 8, 8 give 8 and 16. These fields are set directly, so only the
		/// constructor's single thread exists at first and further threads are added as work
		/// arrives.
		/// </summary>
		private class NestedSingleton {
			static NestedSingleton() {
				m_Instance = new WorkerThreadPool(InstanceInitializesCOM);
				m_Instance.UseLIFO = InstanceUsesLIFO;
				m_Instance.m_MinWorkerThreads = Math.Max(4, Environment.ProcessorCount);
				m_Instance.m_MaxWorkerThreads = m_Instance.m_MinWorkerThreads * 2;
			}

			public NestedSingleton() {
			}
			// hide the singleton instance
			internal static readonly WorkerThreadPool m_Instance;
		}

		public static WorkerThreadPool Instance {
			get { return NestedSingleton.m_Instance; }
		}
	}
}
