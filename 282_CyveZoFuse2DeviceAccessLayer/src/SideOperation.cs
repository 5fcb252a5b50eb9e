using CyveZo.Fuse3.Logging;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Logging.Interfaces;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace CyveZo.Fuse2.DeviceAccessLayer
{
    /// <summary>
    /// A queue worker thread runs one work item at a time. It waits on the ManualResetEvents of
    /// linked queues and drops back-to-back duplicate items.
    /// </summary>
    public sealed class SideOperation : IDisposable
    {
        private const string StartProgramsAsync = nameof(StartProgramsAsync);
        private readonly ConcurrentQueue<DeviceWorkItem> _Commands = new ConcurrentQueue<DeviceWorkItem>();
        private readonly List<SideOperation> _OtherSideOperations;
        private double _TotalDeviceTime = 0;
        private readonly List<DeviceWorkItem> _DroppedWorkItems;
        private bool _IsCurrentTaskDone = true;
        private bool _IsDisposed = false;
        private readonly string _SideTag = string.Empty;
        private static readonly object _WorkStartLock = new object();

        public Task CurrentTask { get; set; } = Task.CompletedTask;
        public ManualResetEventSlim ManualResetEvent { get; }
        public bool IsCancelRequested { get; set; }
        public EarSide Side { get; }
        public Thread QueueThread { get; private set; }
        public CancellationTokenSource QueueThreadCancellationToken { get; private set; }
        public DeviceWorkItem CurrentWorkItem { get; private set; }

        public SideOperation(EarSide side)
        {
            this.Side = side;
            // Only monaural sides put a tag into the log lines.
            if (side.IsMonaural())
            {
                _SideTag = $"{side}";
            }
            this.ManualResetEvent = new ManualResetEventSlim(true);
            _DroppedWorkItems = new List<DeviceWorkItem>();
            _OtherSideOperations = new List<SideOperation>();
        }

        public void EnqueueWorkItem(DeviceWorkItem workItem)
        {
            _Commands.Enqueue(workItem);
        }

        public void StartThread()
        {
            QueueThreadCancellationToken = new CancellationTokenSource();
            this.QueueThread = new Thread(new ThreadStart(this.ExecuteQueuedWorkItems));
            this.QueueThread.IsBackground = true;
            this.QueueThread.Start();
        }

        public void AddSideOperationToWaitOnBeforeStartingATask(SideOperation sideOperation)
        {
            _OtherSideOperations.Add(sideOperation);
        }

        private void ExecuteQueuedWorkItems()
        {
            while (true)
            {
                try
                {
                    // _IsCurrentTaskDone keeps a second item from starting while the task last
                    // started is still running.
                    if (!_Commands.IsEmpty && _IsCurrentTaskDone)
                    {
                        lock (_WorkStartLock)
                        {
                            WaitForOtherSidesToCompleteTheirWork();

                            NotifyOtherSidesThatWorkHasBegan();
                        }

                        WaitForPotentialDuplicateWorkItems();

                        ExecuteNextWorkItem();
                    }
                    else
                    {
                        Task.Delay(250).Wait();
                    }

                    if (QueueThreadCancellationToken.IsCancellationRequested)
                        break;
                }
                catch (ThreadAbortException tae)
                {
                    CyveZoLogger.Instance.Log($"{nameof(SideOperation)}{_SideTag}:: Queue Thread has been aborted. Current Operation is {this.CurrentWorkItem} and Completed is: {this.CurrentWorkItem?.Task.IsCompleted ?? false}", Category.Debug);
                    break;
                }
            }
        }

        private void ExecuteNextWorkItem()
        {
            DeviceWorkItem workItem = GetWorkItemToExecute();
            if (workItem is not null)
            {
                _IsCurrentTaskDone = false;
                CurrentWorkItem = workItem;
                CurrentTask = workItem.Task;

                CurrentTask.ContinueWith((t) =>
                {
                    CurrentTaskCompleted();
                }, TaskScheduler.Current);

                CurrentTask.Start(TaskScheduler.Current);
                // Blocks the queue thread until the task ends, so the done flag check acts mainly
                // as a second guard.
                CaptureTime(workItem.Name).Wait();
                CyveZoLogger.Instance.Log($"{nameof(SideOperation)}{_SideTag}:: {workItem} {Side}", Category.Debug);
            }
        }

        /// <summary>
        /// Gives callers 250 ms to queue a repeat of a lone item so GetWorkItemToExecute can merge
        /// them.
        /// </summary>
        private void WaitForPotentialDuplicateWorkItems()
        {
            //  Wait for it, in case there are multiple requests of the same. Relevant for start program async.
            if (_Commands.Count == 1)
            {
                Task.Delay(250).Wait();
            }
        }

        private void NotifyOtherSidesThatWorkHasBegan()
        {
            //  Notify other operations that work has started
            ManualResetEvent.Reset();
        }

        private void NotifyOtherSidesThatWorkHasCompleted()
        {
            // Unlock ManualResetEvents in any other side operations waiting on this event
            ManualResetEvent.Set();
        }

        private void WaitForOtherSidesToCompleteTheirWork()
        {
            //  Wait for current tasks to complete in other side operations
            if (_OtherSideOperations.Any())
            {
                // Blocks until no linked queue is running work. WaitAll accepts at most 64
                // handles.
                WaitHandle.WaitAll(_OtherSideOperations.Select(x => x.ManualResetEvent.WaitHandle).ToArray());
            }
        }

        private void CurrentTaskCompleted()
        {
            TerminateDroppedTasks();

            //  Notify other operations that the work has completed
            NotifyOtherSidesThatWorkHasCompleted();

            _IsCurrentTaskDone = true;
        }

        private void TerminateDroppedTasks()
        {
            foreach (var deviceWorkItem in _DroppedWorkItems)
            {
                try
                {
                    deviceWorkItem.CancellationTokenSource?.Cancel();
                    // Runs the cold task synchronously; since its token was already cancelled, it
                    // skips the action and only disposes.
                    deviceWorkItem.Task.RunSynchronously(TaskScheduler.Current);
                }
                catch (Exception)
                {
                    // No impact on flow
                }
            }
        }

        private async Task CaptureTime(string commandName)
        {
            var stopWatch = new Stopwatch();
            stopWatch.Start();

            try
            {
                await CurrentTask.ConfigureAwait(true);
            }
            catch (Exception e)
            {
                CyveZoLogger.Instance.Log($"Failed{nameof(SideOperation)}{_SideTag}:: {commandName} exception {e.Message}", Category.Error);
                if (e.InnerException != null)
                {
                    CyveZoLogger.Instance.Log($"Failed{nameof(SideOperation)}InnerException{_SideTag}:: {commandName} exception {e.InnerException.Message}", Category.Error);
                }
            }
            finally
            {
                stopWatch.Stop();
                CyveZoLogger.Instance.Log($"SingleDevice{nameof(SideOperation)}Time{_SideTag}::{commandName}: {stopWatch.Elapsed.TotalSeconds}", Category.Debug);

                _TotalDeviceTime += stopWatch.Elapsed.TotalSeconds;
                CyveZoLogger.Instance.Log($"Total{nameof(SideOperation)}Time{_SideTag}::{commandName}: {_TotalDeviceTime}", Category.Debug);
                if (commandName?.Contains("Detect") == true)
                {
                    _TotalDeviceTime = 0;
                }

                // Also signals here, so linked queues are released even if the continuation has
                // not run yet.
                NotifyOtherSidesThatWorkHasCompleted();
            }
        }

        /// <summary>
        /// Takes items off the queue while the next item has the same name, keeping the last one of
        /// a run. StartProgramsAsync is never merged. An empty queue returns null.
        /// </summary>
        private DeviceWorkItem GetWorkItemToExecute()
        {
            bool workItemDuplicated = false;
            _DroppedWorkItems.Clear();

            DeviceWorkItem workItem;
            do
            {
                if (_Commands.TryDequeue(out workItem))
                {
                    if (_Commands.TryPeek(out var nextWorkItem))
                    {
                        workItemDuplicated = workItem.Equals(nextWorkItem) && nextWorkItem.Name != StartProgramsAsync;
                        if (workItemDuplicated)
                        {
                            _DroppedWorkItems.Add(workItem);
                        }
                    }
                    else
                    {
                        // Process any trailing valid Work Item.
                        workItemDuplicated = false;
                    }
                }
            } while (workItemDuplicated);

            return workItem;
        }

        /// <summary>
        /// async void: the CancelAsync awaited here finishes before Dispose returns control only if
        /// it completes synchronously. The join waits at most 100 ms; the event is disposed only if
        /// the queue thread stopped within it.
        /// </summary>
        public async void Dispose()
        {
            if (!_IsDisposed)
            {
                try
                {
                    if (QueueThreadCancellationToken is not null)
                        await QueueThreadCancellationToken.CancelAsync();
                }
                catch { }

                try
                {
                    if (QueueThreadCancellationToken is not null)
                        QueueThreadCancellationToken.Dispose();
                }
                catch { }

                bool isQueueThreadStopped = true;
                try
                {
                    if (QueueThread is not null)
                        isQueueThreadStopped = QueueThread.Join(100);
                }
                catch { }

                // A queue thread still running resets and sets the event, so it is then left undisposed.
                if (isQueueThreadStopped)
                    this.ManualResetEvent.Dispose();

                _IsDisposed = true;
            }
        }
    }
}
