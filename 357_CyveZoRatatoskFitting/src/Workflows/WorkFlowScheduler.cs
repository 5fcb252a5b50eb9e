/*
 * Runs a WorkFlowSequence item by item under a lock that allows one run at a time per monitor
 * name. Non-parallel items run inline, and groups of parallel items run as tasks bounded by a
 * timeout. It subscribes to each item's events, forwards progress, counts completions in
 * numberOfCurrentlyExecutingItems, and raises its own completed event when the count reaches zero.
 * Errors from items, listeners and timeouts are gathered in one bag and thrown together as an
 * AggregateException when the run ends.
 */
using NLog;
using CyveZo.Ratatosk.Fitting.FittingSessionExceptions;
using CyveZo.Ratatosk.Helpers;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace CyveZo.Ratatosk.Fitting.Workflows
{
    internal class WorkFlowScheduler : Component, IReportProgress, IReportCompletion
    {
        /// <summary>
        /// Shared across instances: schedulers created with the same monitor name get the same lock
        /// object and exclude each other, while unnamed schedulers share _lockObject.
        /// </summary>
        private static readonly ConcurrentDictionary<string, object> _lockDictionary = new ConcurrentDictionary<string, object>();

        internal static Logger logger = LogManager.GetLogger("Ratatosk.WorkFlow");
        private static readonly object _lockObject = new object();

        public event EventHandler<OperationCompletedEventArgs> OnOperationCompleted;
        public event EventHandler<OperationProgressEventArgs> OnProgressChanged;
        
        // Used for reentrency checks 
        private readonly string _monitorName;
        private ConcurrentBag<Exception> errors;
        private int numberOfCurrentlyExecutingItems;
        /// <summary>
        /// Incremented on each run; parallel tasks capture the current value and drop their events
        /// once a later run has started.
        /// </summary>
        private int runId;

        public WorkFlowScheduler(string monitorName = null)
        {
            _monitorName = monitorName;
        }

        public void Execute(WorkFlowSequence sequence, TimeSpan timeout, bool exitOnFirstException = true)
        {
            // TryEnter does not wait, so a second caller on another thread gets
            // WorkFlowBusyException at once; Monitor is re-entrant, so the same thread is not
            // refused. The timeout bounds only parallel groups, not sequential items.
            if (timeout.TotalMilliseconds < 0)
                throw new ArgumentOutOfRangeException(nameof(timeout));

            var lockObject = FetchLockObject();
            if (!Monitor.TryEnter(lockObject))
            {
                logger.Error("E The scheduler is busy");
                throw new WorkFlowBusyException("The scheduler is busy");
            }

            errors = new ConcurrentBag<Exception>();
            runId++;
            try
            {
                while (sequence.HasElements)
                {
                    var item = sequence.DequeueItem();
                    // A dequeued item with cancellation pending ends the run without being
                    // executed.
                    if (item.IsCancellationPending)
                        break;

                    if ((item.ExecutionType & WorkFlowExecutionTypes.Parallel) != WorkFlowExecutionTypes.Parallel)
                    {
                        SequentialExecuteItem(item);
                    }
                    else
                    {
                        // A parallel item runs together with whatever DequeueWhileParallel
                        // returns, as one group under the timeout.
                        var itemCollection = new WorkFlowItem[] { item }.Concat(sequence.DequeueWhileParallel());
                        ParallelExecute(itemCollection, timeout);
                    }

                    // With exitOnFirstException, the loop stops after the first item or group that
                    // reported any error; otherwise every item runs and all errors are collected.
                    if (exitOnFirstException && errors.Any())
                        break;
                }
            }
            finally
            {
                // The lock is released and the sequence disposed even if an item throws, before
                // collected errors are thrown.
                Monitor.Exit(lockObject);
                sequence.Dispose();
            }

            if (errors.Any())
                throw new AggregateException("Errors occurred in the execution of items.", errors);
        }

        /// <summary>
        /// Acquires the lock and releases it at once, so it returns true when no run holds the
        /// lock, or false if timeout passes first.
        /// </summary>
        public bool WaitFinished(TimeSpan timeout)
        {
            var lockTaken = Monitor.TryEnter(FetchLockObject(), timeout);
            if (lockTaken)
            {
                Monitor.Exit(FetchLockObject());
            }
            return lockTaken;
        }

        private void SequentialExecuteItem(WorkFlowItem item)
        {
            item.OnProgressChanged += (s, e) => { OnWorkFlowItemProgressChanged(e as WorkFlowItemProgressEventArgs); };
            item.OnOperationCompleted += (s, e) => { OnWorkFlowItemCompleted(e); };
            // Set to 1 so that this item's completion decrements the count to 0 and is forwarded
            // as the scheduler's completion.
            numberOfCurrentlyExecutingItems = 1;

            try
            {
                item.Execute();
            }
            finally
            {
                // Disposal errors are swallowed, so they do not replace the item's outcome or stop
                // the run.
                try { item.Dispose(); } catch { }
            }
        }

        private void ParallelExecute(IEnumerable<WorkFlowItem> items, TimeSpan timeout)
        {
            var itemArray = items.ToArray();
            numberOfCurrentlyExecutingItems = itemArray.Length;
            var run = runId;

            // When the timeout fires, WaitAll throws OperationCanceledException and any tasks
            // already running are left to finish. The count in the timeout error is the number of
            // items whose completion had not yet arrived.
            var cts = new CancellationTokenSource(timeout);

            try
            {
                Task.WaitAll(itemArray.Select(item => 
                        Task.Run(() =>
                        {
                            item.OnProgressChanged += (s, e) => { if (run == Volatile.Read(ref runId)) OnWorkFlowItemProgressChanged(e as WorkFlowItemProgressEventArgs); };
                            item.OnOperationCompleted += (s, e) => { if (run == Volatile.Read(ref runId)) OnWorkFlowItemCompleted(e); };
                            try
                            {
                                item.Execute();
                            }
                            finally
                            {
                                try { item.Dispose(); } catch { }
                            }
                        }, cts.Token)).ToArray(), cts.Token);
            }
            catch (OperationCanceledException)
            {
                errors.Add(new WorkFlowTimeoutException("Execution of WorkFlow items timeout ({0}). Items still executing: {1}", timeout, numberOfCurrentlyExecutingItems));
            }
            finally
            {
                cts.Dispose();
            }
        }

        private void OnWorkFlowItemProgressChanged(WorkFlowItemProgressEventArgs e)
        {
            if (OnProgressChanged != null)
            {
                // Only percentage, description and the current item count are passed on; the other
                // two fields are always 0.
                var args = new WorkFlowSchedulerProgressEventArgs(e.Percentage, e.Description, numberOfCurrentlyExecutingItems, 0, 0);
                var ae = EventHelpers.InvokeUserEvent(logger, this, "ProgressChanged", OnProgressChanged, args);
                UnwindAddAggregateException(ae);
            }
        }

        private void AsyncCompleted(OperationCompletedEventArgs args)
        {
            if (OnOperationCompleted != null)
            {
                var ae = EventHelpers.InvokeUserEvent(logger, this, "OperationCompleted", OnOperationCompleted, args);
                UnwindAddAggregateException(ae);
            }
        }

        /// <summary>
        /// Item errors go into the bag. Only the completion that brings the counter to zero is
        /// forwarded, with its own args; with three parallel items, only the third item's args go
        /// out, and earlier errors exist only in the bag.
        /// </summary>
        private void OnWorkFlowItemCompleted(OperationCompletedEventArgs args)
        {
            logger.Trace("I WorkFlowScheduler gets a completed event");
            if (args.Error != null)
            {
                errors.Add(args.Error);
            }
            if (Interlocked.Decrement(ref numberOfCurrentlyExecutingItems) == 0)
            {
                AsyncCompleted(args);
            }
        }

        /// <summary>
        /// A single inner exception is added directly, while several are kept together as the
        /// aggregate.
        /// </summary>
        private void UnwindAddAggregateException(AggregateException aggregateException)
        {
            if (aggregateException != null)
            {
                // Unwind aggregate exception, so we don't nest exceptions of same type
                if (aggregateException.InnerExceptions.Count == 1)
                {
                    errors.Add(aggregateException.InnerExceptions[0]);
                }
                else
                {
                    errors.Add(aggregateException);
                }
            }
        }

        private object FetchLockObject()
        {

            if (!string.IsNullOrEmpty(_monitorName))
                return _lockDictionary.GetOrAdd(_monitorName, _ => new object());
            return _lockObject;
        }

        /// <summary>
        /// Clears the subscribers before the Component base disposal runs.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            OnOperationCompleted = null;
            OnProgressChanged = null;
            base.Dispose(disposing);
        }
    }
}
