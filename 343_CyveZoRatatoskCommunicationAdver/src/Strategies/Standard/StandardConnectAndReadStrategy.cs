using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using NLog;
using CyveZo.Ratatosk.Communication.Advertisement.BLE;
using CyveZo.Ratatosk.Communication.Advertisement.Model;
using CyveZo.Ratatosk.Communication.Advertisement.Readers;
using CyveZo.Ratatosk.Communication.Advertisement.ScanControllers;
using CyveZo.Ratatosk.Extensions;
using CyveZo.Ratatosk.Helpers;

namespace CyveZo.Ratatosk.Communication.Advertisement.Strategies.Standard
{
    /// <summary>
    /// Queues connectable devices and reads their fitting data on a background loop, with scanning
    /// suspended for each read. A node is queued only while it is not already WaitForReading or
    /// Reading, so it is never in the queue twice.
    /// </summary>
    internal class StandardConnectAndReadStrategy : IAdvertisementConnectAndReadNodeStrategy
    {
        private readonly IAdvertisementProcessorHost _host;
        private readonly IScanController _scanController;
        private readonly IFittingDataReader _fittingDataReader;
        /// <summary>
        /// Being a ushort, this caps the read window per device at 65535 ms.
        /// </summary>
        private readonly ushort _waitTimeForEachFittingDataReadMs;
        private bool _disposed;

        private CancellationToken CancellationToken => _host.CancellationToken;

        private bool IsCancellationRequested => CancellationToken.IsCancellationRequested;

        private readonly BlockingCollection<NodeInfo> _connectQueue = new BlockingCollection<NodeInfo>();
        /// <summary>
        /// Starts at 1 for the strategy itself, and every running read adds one. Stop removes the
        /// base count and waits for the rest to reach zero, then Reset restores it to 1.
        /// CountdownEvent.AddCount throws once the count has reached zero.
        /// </summary>
        private readonly CountdownEvent _processTaskRunning = new CountdownEvent(1);
        private readonly object _knownNodeStateLock = new object();
        private readonly TimeSpan _stopMaxWaitTime = TimeSpan.FromSeconds(10);
        private readonly TimeSpan _stopWarnInterval = TimeSpan.FromSeconds(1);
        private static readonly Logger Logger = LogManager.GetLogger("CyveZo.Ratatosk.Communication.Advertisement");

        public StandardConnectAndReadStrategy(
            IAdvertisementProcessorHost host,
            IScanController scanController,
            IFittingDataReader fittingDataReader,
            NodeProcessorConfiguration nodeProcessorConfiguration)
        {
            Logger.Trace("Creating IAdvertisementConnectAndReadNodeStrategy: StandardConnectAndReadStrategy");
            _host = host ?? throw new ArgumentNullException(nameof(host));
            _scanController = scanController ?? throw new ArgumentNullException(nameof(scanController));
            _fittingDataReader = fittingDataReader ?? throw new ArgumentNullException(nameof(fittingDataReader));
            // A null configuration falls back to the default value of a new
            // NodeProcessorConfiguration.
            _waitTimeForEachFittingDataReadMs = nodeProcessorConfiguration?.WaitTimeForEachFittingDataReadMs
                                            ?? new NodeProcessorConfiguration().WaitTimeForEachFittingDataReadMs;
        }

        public bool ProcessNode(NodeInfo nodeInfo, BleAdvertisementResult bleAdvertisementResult)
        {
            if (_disposed)
            {
                return false;
            }

            // Snapshot taken before the new advertisement is applied, so the comparison inside the
            // lock detects changes caused by this advertisement.
            var currentChangeBitSignal = nodeInfo.ChangeBitSignal;
            var isDiscoverable = nodeInfo.IsDiscoverable;

            nodeInfo.SetAdvertisementResult(bleAdvertisementResult);
            Logger.Trace($"Processing connect and read node, State:{nodeInfo.State} - Device:{nodeInfo.BleDevice.DeviceId}");

            NodeState currentState;
            bool hasDoneConnectAndRead;
            bool needToUpdateAdvertisement;

            // We need this lock in order to validate and make changes to the node atomically.
            // If we don't then we hit concurrency errors. We want to adhere to the async locking guidelines,
            // so we use the C# lock statement. We need need to lock around state changes as well as checking and 
            // enqueuing into the _connectQueue collection.
            lock (_knownNodeStateLock)
            {
                currentState = nodeInfo.State;
                hasDoneConnectAndRead = nodeInfo.HaveDoneConnectAndRead;
                // Compared against the previous node before it is replaced. A node without an
                // AdvertisementNode always counts as changed.
                needToUpdateAdvertisement = nodeInfo.AdvertisementNode == null ||
                                            nodeInfo.AdvertisementNode.DynamicDataChanged(bleAdvertisementResult);
                
                // We need to try creating a new AdvertisementNode (again) here, since the advertisement might have new
                // information that we now can act on. We don't do the connect & read, but we need to have the latest
                // advertisement data.
                var newAdvertisementNode = _host.TryCreateAdvertisementNode(bleAdvertisementResult, false);
                // When no node can be created, nothing is published or queued. nodeInfo keeps its
                // previous AdvertisementNode but already holds the new advertisement result.
                if (newAdvertisementNode == null)
                {
                    return false;
                }

                // The replacement keeps the DeviceIdentity already known for this device. State
                // and HaveDoneConnectAndRead are then written back to the values read at the top
                // of the lock.
                newAdvertisementNode.DeviceIdentity = nodeInfo.DeviceIdentity;
                nodeInfo.AdvertisementNode = newAdvertisementNode;

                // Update the info
                nodeInfo.State = currentState;
                nodeInfo.HaveDoneConnectAndRead = hasDoneConnectAndRead;


                // After potentially updated the AdvertisementNode, check to see if the ChangeBitSignal or IsDiscoverable flags have changed.
                var advertisementFlagsHaveChanged = (nodeInfo.ChangeBitSignal != currentChangeBitSignal) ||
                                                    nodeInfo.IsDiscoverable != isDiscoverable;
                // The node is published whether or not it gets queued further down.
                if (needToUpdateAdvertisement || advertisementFlagsHaveChanged)
                {
                    _host.PublishNode(nodeInfo.AdvertisementNode);
                }


                // Checks to see if we are allowed to do the connect and read.
                if (nodeInfo.State == NodeState.WaitForReading || nodeInfo.State == NodeState.Reading)
                {
                    if (Logger.IsTraceEnabled)
                    {
                        Logger.Trace($"Device is waiting for reading ({nodeInfo.State}), or in the process of being read -  Device:{nodeInfo.BleDevice.DeviceId}");
                    }

                    // This check and the WaitForReading assignment below run under the same lock,
                    // which keeps a device from being queued twice.
                    return false;
                }

                // Check ChangeBitSignal and IsDiscoverable.
                // If ChangeBitSignal or IsDiscoverable are changed, then we want to do a quick connect and read.
                // NOTE: Actually, it doesn't matter if we already connected and did a read data packet. HaveDoneConnectAndRead is used 
                //       to determine if we are allowed to do a second connect and read.
                if (nodeInfo.HaveDoneConnectAndRead)
                {
                    // This only logs. A change of Mode or name neither blocks nor triggers a read.
                    SanityCheckAdvertisementChanges(nodeInfo, bleAdvertisementResult);

                    if (!advertisementFlagsHaveChanged)
                    {
                        if (Logger.IsTraceEnabled)
                        {
                            Logger.Trace($"Device - Device has done C&R, and both ChangeBitSignal and IsDiscoverable are the same - Device:{nodeInfo.BleDevice.DeviceId}");
                        }

                        return false;
                    }
                }

                // Checked after the flag test, so a device with changed flags still waits for its
                // cooldown to expire.
                if (nodeInfo.IsInCoolDownMode)
                {
                    Logger.Trace($"Device is awaiting cooldown: {nodeInfo.CoolDownExpiration} - Device:{nodeInfo.BleDevice.DeviceId}");
                    return false;
                }

                // Set before the lock is released, so a concurrent ProcessNode for the same node
                // returns at the state check above.
                nodeInfo.State = NodeState.WaitForReading;
            }

            // We don't do this in the critical section above, because we really don't need to.
            // The queue is concurrent, and we are already protected by the _knownNodeStateLock.
            // The code is a little more robust this way, because we don't have to worry about deadlocks.
            try
            {
                // True is returned only when the node actually entered the queue.
                _connectQueue.Add(nodeInfo, CancellationToken);
                Logger.Debug($"Device added to connect and read queue, Device:{nodeInfo.BleDevice.DeviceId}");
                return true;
            }
            // Technically these should never be thrown, since we own the BlockingCollection and are well-behaved.
            // Except, that the cancellation token might request a cancel after knownNodeStateLock has been released,
            // but before we add to the connectQueue.
            catch (ObjectDisposedException ex)
            {
                Logger.Warn(ex, "Tried to add to the connect processing queue after it was disposed.");
            }
            catch (OperationCanceledException ex)
            {
                Logger.Warn(ex, "Tried to add to the connect processing queue after IAdvertisementConnectAndReadNodeStrategy was stopped.");
            }
            catch (InvalidOperationException ex)
            {
                Logger.Warn(ex, "Tried to add to the connect processing queue after it was closed for adding.");
            }

            return false;
        }

        public void Start()
        {
            CheckNotDisposed();
            Logger.Debug("StandardConnectAndReadStrategy Start()");

            // We use a dedicated thread that will be in the ThreadPool
            // This means that the work we do on this node will not block 
            // the normal processing of Bluetooth messages or the normal ThreadPool queue.
            Task.Factory.StartNew(ProcessLoop, CancellationToken, TaskCreationOptions.LongRunning, TaskScheduler.Default);
        }

        public void Stop()
        {
            Logger.Debug("StandardConnectAndReadStrategy Stop()");

            if (_disposed)
            {
                return;
            }

            // Removes the strategy's own count, so the wait below covers only reads still in
            // flight.
            _processTaskRunning.SafeSignal();

            // Pending connects are cancelled before waiting for the reads to finish.
            _fittingDataReader.CancelPendingConnects();

            // Now wait for things to end.
            Logger.Debug($"Stop: Waiting for {_processTaskRunning.CurrentCount} tasks to shut down");
            // Waits up to 10 s and logs every 1 s. A false result is reported as reads still
            // running.
            var timeout = EventWaitHelpers.WaitOnEvent(Logger, _processTaskRunning, _stopMaxWaitTime, _stopWarnInterval, "C&R Task Shutdown");
            if (!timeout)
            {
                Logger.Warn($"Unable to stop StandardConnectAndReadStrategy in a timely fashion. {_processTaskRunning.CurrentCount} tasks are still running");
            }

            // Lets reset the count.
            _processTaskRunning.Reset();
        }

        /// <summary>
        /// Runs until the host token is cancelled. After a recoverable exception the while loop
        /// re-enters the consuming enumerable, and the item that was being processed is not
        /// retried. Only a disposed queue ends the loop early.
        /// </summary>
        private void ProcessLoop()
        {
            while (!IsCancellationRequested)
            {
                try
                {
                    // foreach will block on an empty queue. When CancellationToken is requested, it will throw an OperationCanceledException.
                    foreach (var nodeInfo in _connectQueue.GetConsumingEnumerable(CancellationToken))
                    {
                        // Returns as soon as the read task has started, so several reads can
                        // overlap. Each read suspends scanning, and the scan controller's counter
                        // keeps scanning off until the last read resumes it.
                        ProcessConnectRequest(nodeInfo);
                    }
                }
                catch (OperationCanceledException)
                {
                    Logger.Trace("Cancellation token flagged on the connect processing queue.");
                }
                catch (ObjectDisposedException ex)
                {
                    Logger.Warn(ex, "Connect processing queue was accessed after it was disposed.");
                    break;
                }
                catch (ArgumentNullException ex)
                {
                    Logger.Trace(ex, "Connect processing queue threw a null argument exception.");
                }
                catch (Exception ex)
                {
                    Logger.Warn(ex, "Unexpected error when processing connect queue.");
                }
            }
        }

        private void ProcessConnectRequest(NodeInfo nodeInfo)
        {
            // Set first so ProcessNode ignores this device while it is being read.
            nodeInfo.State = NodeState.Reading;
            var bleAdvertisementResult = nodeInfo.AdvertisementResult;
            var advertisementNode = _host.TryCreateAdvertisementNode(bleAdvertisementResult, true);
            if (advertisementNode == null)
            {
                Logger.Warn($"Failed to create node from advertisement data: {nodeInfo.BleDevice.DeviceId}");
                nodeInfo.State = NodeState.ConnectAndReadFailed;
                return;
            }

            // Start this as a separate task.
            // However, we still need to wait for it to exit, because we are controlling the ScanController, and we
            // don't want to release that until the device has been read.
            // Note that we don't await this, because we need the processing loop
            // to be available to process the next packet.
            Task.Run(async () =>
            {
                try
                {
                    await DoConnectAndReadTask(nodeInfo, advertisementNode).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, $"Error in DoConnectAndReadTask - {nodeInfo.BleDevice.DeviceId} : {ex.Message}");
                }
            }, CancellationToken);
        }

        // This will change the state of nodeInfo as it progresses.
        // It will also change AdvertisementNode.DataHasBeenRead to "true" once the data has been read successfully
        private async Task DoConnectAndReadTask(NodeInfo nodeInfo, AdvertisementNode advertisementNode)
        {
            // Returns before AddCount, so no matching signal is owed.
            if (IsCancellationRequested)
            {
                return;
            }

            var scanControllerExceptionThrown = false;
            var bleDevice = nodeInfo.BleDevice;
            Logger.Debug($"Need to quick connect and read device at ADDR:{bleDevice.DeviceId} ({bleDevice.Name})");

            // In order to do the short connection and read of device data, we need to put on hold all other requests. 
            // This only applies to Windows, since Windows.Devices.Bluetooth.Advertisement.BluetoothLEAdvertisementWatcher 
            // has a different instance for scanning and connecting than CoreBluetooth on iOS.

            _processTaskRunning.AddCount();

            // AddCount comes before this try, so the innermost finally always balances it with
            // SafeSignal, including on the early returns.
            try
            {
                if (IsCancellationRequested)
                {
                    return;
                }

                try
                {
                    // Suspend scan
                    await _scanController.SuspendScan().ConfigureAwait(false);
                }
                catch (ScanControllerException ex)
                {
                    // The flag stops the finally block from resuming a scan whose suspend failed,
                    // which keeps suspend and resume calls paired. Discovered lets a later
                    // advertisement queue the device again.
                    scanControllerExceptionThrown = true;
                    nodeInfo.State = NodeState.Discovered;
                    Logger.Error(ex, "Error while suspending scan: " + ex.Message);
                    _host.InvokeFatalConnectAndReadError(new FatalConnectAndReadErrorEventArgs(advertisementNode, ex));
                    return;
                }

                // Read from device
                var node = await ReadFromDevice(nodeInfo, advertisementNode).ConfigureAwait(false);
                // On cancellation the node is neither published nor counted as a failed attempt.
                if (IsCancellationRequested)
                {
                    return;
                }

                // Null when no ReadAsync call returned a node before the window ran out or
                // cancellation was requested. With a window of 0 ms, no call is made at all.
                if (node == null)
                {
                    Logger.Trace($"Unable to update node with characteristic data from ADDR:{bleDevice.DeviceId}({bleDevice.Name})");
                    nodeInfo.IncrementNoOfConnectionRetries(NodeState.ConnectAndReadFailed, NodeState.CompleteConnectAndReadFailure);
                    return;
                }

                advertisementNode = node;

                var fittingDataRead = advertisementNode != null && advertisementNode.DataHasBeenRead;
                // A node returned without data gets Discovered and leaves HaveDoneConnectAndRead
                // false, so the next advertisement can queue it again. The retry counter is reset
                // in both cases.
                nodeInfo.State = fittingDataRead ? NodeState.ProcessingCompletedSuccessfully : NodeState.Discovered;
                nodeInfo.ResetNoConnectionRetries();
                // Only mark if data has been read. Otherwise read will be retried
                nodeInfo.HaveDoneConnectAndRead = fittingDataRead; 

                if (node != null)
                {
                    nodeInfo.AdvertisementNode = advertisementNode;
                }

                // Only nodes carrying fitting data are published here. ProcessNode has already
                // published the node built from the advertisement alone.
                if (fittingDataRead)
                {
                    advertisementNode.NodeDataType = NodeDataType.ConnectAndReadData;
                    _host.PublishNode(advertisementNode);
                }
            }
            catch (Exception ex)
            {
                // Any exception during the read counts as one failed attempt.
                Logger.Warn(ex, $"There was an error during Connect and Read of device, ADDR:{bleDevice.DeviceId} : {ex.Message}");
                nodeInfo.IncrementNoOfConnectionRetries(NodeState.ConnectAndReadFailed, NodeState.CompleteConnectAndReadFailure);
            }
            finally
            {
                Logger.Debug($"ProcessConnectRequest finally. ADDR:{bleDevice.DeviceId}");

                try
                {
                    // ScanControllerExceptions are logged in SuspendScan above.
                    if (!scanControllerExceptionThrown)
                    {
                        // On cancellation the scan is left suspended.
                        if (IsCancellationRequested)
                        {
                            Logger.Debug($"ProcessConnectRequest: Cancelation requested. (ADDR:{bleDevice.DeviceId})");
                        }
                        else
                        {
                            // Restart scan
                            Logger.Debug($"ProcessConnectRequest: Restarting scan (after processing ADDR:{bleDevice.DeviceId})");
                            await _scanController.RequestResumeScan().ConfigureAwait(false);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, "DoConnectAndReadTask error: " + ex.Message);
                    // A failed resume is reported through the same fatal-error path as a failed
                    // suspend.
                    _host.InvokeFatalConnectAndReadError(new FatalConnectAndReadErrorEventArgs(nodeInfo.AdvertisementNode, ex));
                }
                finally
                {
                    // The inner finally signals even when resuming throws, so Stop never waits on
                    // this read.
                    _processTaskRunning.SafeSignal();
                }
            }
        }

        /// <summary>
        /// Repeats ReadAsync until a result is connectible or carries data, the window has elapsed,
        /// or cancellation is requested. It returns the last result, which can still be null, or
        /// NotConnectible without data. A call that is already running is awaited to the end, so
        /// the total time can exceed the window. Example: with a 3000 ms window and reads of 1200
        /// ms each, calls start at 0, 1200 and 2400 ms, and the loop stops at 3600 ms.
        /// </summary>
        private async Task<AdvertisementNode> ReadFromDevice(NodeInfo nodeInfo, AdvertisementNode advertisementNode)
        {
            var bleDevice = nodeInfo.BleDevice;
            AdvertisementNode newNode = null;

            var stopWatch = Stopwatch.StartNew();
            while (true)
            {
                if (IsCancellationRequested)
                {
                    Logger.Trace("Read-Fitting-Data Loop: Cancellation requested");
                    break;
                }

                if (newNode != null)
                {
                    var currentMode = newNode.Mode;
                    if (currentMode != AdvertisementNodeMode.NotConnectible ||
                        newNode.DataHasBeenRead)
                    {
                        Logger.Trace($"Read-Fitting-Data Loop: Mode: {newNode.Mode}, serial: {newNode.SerialNumber}, elapsed time: {stopWatch.ElapsedMilliseconds} ms");
                        break;
                    }
                }

                if (stopWatch.ElapsedMilliseconds >= _waitTimeForEachFittingDataReadMs)
                {
                    Logger.Trace($"Read-Fitting-Data Loop: time out ({stopWatch.ElapsedMilliseconds} ms) ({bleDevice.Name})");
                    break;
                }

                newNode = await _fittingDataReader.ReadAsync(bleDevice, advertisementNode, CancellationToken).ConfigureAwait(false);
            }

            return newNode;
        }

        /// <summary>
        /// Called only after ProcessNode has set a non-null AdvertisementNode. Differences are only
        /// logged.
        /// </summary>
        private static void SanityCheckAdvertisementChanges(NodeInfo nodeInfo, BleAdvertisementResult bleAdvertisementResult)
        {
            // make a few sanity checks
            if (bleAdvertisementResult.Mode != nodeInfo.AdvertisementNode.Mode)
            {
                Logger.Warn($"Mode has changed from {nodeInfo.AdvertisementNode.Mode} to {bleAdvertisementResult.Mode}! Device: {nodeInfo.BleDevice.DeviceId}");
            }

            if (bleAdvertisementResult.BleDevice.Name != nodeInfo.AdvertisementNode.BleDevice.Name)
            {
                Logger.Warn($"Device Name (Patient Name) has changed from {nodeInfo.BleDevice.Name} to {bleAdvertisementResult.BleDevice.Name}! Device: {nodeInfo.BleDevice.DeviceId}");
            }
        }

        private void CheckNotDisposed()
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(nameof(StandardConnectAndReadStrategy));
            }
        }

        #region IDisposable Members

        protected virtual void Dispose(bool disposing)
        {
            if (!disposing)
            {
                return;
            }

            if (_disposed)
            {
                return;
            }

            Logger.Debug("StandardConnectAndReadStrategy Dispose");
            // Stop runs first, so reads in flight finish, or the wait times out, before the queue
            // and the countdown are disposed.
            Stop();

            if (_connectQueue != null)
            {
                _connectQueue.SafeCompleteAdding();
                _connectQueue?.Dispose();
            }
            _processTaskRunning.Dispose();

            // From here on ProcessNode returns false, Start throws and Stop returns at once.
            _disposed = true;
        }
        #endregion

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
