using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Runtime.ExceptionServices;

using CyveZo.Ratatosk.Fitting.FittingSessionExceptions;
using CyveZo.Ratatosk.Helpers;

using NLog;

namespace CyveZo.Ratatosk.Fitting.Workflows {
	/// <summary>
	/// A workflow sequence contains a queue of different actions to execute.
	/// </summary>
	public class WorkFlowSequence : IDisposable, IReportCompletion, IReportProgress {
		private WorkFlowScheduler WorkFlowScheduler;

		internal static Logger logger = LogManager.GetLogger("Ratatosk.WorkFlow");

		private static readonly TimeSpan WaitInfinite = TimeSpan.FromMilliseconds(-1);

		public event EventHandler<OperationCompletedEventArgs> OnOperationCompleted;

		public event EventHandler<OperationProgressEventArgs> OnProgressChanged;

		/// <summary>
		/// Gets or sets the session.
		/// </summary>
		internal FittingSession Session { get; set; }

		private readonly Queue<WorkFlowItem> queue;

		/// <summary>
		/// Gets a value indicating whether this instance has elements.
		/// </summary>
		/// <value>
		///   <c>true</c> if this instance has elements; otherwise, <c>false</c>.
		/// </value>
		internal bool HasElements => queue.Count > 0;

		/// <summary>
		/// Gets a value indicating whether this instance is cancellation requested.
		/// </summary>
		/// <value>
		///   <c>true</c> if this instance is cancellation requested; otherwise, <c>false</c>.
		/// </value>
		internal bool IsCancellationRequested => Session != null && Session.IsCancellationPending;

		/// <summary>
		/// Initializes a new instance of the <see cref="WorkFlowSequence"/> class.
		/// </summary>
		/// <param name="monitorName">Name of the monitor.</param>
		public WorkFlowSequence(string monitorName = null) {
			this.WorkFlowScheduler = new WorkFlowScheduler(monitorName);
			this.queue = new Queue<WorkFlowItem>();
			this.WorkFlowScheduler.OnOperationCompleted += this.OnWorkFlowSchedulerOnOnSchedulerCompleted;
			this.WorkFlowScheduler.OnProgressChanged += this.OnWorkFlowSchedulerOnOnProgressChanged;
		}

		/// <summary>
		/// Forwards scheduler progress re-wrapped with the current queue length, so listeners see
		/// how many items are still waiting. Args of any other type are dropped.
		/// </summary>
		private void OnWorkFlowSchedulerOnOnProgressChanged(object s, OperationProgressEventArgs e) {
			var schedulerArgs = e as WorkFlowSchedulerProgressEventArgs;
			Exception exception = null;
			if ((schedulerArgs != null) && (this.OnProgressChanged != null)) {
				var progressEventArgs = new WorkFlowSchedulerProgressEventArgs(schedulerArgs, this.queue.Count);
				exception = EventHelpers.InvokeUserEvent(logger, this, "ProgressChanged", this.OnProgressChanged, progressEventArgs);
			}
			if (exception != null) {
				// A handler exception is rethrown with its original stack trace, after the logger
				// has invoked every subscriber.
				ExceptionDispatchInfo.Capture(exception).Throw();
			}
		}

		private void OnWorkFlowSchedulerOnOnSchedulerCompleted(object sender, OperationCompletedEventArgs e) {
			logger.Trace("I WorkFlowSequence gets a completed event");
			// Completion is relayed even when nobody subscribed; any handler exception is rethrown
			// the same way as for progress.
			var exception = EventHelpers.InvokeUserEvent(logger, this,  "OperationCompleted",this.OnOperationCompleted, e);
			if (exception != null) {
				ExceptionDispatchInfo.Capture(exception).Throw();
			}
		}

		/// <summary>
		/// Gets the next WorkItem.
		/// </summary>
		internal WorkFlowItem DequeueItem() {
			// An empty queue throws rather than returning null, so callers check HasElements
			// first.
			if (this.queue.Any())
				return this.queue.Dequeue();
			throw new InvalidOperationException("Queue is empty");
		}

		/// <summary>
		/// Yields the leading run of items flagged Parallel and stops at the first item without the
		/// flag, leaving it queued. Items are removed as the caller enumerates, so a partly
		/// enumerated result leaves the rest in the queue.
		/// </summary>
		internal IEnumerable<WorkFlowItem> DequeueWhileParallel() {
			while (this.queue.Any()) {
				if (!this.queue.Peek().ExecutionType.HasFlag(WorkFlowExecutionTypes.Parallel))
					yield break;
				yield return this.queue.Dequeue();
			}
		}

		/// <summary>
		/// Add an WorkItem to the queue.
		/// </summary>
		/// <param name="item">The item.</param>
		public void AddItem(WorkFlowItem item) {
			if (item == null)
				throw new ArgumentNullException(nameof(item));

			// Ids are the queue length at insertion, so they count from 0 only while nothing has
			// been dequeued; adding after a dequeue can repeat an Id.
			item.Id = this.queue.Count;
			this.queue.Enqueue(item);
		}

		public void AddItems(IEnumerable<WorkFlowItem> items) {
			if (items == null)
				throw new ArgumentNullException("items");
			// Items before a null element are already enqueued when the ArgumentNullException is
			// thrown.
			foreach (var workItem in items) {
				this.AddItem(workItem);
			}
		}

		/// <summary>
		/// Executes this workflow sequence
		/// </summary>
		public virtual void Execute(TimeSpan timeout) {
			// The default is to stop the sequence at the first failing item.
			this.Execute(timeout,true);
		}

		/// <summary>
		/// Executes this workflow sequence
		/// </summary>
		public virtual void Execute(TimeSpan timeout, bool exitOnFirstException) {
			try {
				this.WorkFlowScheduler.Execute(this , timeout, exitOnFirstException);
			}
			finally {
				// Runs on success and on failure, so the session learns of a cancellation even
				// when the scheduler throws.
				if (IsCancellationRequested)
					OperationIsCancelled();
			}
		}

		/// <summary>
		/// Waits until the workflow sequence has finished or the timeout has elapsed.
		/// </summary>
		public virtual bool WaitFinished(TimeSpan timeout) {
			return this.WorkFlowScheduler.WaitFinished(timeout);
		}

		/// <summary>
		/// Waits without a time limit until the workflow sequence has finished.
		/// </summary>
		public bool WaitFinished() {
			// A TimeSpan of -1 ms is the standard infinite wait.
			return this.WorkFlowScheduler.WaitFinished(WaitInfinite);
		}

		private void OperationIsCancelled() {
			logger.Trace("I Cancelling running workflow");
			this.Session?.OperationIsCancelled();
		}

		#region IDisposable Members

		private bool _disposed;

		protected virtual void Dispose(bool disposing) {
			// The flag is set first so a second call, or an exception partway through, never
			// disposes the items twice.
			if (disposing && !this._disposed) {
				try {
					this._disposed = true;
					this.WorkFlowScheduler.OnOperationCompleted -= this.OnWorkFlowSchedulerOnOnSchedulerCompleted;
					this.WorkFlowScheduler.OnProgressChanged -= this.OnWorkFlowSchedulerOnOnProgressChanged;
					// Only items still queued are disposed here; dequeued items belong to whoever
					// took them.
					foreach (var wfItem in this.queue) {
						wfItem.Dispose();
					}
					this.queue.Clear();
				}
				catch (Exception) {
				}
			}
		}

		public void Dispose() {
			this.Dispose(true);
			// The scheduler is disposed on every call of Dispose, outside the once-only guard.
			this.WorkFlowScheduler.Dispose();
			GC.SuppressFinalize(this);
		}

		#endregion
	}
}
