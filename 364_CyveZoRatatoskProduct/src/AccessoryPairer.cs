using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CyveZo.Ratatosk.Communication;
using CyveZo.Ratatosk.Extensions;
using NLog;
using Component = System.ComponentModel.Component;

using static CyveZo.Ratatosk.Product.AccessoryType;
using static System.Math;

namespace CyveZo.Ratatosk.Product
{
    /// <summary>
    ///     The accessory pairer is responsible for doings one pairing operation on
    ///     given hearing instrument(s). If two hearing instruments are sent in a left and right
    ///     hearing instrument is expected!
    /// </summary>
    internal sealed class AccessoryPairer : Component
    {
        /// <summary>
        /// The asynchronous operation of the pairing
        /// </summary>
        private AsyncOperation asyncOperation;

        /// <summary>
        /// True if pairing is ongoing and false otherwise
        /// </summary>
        private bool isRunning;

        /// <summary>
        /// Used to switch on and off whether to report updates on progress or accessories found.
        /// This is used when, e.g., halting the pairing and waiting for the pairing to actually complete.
        /// </summary>
        private bool noReporting;

        /// <summary>
        /// The operation completed - to be run when the asyncronous process is done
        /// </summary>
        private readonly SendOrPostCallback operationCompleted;

        /// <summary>
        /// The progress reporter - to be run to report the progress
        /// </summary>
        private readonly SendOrPostCallback progressReporter;

        /// <summary>
        /// The tick count - each second this gets increased by one
        /// </summary>
        private int tickCount;

        /// <summary>
        /// The state timer is used to call back each second and thus update the progress
        /// </summary>
        private Timer stateTimer;

        /// <summary>
        /// The timer delegate - being called with the callback each tick (each second)
        /// </summary>
        private readonly TimerCallback timerDelegate;

        /// <summary>
        /// Auto-reset and signalled only at the end of the worker, so Cancel can block until the
        /// worker has written the tables back.
        /// </summary>
        private readonly EventWaitHandle eventWaitHandle;
        private int duration;
        private DateTime lastDiscovered;
        private AccessoryType lastDiscoveredType;
        /// <summary>
        /// Remote controls are the only type that sets lastDiscovered, which starts the
        /// three-second grace wait at the end and in Cancel.
        /// </summary>
        private const AccessoryType dangerousType = RemoteControl;
        private static Logger logger = LogManager.GetLogger("Ratatosk.ActualPairing");
        private CancellationTokenSource _cancellationTokenSource;
        private const string NewMethod = "WirelessConfiguration.ShouldReportAccessory";
        private CommunicationDevice communicationDevice;

        /// <summary>
        /// Occurs when the accessory pairing has completed.
        /// </summary>
        internal event EventHandler<AccessoryPairingCompletedEventArgs> AccessoryPairingCompletedHandler;

        /// <summary>
        /// Occurs when the accessory pairing has had a progress event.
        /// </summary>
        internal event EventHandler<AccessoryPairingProgressEventArgs> AccessoryPairingProgressHandler;

        /// <summary>
        /// Occurs when the accessory pairing has discovered an accessory.
        /// </summary>
        internal event EventHandler<AccessoryDiscoveredEventArgs> AccessoryDiscoveredHandler;

        /// <summary>
        /// Asyncs the operation completed.
        /// </summary>
        ///
        /// <param name="arg"> The argument. </param>
        private void AsyncOperationCompleted(object arg)
        {
            // Runs on the context captured by AsyncOperationManager, so completion handlers fire
            // there rather than on the worker thread.
            isRunning = false;
            CancellationPending = false;
            stateTimer.Dispose();

            OnCompleted((AccessoryPairingCompletedEventArgs) arg);
        }

        /// <summary>
        /// Ticks the given state information.
        /// </summary>
        ///
        /// <param name="stateInfo"> Information describing the state. </param>
        private void DoTick(object stateInfo)
        {
            tickCount++;
            // Integer division: with duration 30, tick 7 gives 23 percent and tick 30 gives 100,
            // which sets DoStop. The worker sees the flag on its next one-second pass.
            var percentage = (tickCount * 100) / duration;

            // Min keeps the reported value at most 100 even if the timer ticks again before it is
            // disposed.
            ReportProgress(Min(100, percentage));

            // Check if we are finished
            if ((tickCount >= duration) || (percentage >= 100))
            {
                DoStop = true;
            }
        }

        /// <summary>
        /// Executes the accessory found action. This is invoked when an actual new
        /// accessory is found and thus fires the event 
        /// </summary>
        ///
        /// <param name="e"> Accessory discovered event information. </param>
        private void OnAccessoryFound(AccessoryDiscoveredEventArgs e)
        {
            AccessoryDiscoveredHandler?.Invoke(this, e);
        }

        /// <summary>
        /// Executes the change progress action. This is invoked when the progress changes 
        /// and the event gets fired.
        /// </summary>
        ///
        /// <param name="e"> Event information. </param>
        private void OnProgressChanged(AccessoryPairingProgressEventArgs e)
        {
            AccessoryPairingProgressHandler?.Invoke(this, e);
        }

        /// <summary>
        /// Executes the completed action.
        /// </summary>
        ///
        /// <param name="e"> Accessory pairing completed event information. </param>
        private void OnCompleted(AccessoryPairingCompletedEventArgs e)
        {
            AccessoryPairingCompletedHandler?.Invoke(this, e);
        }

        /// <summary>
        /// Progress reporter.
        /// </summary>
        ///
        /// <param name="arg"> The argument. </param>
        private void ProgressReporter(object arg)
        {
            OnProgressChanged((AccessoryPairingProgressEventArgs)arg);
        }

        /// <summary>
        /// Accessory reporter.
        /// </summary>
        ///
        /// <param name="arg"> The argument. </param>
        private void AccessoryReporter(object arg)
        {
            OnAccessoryFound((AccessoryDiscoveredEventArgs)arg);
        }

        /// <summary>
        /// Reports a progress.
        /// </summary>
        ///
        /// <param name="percentProgress"> The percent progress. </param>
        private void ReportProgress(int percentProgress)
        {
            // Suppressed while Cancel is waiting, so no progress arrives after cancellation has
            // been requested.
            if (noReporting)
            {
                return;
            }

            // A Post after PostOperationCompleted throws; a timer tick that races completion is
            // swallowed here rather than crashing the timer thread.
            try
            {
                asyncOperation.Post(progressReporter, new AccessoryPairingProgressEventArgs(percentProgress));
            } catch {}
        }

        /// <summary>
        /// Reports an accessory.
        /// </summary>
        ///
        /// <param name="accessory"> The accessory. </param>
        private void ReportAccessory(Accessory accessory)
        {
            var eventArgs = new AccessoryDiscoveredEventArgs(accessory);
            // The event args are built even when reporting is off, but nothing is posted then, and
            // the accessory is not logged.
            if (!noReporting)
            {
                LogTrace($"Reporting the accessory: {accessory}");
                asyncOperation.Post(AccessoryReporter, eventArgs);
            }
        }

        /// <summary>
        /// Log (trace) a message.
        /// </summary>
        ///
        /// <param name="message"> The message. </param>
        internal void LogTrace(string message)
        {
            logger.Trace($@"I {message}");
        }

        /// <summary>
        /// Executes the pairing operation. This is the entry point of pairing where the asynchronous 
        /// process is started.
        /// </summary>
        ///
        /// <exception cref="InvalidOperationException"> Thrown when an operation is not valid. </exception>
        /// <exception cref="ArgumentException">         Thrown when one or more arguments have
        ///                                              unsupported or illegal values. </exception>
        /// <exception cref="ArgumentOutOfRangeException"> . </exception>
        ///
        /// <param name="duration"> The duration in seconds. </param>
        /// <param name="right">    The right hearing instrument. </param>
        /// <param name="left">     The left hearing instrument. </param>
        internal void DoPairing(int duration, HearingInstrument right, HearingInstrument left)
        {
            // isRunning is a plain field, so this guards only against sequential double starts,
            // not concurrent calls.
            if (isRunning)
            {
                throw new InvalidOperationException("Pairing already running");
            }
            if ((right == null) && (left == null))
            {
                throw new ArgumentException("Not both right and left must be null");
            }
            // Values below 10 are rejected, so 10 itself is allowed despite the wording of the
            // message; it also keeps the percentage division away from zero.
            if (duration < 10)
            {
                throw new ArgumentOutOfRangeException(nameof(duration), "Duration must be greater than 10 seconds");
            }

            var workItem = new WorkItem(duration, left, right);
            this.duration = duration;
            isRunning = true;
            DoStop = false;
            // Cleared so a signal left from an earlier run cannot release Cancel before this run's
            // worker finishes.
            eventWaitHandle.SafeReset();

            asyncOperation = AsyncOperationManager.CreateOperation(null);

            bool mustBeFirstnDisposeIt = false;
            var stateTimerFinished = new AutoResetEvent(mustBeFirstnDisposeIt);

            // Create also the timer
            tickCount = 0;
            // First tick after one second, then every second; the state object is not read by
            // DoTick.
            stateTimer = new Timer(timerDelegate, stateTimerFinished, 1000, 1000);
            // A token that has already been cancelled would stop the new task from starting, so it
            // is replaced before StartNew.
            if (_cancellationTokenSource != null && _cancellationTokenSource.IsCancellationRequested)
            {
                _cancellationTokenSource.Dispose();
                _cancellationTokenSource = new CancellationTokenSource();
            }

            Task.Factory.StartNew(()=> { WorkerThreadStart(workItem); }, _cancellationTokenSource.Token, TaskCreationOptions.LongRunning, TaskScheduler.Default);
        }

        /// <summary>
        /// Sets and report.
        /// </summary>
        ///
        /// <exception cref="NullReferenceException"> Thrown when a value was unexpectedly null. </exception>
        /// <exception cref="ArgumentNullException"> Thrown when one or more required arguments are
        ///                                          null. </exception>
        ///
        /// <param name="index"> Zero-based index of the accessory to set and report.  </param>
        /// <param name="left">  The Left side accessory.  </param>
        /// <param name="right"> The right side accessory.  </param>
        /// <param name="old">   The old accessory.  </param>
        ///
        /// <returns>
        /// The accessory found in the pairing table.
        /// </returns>
        private static Pair<Accessory, Side?> SetAndReport(int index, IEnumerable<Accessory> left, IEnumerable<Accessory> right, IEnumerable<Accessory> old)
        {
            Accessory newAccessory;

            // Both sides must hold the same address at this slot; a mismatch means the HIs have
            // not agreed yet and the slot is skipped this pass.
            if (!left.ElementAt(index).NetworkAddress.Equals(right.ElementAt(index).NetworkAddress))
            {
                logger.Trace(@"Ignore accessory at slot {0} as Left({1}) and Right({2})are not matching", index, left.ElementAt(index).NetworkAddress, right.ElementAt(index).NetworkAddress);
                newAccessory = null;
            }
            else
            {
                newAccessory = (Accessory) left.ElementAt(index).Clone();
            }

            if (newAccessory == null)
            {
                return new Pair<Accessory, Side?>(null, null);
            }

            // If nothing has changed, don't report it
            if (newAccessory.NetworkAddress.Equals(old.ElementAt(index).NetworkAddress))
            {
                return new Pair<Accessory, Side?>(null, null);
            }

            // Only report, if the network address is not Cleared and not Invalidated
            if (newAccessory.NetworkAddress.Equals(new NetworkAddress(NetworkAddress.ClearedAddress)) ||
                newAccessory.NetworkAddress.Equals(new NetworkAddress(NetworkAddress.InvalidatedAddress)))
            {
                return new Pair<Accessory, Side?>(null, null);
            }

            // The side is always null here; only the accessory part carries information.
            return new Pair<Accessory, Side?>(newAccessory, null);
        }

        private static Accessory SetAndReport(int index, IEnumerable<Accessory> left, IEnumerable<Accessory> old)
        {
            // Single-HI variant: any difference from the old table counts as a change, with no
            // cross-check against another side.
            Accessory newAccessory = !left.ElementAt(index).NetworkAddress.Equals(old.ElementAt(index).NetworkAddress)
                ? (Accessory) left.ElementAt(index).Clone()
                : null;

            if (newAccessory == null || newAccessory.NetworkAddress.Equals(new NetworkAddress(NetworkAddress.ClearedAddress)) ||
                newAccessory.NetworkAddress.Equals(new NetworkAddress(NetworkAddress.InvalidatedAddress)))
            {
                return null;
            }

            return newAccessory;
        }

        private void InnerWork(HearingInstrument right, HearingInstrument left, Channel rightChannel, Channel leftChannel, IList<Accessory> oldTable, IList<bool> errorTable)
        {
            // Both tables are read afresh on each call, and the loop length follows the left HI,
            // so the right table must be at least as long.
            var leftTable = left.ReadPairingTable(leftChannel, false).ToList();
            var rightTable = right.ReadPairingTable(rightChannel, false).ToList();

            for (var index = 0; index < left.PairingTableLength; index++)
            {
                // With the new-style table, only slots marked Pair are watched; others keep
                // whatever the old table already holds.
                if (ShouldUseNewStyle(left) && oldTable.ElementAt(index).PairingAction != AccessoryPairingAction.Pair)
                {
                    LogTrace($"Ignoring the accessory at {index} as the pairing action ({oldTable.ElementAt(index).PairingAction}) is not pair");
                    continue;
                }

                var newAccessory = SetAndReport(index, leftTable, rightTable, oldTable);

                if (newAccessory.First != null)
                {
                    // Check if the address is in error - then ignore and return the one from the hearing instrument
                    if (newAccessory.First.NetworkAddress.Equals(new NetworkAddress(NetworkAddress.ErrorInAddress)))
                    {
                        // The error marker is not copied into the old table; the slot is flagged
                        // so that, after the loop, the HIs get a cleared address and the caller
                        // sees the error marker.
                        errorTable[index] = true;
                        LogTrace($@"Ignoring: {newAccessory.First} {newAccessory.Second}");
                    }
                    else
                    {
                        // Updating the old table in place means the same address is not reported
                        // again on later passes.
                        oldTable.ElementAt(index).SetFrom(newAccessory.First);
                        LogTrace($@"Accepting: {newAccessory.First}");

                        if (newAccessory.First.AccessoryType == RemoteControl)
                        {
                            lastDiscovered = DateTime.Now;
                            lastDiscoveredType = newAccessory.First.AccessoryType;
                        }

                        ReportAccessory(newAccessory.First);
                        // A later good read of the same slot clears an earlier error flag.
                        errorTable[index] = false;
                    }
                }
            }
        }


        /// <summary> Determines if we should use new style. </summary>
        ///
        /// <param name="hi"> The hi. </param>
        ///
        /// <returns> <c>true</c> if we should use new style, <c>false</c> if not. </returns>
        private static bool ShouldUseNewStyle(HearingInstrument hi)
        {
            // New style is selected either when the firmware exposes the reporting command or when
            // the table version is above 3; it switches both reading and writing to the property
            // store.
            return (hi.Program.Commands.ContainsKey(NewMethod) || hi.PairingTableVersion > 3);
        }

        /// <summary>
        /// Workers thread start. This is the entry-point for the worker thread used to 
        /// do the pairing `asynchronously'
        /// </summary>
        private void WorkerThreadStart(WorkItem workItem)
        {
            Exception error = null;
            // Reset here because Cancel turns it on during a previous run and only turns it off
            // after waiting.
            noReporting = false;
            lastDiscovered = DateTime.Now;
            lastDiscoveredType = Unknown;
            try
            {
                var left = workItem.Left;
                var right = workItem.Right;

                // If only left or right is available
                if ((left == null) || (right == null))
                {
                    var current = left ?? right;
                    var channel = Channel.CreateChannel(communicationDevice, left == null ? Side.Right : Side.Left);

                    // An invalid table on the HI is replaced by an empty one, which is then
                    // written back so PC and HI start identical.
                    var oldTable = !current.IsNetworkTableInvalid
                        ? GetPairingTable(current, channel)
                        : current.GetEmptyPairingTable().ToArray();

                    // 1 Sync pairing table
                    LogTrace("synchornize the pairing table between PC and HI");
                    current.WritePairingTable(channel, false, oldTable);

                    // 2 Enable pairing mode
                    current.SetDisoverabilityStatus(channel, 2);
                    LogTrace("I DisoverabilityStatus is enabled");

                    // 3 Loop
                    while (true)
                    {
                        // 4.1 Check for loop break
                        if (CancellationPending || DoStop)
                        {
                            LogTrace("Cancelling the pairing process");
                            current.ClearDiscoverabilityStatus(channel);
                            LogTrace("The DiscoverabilityStatus is cleared");
                            break;
                        }

                        // Status is read before the table, so the final table read still happens
                        // on the pass where discovery has just ended.
                        var discoveryStatus = current.GetDiscoverabilityStatus(channel);

                        var newTable = current.ReadPairingTable(channel, false).ToList();

                        for (var index = 0; index < current.PairingTableLength; index++)
                        {
                            if (ShouldUseNewStyle(current) && oldTable.ElementAt(index).PairingAction != AccessoryPairingAction.Pair)
                            {
                                LogTrace($"Ignoring the accessory at {index} as the pairing action ({oldTable.ElementAt(index).PairingAction}) is not pair");
                                continue;
                            }
                            var newAccessory = SetAndReport(index, newTable, oldTable);

                            if (newAccessory != null)
                            {
                                oldTable.ElementAt(index).SetFrom(newAccessory);

                                if (newAccessory.AccessoryType == RemoteControl)
                                {
                                    lastDiscovered = DateTime.Now;
                                    lastDiscoveredType = newAccessory.AccessoryType;
                                }

                                ReportAccessory(newAccessory);
                            }
                        }

                        // 4.2 Loop break if discovery mode is off
                        if (!discoveryStatus)
                        {
                            break;
                        }

                        Thread.Sleep(1000);
                    }

                    // 5 Write back the pairing table.
                    UpdatePairingTable(current, oldTable.ToArray(), channel);

                    // 6 Store the resulting pairing table.
                    PairingTable = oldTable;
                }
                else
                {
                    var rightChannel = Channel.CreateChannel(communicationDevice, Side.Right);
                    var leftChannel = Channel.CreateChannel(communicationDevice, Side.Left);

                    // Both sides are compared again because the worker must not merge tables of
                    // different layouts.
                    if (left.PairingTableVersion != right.PairingTableVersion)
                    {
                        throw new ProductException("Pairing tables are not compatible between left ({0}) and right ({1})", left.PairingTableVersion, right.PairingTableVersion);
                    }

                    Accessory[] oldTable = null;
                    // Create a valid old pairing table. If possible, it will be a combination of right and left (all combinations are tried)
                    if (left.IsNetworkTableInvalid && right.IsNetworkTableInvalid)
                    {
                        oldTable = left.GetEmptyPairingTable().ToArray();
                    }
                    else
                    {
                        // Only one side's table is used as the starting point; the right side is
                        // used only when the left is invalid.
                        oldTable = left.IsNetworkTableInvalid
                            ? GetPairingTable(right, rightChannel).ToArray()
                            : GetPairingTable(left, leftChannel).ToArray();
                    }

                    // 1 Sync pairing table
                    LogTrace("I synchornize the pairing table between PC and left HI");
                    // Both HIs receive the same table so their slots can be compared index by
                    // index later.
                    left.WritePairingTable(leftChannel, false, oldTable);
                    LogTrace("I synchornize the pairing table between PC and right HI");
                    right.WritePairingTable(rightChannel, false, oldTable);

                    // 2 Enable pairing mode
                    left.SetDisoverabilityStatus(leftChannel, 2);
                    right.SetDisoverabilityStatus(rightChannel, 2);
                    LogTrace("I DisoverabilityStatus is enabled");

                    var errorTable = new bool[left.PairingTableLength];

                    // 3 Loop
                    while (true)
                    {
                        // 3.1 Check for loop break
                        if (CancellationPending || DoStop)
                        {
                            LogTrace("Cancelling the pairing process");
                            left.ClearDiscoverabilityStatus(leftChannel);
                            right.ClearDiscoverabilityStatus(rightChannel);
                            LogTrace("The DiscoverabilityStatus is cleared");
                            break;
                        }

                        // This binaural loop never checks discovery status; it runs until
                        // cancelled or the timer sets DoStop.
                        InnerWork(right, left, rightChannel, leftChannel, oldTable, errorTable);

                        Thread.Sleep(1000);
                    }

                    // One more pass after the loop catches accessories paired between the last
                    // poll and discovery being cleared.
                    InnerWork(right, left, rightChannel, leftChannel, oldTable, errorTable);

                    // A copy with cloned Accessory objects, so SetFrom on one list does not
                    // affect the other.
                    var oldTablePlusErrors = new List<Accessory>(oldTable.Select(a => (Accessory) a.Clone()));
                    for (var index = 0; index < left.PairingTableLength; index++)
                    {
                        // If the address could not be written to the hearing instrument then update entry it to indicate 'failure'
                        if (errorTable[index])
                        {
                            // Each list holds its own objects, so the HIs get a cleared address
                            // and the stored table gets the error marker.
                            oldTable.ElementAt(index).SetFrom(new Accessory(oldTable.ElementAt(index).AccessoryType, new NetworkAddress(NetworkAddress.ClearedAddress)));
                            oldTablePlusErrors.ElementAt(index).SetFrom(new Accessory(oldTable.ElementAt(index).AccessoryType, new NetworkAddress(NetworkAddress.ErrorInAddress)));
                        }
                    }

                    // 5 Write back the pairing table.
                    UpdatePairingTable(left, oldTable, leftChannel);
                    LogTrace($"Left pairing table is updated");
                    UpdatePairingTable(right, oldTable, rightChannel);
                    LogTrace($"Right pairing table is updated");

                    // 6 Store the resulting pairing table.
                    PairingTable = oldTablePlusErrors;

                    // The merged table is published on a static field, shared by all
                    // HearingInstrument instances.
                    HearingInstrument.commonAccessories = oldTable;
                }
            }
            catch (Exception exception)
            {
                error = exception;
            }

            // After a remote control is accepted, completion is held back until three seconds have
            // passed, e.g. found 1200 ms ago means sleeping 1800 ms.
            if (lastDiscoveredType != Unknown)
            {
                // Wait until 3 sec has passed. otherwise NM has no possiblity to update with the latest info
                var diff = (int) (DateTime.Now - lastDiscovered).TotalMilliseconds;
                var millisecondsLeft = 3000 - diff;
                if (millisecondsLeft >= 0)
                {
                    Thread.Sleep(millisecondsLeft);
                }
            }

            // Signalled before completion is posted, releasing a Cancel that is waiting for the
            // tables to be written.
            eventWaitHandle.SafeSet();
            isRunning = false;

            // PairingTable stays unchanged when the worker fails before storing it, so an error
            // may come with a table from an earlier run or null.
            var eventArgs = new AccessoryPairingCompletedEventArgs(PairingTable, error, CancellationPending);

            asyncOperation.PostOperationCompleted(operationCompleted, eventArgs);
        }

        private static IEnumerable<Accessory> GetPairingTable(HearingInstrument hi, Channel channel)
        {
            if (ShouldUseNewStyle(hi))
            {
                // The cast yields null if the stored value is not an Accessory array, which then
                // fails later when the table is used.
                return hi.HearingInstrumentProperties["PairingTable"].Value as Accessory[];
            }

            return hi.ReadPairingTable(channel, false);
        }

        private static void UpdatePairingTable(HearingInstrument hi, Accessory[] oldTable, Channel channel)
        {
            if (ShouldUseNewStyle(hi))
            {
                hi.HearingInstrumentProperties["PairingTable"].Value = oldTable;
            }
            else
            {
                hi.WritePairingTable(channel, false, oldTable);
            }
        }

        /// <summary>
        /// Gets the pairing table.
        /// </summary>
        /// <value>The pairing table.</value>
        internal IEnumerable<Accessory> PairingTable { get; private set; }

        /// <summary>
        /// Gets the do stop.
        /// </summary>
        /// <value>The do stop.</value>
        private bool DoStop { get; set; }

        /// <summary>
        /// Gets a value indicating whether this <see cref="AccessoryPairer"/> is busy.
        /// </summary>
        /// <value><c>true</c> if is busy; otherwise, <c>false</c>.</value>
        public bool IsBusy => isRunning;

        private bool CancellationPending { get; set; }

        /// <summary>
        /// Cancels this object. This will cancel the async process and also wait for a safety 
        /// that last file has been transferred.
        /// </summary>
        internal void Cancel()
        {
            if (isRunning)
            {
                if (lastDiscoveredType != Unknown)
                {
                    // Wait until 3 sec has passed. otherwise NM has no possiblity to update with the latest info
                    var diff = (int) (DateTime.Now - lastDiscovered).TotalMilliseconds;
                    var millisecondsLeft = 3000 - diff;
                    if (millisecondsLeft >= 0)
                    {
                        Thread.Sleep(millisecondsLeft);
                    }
                }

                CancellationPending = true;
                noReporting = true;
                stateTimer.Dispose();
                // Waits at most five minutes for the worker; on timeout Cancel returns while the
                // worker may still be running.
                eventWaitHandle.SafeWaitOne(TimeSpan.FromMinutes(5)); // Note: Worst case it could be 3 secs per accessories - max 22 (and add cleaning time of 7) 
                noReporting = false;
            }
            else
            {
                // Cancelling when nothing runs is an error rather than a no-op.
                throw new Exception("Not running a pairing process");
            }
        }

        private AccessoryPairer()
        {
            _cancellationTokenSource = new CancellationTokenSource();

            // Instances of these delegates must persist - GC must not collect these delegates
            operationCompleted = AsyncOperationCompleted;
            progressReporter = ProgressReporter;
            timerDelegate = DoTick;
            // False:  the initial state is unsignaled.
            // System.Threading.EventResetMode.AutoReset - the event resets automatically after releasing a single waiting thread.
            eventWaitHandle = new EventWaitHandle(false, EventResetMode.AutoReset);
        }

        /// <summary>
        /// Creates a new instance.
        /// </summary>
        ///
        /// <exception cref="ObjectDisposedException"> Thrown when the requested operation is invalid. </exception>
        ///
        /// <param name="communicationDevice"> The communication device. </param>
        ///
        /// <returns> . </returns>
        internal static AccessoryPairer Create(CommunicationDevice communicationDevice)
        {
            return new AccessoryPairer
            {
                communicationDevice = communicationDevice,
                PairingTable = null
            };
        }

        /// <summary>
        /// Releases the unmanaged resources used by the System.ComponentModel.Component and
        /// optionally releases the managed resources.
        /// </summary>
        /// <param name="disposing">
        /// <para>
        /// true to release both managed and unmanaged resources; false to release only unmanaged resources.</para>
        /// </param>
        protected override void Dispose(bool disposing)
        {
            // Handlers are dropped first so no event reaches subscribers after disposal, even if a
            // posted callback is still queued.
            AccessoryPairingCompletedHandler = null;
            AccessoryDiscoveredHandler = null;
            AccessoryPairingProgressHandler = null;
            _cancellationTokenSource?.Dispose();

            base.Dispose(disposing);
        }

        internal class WorkItem {
            public HearingInstrument Right { get; private set; }
            public HearingInstrument Left { get; private set; }
            public int Duration { get; private set; }

            public WorkItem(int duration, HearingInstrument left, HearingInstrument right)
            {
                Duration = duration;
                Right = right;
                Left = left;

                if (Right != null && Left != null)
                {
                    // Same check as in the worker, raised earlier so a mismatch throws from
                    // DoPairing on the caller's thread.
                    if (Right.PairingTableVersion != Left.PairingTableVersion)
                    {
                        throw new ProductException($"Pairing table versions do not match for left ({Left.PairingTableVersion}) and right ({Right.PairingTableVersion})");
                    }
                }
            }
        }
    }
}
