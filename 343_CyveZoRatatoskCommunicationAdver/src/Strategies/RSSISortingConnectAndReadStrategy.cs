/*
 * Publishes advertisement nodes as advertisements arrive and queues nodes that need a
 * connect-and-read, then drains that queue on a long-running loop. ProcessNode refreshes a
 * NodeInfo from each advertisement and adds it to the queue, in state WaitForReading, when it has
 * not been read yet or its change bit or discoverability changed, unless it is cooling down.
 * ProcessLoop suspends scanning, takes every queued node, starts one background read per node,
 * limited by a semaphore sized to the reader's connection tokens, waits up to 10 s for all tokens
 * to come back and then resumes scanning. Stop ends the loop, Dispose also closes the queue, and
 * the host's cancellation token governs every wait.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using NLog;
using CyveZo.Ratatosk.Communication.Advertisement.BLE;
using CyveZo.Ratatosk.Communication.Advertisement.Model;
using CyveZo.Ratatosk.Communication.Advertisement.Readers;
using CyveZo.Ratatosk.Communication.Advertisement.Strategies.Standard;
using CyveZo.Ratatosk.Communication.Advertisement.ScanControllers;
using CyveZo.Ratatosk.Extensions;
using CyveZo.XPlatform.Ble.Contracts;

namespace CyveZo.Ratatosk.Communication.Advertisement.Strategies
{
    /// <summary>
    /// This class hold a collection of nodes. The nodes are kept sorted by RSSI value, but unlike the NodeInfoCollection, the nodeinfos are never removed from the collection.
    /// This is because the nodeinfo objects are part of the connect queue, so it is important to keep them alive.
    /// </summary>
    internal class RSSISortingConnectAndReadStrategy : IAdvertisementConnectAndReadNodeStrategy
    {
        private static readonly Logger Logger = LogManager.GetLogger("CyveZo.Ratatosk.Communication.Advertisement");
        /// <summary>
        /// ProcessNode adds to this queue and GetNodesToProcess consumes it. Because it wraps a
        /// NodeInfoCollection, that collection decides the order in which nodes are taken.
        /// </summary>
        readonly BlockingCollection<NodeInfo> _connectQueue = new BlockingCollection<NodeInfo>(new NodeInfoCollection());

        private readonly IAdvertisementProcessorHost _host;
        private readonly IScanController _scanController;
        private readonly IFittingDataReader _fittingDataReader;
        /// <summary>
        /// The 10 ms delay is used both for polling an empty queue in ProcessLoop and for polling
        /// the semaphore in WaitForAllConnections.
        /// </summary>
        readonly TimeSpan _waitForNewNodesDelay = TimeSpan.FromMilliseconds(10);
        readonly TimeSpan _stopMaxWaitTime = TimeSpan.FromSeconds(10);
        readonly TimeSpan _processLoopWaitTime = TimeSpan.FromMilliseconds(10);
        /// <summary>
        /// The host's token cancels the whole strategy, including reads and waits.
        /// _processLoopTokenSource below only ends ProcessLoop.
        /// </summary>
        private CancellationToken CancellationToken => _host.CancellationToken;
        private bool IsCancellationRequested => CancellationToken.IsCancellationRequested;

        /// <summary>
        /// Only Stop cancels this token, so the loop can end without cancelling the host.
        /// </summary>
        private readonly CancellationTokenSource _processLoopTokenSource = new CancellationTokenSource();

        // The maximum amount of specified threads allowed
        private readonly SemaphoreSlim _connectionTokenCountSemaphore;
        /// <summary>
        /// It is set last in Dispose, so the Stop call made inside Dispose still runs.
        /// </summary>
        private bool _disposed;

        /// <summary>
        /// A timeout in ms that waits for the node processing loop to finish "fetching a fitting data blob" from a single node.
        /// If this time is exceeded the processing state for this node will change to failed.
        /// </summary>
        private readonly ushort _waitTimeForEachFittingDataReadMs;

        /// <summary>
        /// The semaphore starts with TotalConnectionTokens free slots, so at most that many
        /// DoConnectAndRead calls run at once. If the configuration is null, a default
        /// NodeProcessorConfiguration supplies the read timeout.
        /// </summary>
        public RSSISortingConnectAndReadStrategy(IAdvertisementProcessorHost host, IScanController scanController, IFittingDataReader fittingDataReader, NodeProcessorConfiguration nodeProcessorConfiguration)
        {
            Logger.Trace("Creating IAdvertisementConnectAndReadNodeStrategy: RSSISortingConnectAndReadStrategy");
            _host = host ?? throw new ArgumentNullException("host");
            _scanController = scanController ?? throw new ArgumentNullException("scanController");
            _fittingDataReader = fittingDataReader ?? throw new ArgumentNullException("fittingDataReader");
            // With zero tokens, WaitAsync in ProcessConnectRequest can only finish by cancellation
            // of the host token.
            _connectionTokenCountSemaphore = new SemaphoreSlim(_fittingDataReader.TotalConnectionTokens);
            _waitTimeForEachFittingDataReadMs = nodeProcessorConfiguration?.WaitTimeForEachFittingDataReadMs ?? new NodeProcessorConfiguration().WaitTimeForEachFittingDataReadMs;
        }

        /// <summary>
        /// Returns true when this call published the node or queued it. Returns false when
        /// disposed, when the node is already queued or being read, when the enqueue fails, or when
        /// a previously read node is unchanged and nothing was published.
        /// </summary>
        public bool ProcessNode(NodeInfo nodeInfo, BleAdvertisementResult bleAdvertisementResult)
        {
            if (_disposed)
            {
                return false;
            }

            // These values are captured before SetAdvertisementResult overwrites them, so the code
            // below can tell what this advertisement changed.
            var previousChangeBitSignal = nodeInfo.ChangeBitSignal;
            var previousIsDiscoverable = nodeInfo.IsDiscoverable;
            var previousPushToDetectCounter = nodeInfo.PushToDetectCounter;

            nodeInfo.SetAdvertisementResult(bleAdvertisementResult);

            // We are currently connecting and reading data: No need to push it to the queue
            Logger.Trace(String.Format("Processing connect and read node, State:{0} - ADDR:{1}", nodeInfo.State, nodeInfo.BleDevice.DeviceId));

            // Check state.
            if (nodeInfo.State == NodeState.WaitForReading || nodeInfo.State == NodeState.Reading)
            {
                if (Logger.IsTraceEnabled)
                {
                    Logger.Trace(string.Format("Device is waiting for reading, or in the process of being read -  ADDR:{0}", nodeInfo.BleDevice.DeviceId));
                }

                // Returning here keeps a node from being queued twice while it waits for, or
                // undergoes, a read.
                return false;
            }

            var hasCreatedOrPublishedNewAdvertisements = false;
            if (nodeInfo.AdvertisementNode != null)
            {
                // The node is rebuilt from the previous node's identifiers. If the dynamic data in
                // this advertisement differs, it is replaced by a new node created by the host,
                // and either way it is published.
                nodeInfo.AdvertisementNode = AdvertisementNode.CreateFromIdentifiers(nodeInfo.AdvertisementNode);

                if (nodeInfo.AdvertisementNode.DynamicDataChanged(bleAdvertisementResult))
                {
                    if (Logger.IsTraceEnabled)
                    {
                        Logger.Trace(string.Format("Advertisement base data changed. Device: {0}", nodeInfo.BleDevice.DeviceId));
                    }
                    nodeInfo.AdvertisementNode = _host.TryCreateAdvertisementNode(bleAdvertisementResult, isKnownNode: false);
                }

                _host.PublishNode(advertisementNode: nodeInfo.AdvertisementNode);
                // The flag stops the push-to-detect branch from publishing the same node a second
                // time.
                hasCreatedOrPublishedNewAdvertisements = true;
            }

            // We have previously connected and read. Check for changes that needs a new read:
            if (nodeInfo.HaveDoneConnectAndRead)
            {
                // Check if the push to detect sign has changed => force push.
                if (nodeInfo.PushToDetectCounter != previousPushToDetectCounter)
                {
                    if (Logger.IsTraceEnabled)
                    {
                        Logger.Trace(string.Format("Push to detect counter has changed from {0} to {1}. Forcing publish now: Device: {2}", previousPushToDetectCounter, nodeInfo.PushToDetectCounter, nodeInfo.BleDevice.DeviceId));
                    }

                    if (!hasCreatedOrPublishedNewAdvertisements)
                    {
                        _host.PublishNode(advertisementNode: nodeInfo.AdvertisementNode);
                        hasCreatedOrPublishedNewAdvertisements = true;
                    }
                }

                // This only logs warnings about mode or name changes and does not affect queuing.
                SanityCheckAdvertisementChanges(nodeInfo, bleAdvertisementResult);

                // Check for changes. If changes detected, we need to re-read.
                if (nodeInfo.ChangeBitSignal == previousChangeBitSignal && nodeInfo.IsDiscoverable == previousIsDiscoverable)
                {
                    if (Logger.IsTraceEnabled)
                    {
                        Logger.Trace(String.Format("Device - Device has done C&R, and both ChangeBitSignal and IsDiscoverable is the same - Device:{0}", nodeInfo.BleDevice.DeviceId));
                    }

                    // Example: the node was read before, ChangeBitSignal was 3 before and after
                    // this advertisement, and IsDiscoverable did not change, so no re-read happens
                    // and only the publish result is returned.
                    return hasCreatedOrPublishedNewAdvertisements;
                }
            }

            // A node in cooldown is not queued. It becomes eligible again on a later advertisement
            // once IsInCoolDownMode is false.
            if (nodeInfo.IsInCoolDownMode)
            {
                Logger.Trace(String.Format("device is awaiting cooldown:{0} - ADDR:{1}", nodeInfo.CoolDownExpiration, nodeInfo.BleDevice.DeviceId));
                return hasCreatedOrPublishedNewAdvertisements;
            }

            // The state is set before Add so later advertisements for this node return early at
            // the state check above.
            nodeInfo.State = NodeState.WaitForReading;
            try
            {
                // Add throws if the host token is cancelled, the queue is disposed or adding is
                // completed. Each case is logged below and returns false.
                _connectQueue.Add(item: nodeInfo,
                    cancellationToken: CancellationToken);
                Logger.Debug(String.Format("Device added to connect and read queue, ADDR:{0}", nodeInfo.BleDevice.DeviceId));
                return true;
            }
            catch (ObjectDisposedException e)
            {
                Logger.Warn(exception: e,
                    message: "Tried to add to the connect processing queue after it was disposed.");
            }
            catch (OperationCanceledException e)
            {
                Logger.Warn(exception: e,
                    message: "Tried to add to the connect processing queue after IAdvertisementConnectAndReadNodeStrategy was stopped.");
            }
            catch (InvalidOperationException e)
            {
                Logger.Warn(exception: e,
                    message: "Tried to add to the connect processing queue after it was closed for adding.");
            }
            return false;
        }

        public void Stop()
        {
            Logger.Debug("RSSISortingConnectAndReadStrategy Stop()");
            if (_disposed)
            {
                return;
            }

            // Only the loop token is cancelled here. The host token is left alone.
            _processLoopTokenSource.Cancel();
            _fittingDataReader.CancelPendingConnects();
            // This blocks the caller for up to _stopMaxWaitTime while running reads give back
            // their connection tokens.
            WaitForAllConnections();
        }

        public void Start()
        {
            CheckNotDisposed();

            // The loop runs as a LongRunning task that is not awaited. If the host token is
            // already cancelled, the task never starts.
            Task.Factory.StartNew(function: ProcessLoop,
                cancellationToken: CancellationToken,
                creationOptions: TaskCreationOptions.LongRunning,
                scheduler: TaskScheduler.Default);

            Logger.Debug("RSSISortingConnectAndReadStrategy Start()");
        }

        /// <summary>
        /// Logs a warning if the mode or the device name has changed compared to the known advertisement node.
        /// </summary>
        /// <param name="nodeInfo"></param>
        /// <param name="bleAdvertisementResult"></param>
        private static void SanityCheckAdvertisementChanges(NodeInfo nodeInfo, BleAdvertisementResult bleAdvertisementResult)
        {
            // Check Mode changed
            if (bleAdvertisementResult.Mode != nodeInfo.AdvertisementNode.Mode)
            {
                Logger.Warn(string.Format("Mode has changed from {0} to {1}! Device: {2}", nodeInfo.AdvertisementNode.Mode, bleAdvertisementResult.Mode, nodeInfo.BleDevice.DeviceId));
            }

            // Check device name changed
            if (bleAdvertisementResult.BleDevice.Name != nodeInfo.AdvertisementNode.BleDevice.Name)
            {
                Logger.Warn(string.Format(
                    "Device Name (Patient Name) has changed from {0} to {1}! Device: {2}",
                    nodeInfo.BleDevice.Name,
                    bleAdvertisementResult.BleDevice.Name,
                    nodeInfo.BleDevice.DeviceId));
            }
        }

        private async Task DoConnectAndRead(NodeInfo nodeInfo, AdvertisementNode advertisementNode)
        {
            var bleDevice = nodeInfo.BleDevice;
            Logger.Debug(String.Format("Need to quick connect and read device at ADDR:{0}", bleDevice.DeviceId));

            try
            {
                if (IsCancellationRequested)
                {
                    return;
                }

                AdvertisementNode updatedAdvertisementNode = null;
                var readDataStopwatch = System.Diagnostics.Stopwatch.StartNew();
                // The reader is called repeatedly until it returns a node that is connectible or
                // has read its data, the host token is cancelled, or
                // _waitTimeForEachFittingDataReadMs passes. Example: a NotConnectible node with
                // DataHasBeenRead false is read again and again. Time is checked only before each
                // call, so a read started just before the deadline can run past it.
                while (!IsCancellationRequested && readDataStopwatch.ElapsedMilliseconds < _waitTimeForEachFittingDataReadMs && (updatedAdvertisementNode == null || (updatedAdvertisementNode.Mode == AdvertisementNodeMode.NotConnectible && !updatedAdvertisementNode.DataHasBeenRead)))
                {
                    updatedAdvertisementNode = await _fittingDataReader.ReadAsync(bleDevice, advertisementNode, CancellationToken).ConfigureAwait(false);
                }

                if (updatedAdvertisementNode == null)
                {
                    Logger.Trace(String.Format("Unable to update node with characteristic data from ADDR:{0}", bleDevice.DeviceId));
                    // A null result counts as a retry. The two states passed in are the failed
                    // states used by IncrementNoOfConnectionRetries.
                    nodeInfo.IncrementNoOfConnectionRetries(NodeState.ConnectAndReadFailed, NodeState.CompleteConnectAndReadFailure);
                }

                // Any non-null node counts as complete, including a NotConnectible, unread node
                // left over when the timeout ends the loop.
                bool connectAndReadCompleted = updatedAdvertisementNode != null;
                advertisementNode = updatedAdvertisementNode;

                if (connectAndReadCompleted)
                {
                    nodeInfo.State = NodeState.ConnectAndReadCompleted;
                    nodeInfo.ResetNoConnectionRetries();
                }
                // On failure HaveDoneConnectAndRead is false and AdvertisementNode is null. The
                // next ProcessNode call then skips both the publish and the change check and
                // queues the node again, unless it is in cooldown.
                nodeInfo.HaveDoneConnectAndRead = connectAndReadCompleted;
                nodeInfo.AdvertisementNode = advertisementNode;

                if (advertisementNode == null)
                {
                    Logger.Warn(String.Format("Failed to read data during Connect and Read of device at ADDR:{0}", bleDevice.DeviceId));
                    return;
                }

                _host.PublishNode(advertisementNode);
                Logger.Info("Found knowNode: " + nodeInfo.BleDevice.DeviceId);
                return;
            }
            catch (Exception e)
            {
                Logger.Warn(exception: e,
                    message: String.Format("There was an error during Connect and Read of device, ADDR:{0} : {1}",
                        bleDevice.DeviceId, e.Message));
                // Any exception, including cancellation from the reader, counts as a retry, just
                // like a null result.
                nodeInfo.IncrementNoOfConnectionRetries(NodeState.ConnectAndReadFailed, NodeState.CompleteConnectAndReadFailure);
            }
            finally
            {
                Logger.Debug(String.Format("ProcessConnectRequest finally. ADDR:{0}", bleDevice.DeviceId));
            }
        }

        private async Task ProcessLoop()
        {
            while (!_processLoopTokenSource.IsCancellationRequested)
            {
                try
                {
                    // Wait for new nodes if the queue is empty
                    if (!_connectQueue.Any())
                    {
                        // An empty queue is polled every 10 ms. Cancelling the host token throws
                        // here, and the catch below handles it.
                        await Task.Delay(_waitForNewNodesDelay, CancellationToken).ConfigureAwait(false);
                        continue;
                    }

                    // Scanning is paused before connecting. If the pause fails, this pass is
                    // skipped and the loop tries again.
                    var supended = await SafeSuspendScan().ConfigureAwait(false);
                    if (!supended)
                    {
                        continue;
                    }

                    try
                    {
                        // GetNodesToProcess returns a finished list, so nodes queued during this
                        // batch wait for the next pass.
                        foreach (var bleAdvertisementResult in GetNodesToProcess())
                        {
                            if (_processLoopTokenSource.IsCancellationRequested)
                            {
                                // This loop is canceled.
                                break;
                            }

                            // Errors are ignored per node so that one failing node does not end
                            // the batch.
                            try
                            {
                                // This returns once a connection token is held and the read has
                                // been started, not when the read ends. Reads therefore overlap,
                                // up to the token count.
                                await ProcessConnectRequest(bleAdvertisementResult).ConfigureAwait(false);
                            }
                            catch
                            {
                            }

                            // Wait a bit before processing the next node.
                            await Task.Delay(_processLoopWaitTime, CancellationToken).ConfigureAwait(false);
                        }

                        if (IsCancellationRequested)
                        {
                            break;
                        }
                    }
                    finally
                    {
                        // Scanning resumes only after the reads have returned their tokens or 10 s
                        // have passed, and only if neither token is cancelled.
                        WaitForAllConnections();
                        if (!IsCancellationRequested && !_processLoopTokenSource.IsCancellationRequested)
                        {
                            await SafeResumeScan().ConfigureAwait(false);
                        }
                    }
                }
                catch (OperationCanceledException)
                {
                    Logger.Trace("Cancellation token flagged on the connect processing queue.");
                }
                catch (ObjectDisposedException e)
                {
                    Logger.Warn(exception: e,
                        message: "Connect processing queue was accessed after it was disposed.");
                    // A disposed queue cannot be used again, so the loop ends instead of retrying.
                    break;
                }
                catch (ArgumentNullException e)
                {
                    // This seems to be thrown by the blocking collection in non-sensical cases, which we have no inclination to fix
                    Logger.Debug(exception: e, message: "Connect processing queue threw a null argument exception.");
                }
                catch (Exception e)
                {
                    Logger.Warn(exception: e, message: "Unexpected error when processing connect queue.");
                }
                finally
                {
                    // This runs after every pass, including the empty-queue delay. With every
                    // token free it returns as soon as the polling task finishes.
                    WaitForAllConnections();
                }
            }
        }

        /// <summary>
        /// Waits until all connection tokens have been released, or until the maximum stop wait time has elapsed.
        /// </summary>
        private void WaitForAllConnections()
        {
            // This delay is the timeout. It uses the host token, so cancelling the host ends the
            // wait early.
            var continueWhenAllConnectionCompleteTask = Task.Delay(_stopMaxWaitTime, CancellationToken);
            var waitTask = Task.Run(() =>
            {
                // CurrentCount below the total means some reads still hold tokens. Example: with 3
                // tokens and two reads running, CurrentCount is 1 and polling continues every 10
                // ms.
                while (_connectionTokenCountSemaphore.CurrentCount < _fittingDataReader.TotalConnectionTokens)
                {
                    Thread.Sleep(_waitForNewNodesDelay);
                }
            }, CancellationToken);

            // Blocks the calling thread until the tokens are all back, the timeout passes or
            // cancellation occurs, whichever comes first.
            Task.WaitAny(new Task[] { waitTask, continueWhenAllConnectionCompleteTask });
        }

        private async Task ProcessConnectRequest(NodeInfo nodeInfo)
        {
            if (IsCancellationRequested)
            {
                return;
            }

            // The node is built from the latest advertisement stored on the NodeInfo. If the host
            // returns null, the node is marked failed and no read starts.
            var advertisementNode = _host.TryCreateAdvertisementNode(nodeInfo.AdvertisementResult, isKnownNode: false);
            if (advertisementNode == null)
            {
                nodeInfo.State = NodeState.ConnectAndReadFailed;
                return;
            }
#pragma warning disable 4014
            // The node is published before the read, and DoConnectAndRead publishes the updated
            // node afterwards.
            _host.PublishNode(advertisementNode);
#pragma warning restore 4014
            nodeInfo.State = NodeState.Reading;

            if (IsCancellationRequested)
            {
                return;
            }

            // A connection token is taken here, and the body of Task.Run takes ownership of it,
            // releasing it in its finally block when the read ends.
            await _connectionTokenCountSemaphore.WaitAsync(CancellationToken).ConfigureAwait(continueOnCapturedContext: false);
            try
            {
#pragma warning disable 4014
                // This is not awaited, so ProcessConnectRequest returns while the read runs in the
                // background.
                Task.Run(function: async () =>
                {
                    try
                    {
#pragma warning restore 4014

                        await DoConnectAndRead(nodeInfo: nodeInfo,
                            advertisementNode: advertisementNode).ConfigureAwait(continueOnCapturedContext: false);
                    }
                    catch (Exception e)
                    {
                        Logger.Warn(exception: e,
                            message: "Unexpected error when processing connect request.");
                    }
                    finally
                    {
                        _connectionTokenCountSemaphore.SafeRelease();
                    }
                }, cancellationToken: CancellationToken);
            }
            catch
            {
                // If Task.Run throws when called, the body never runs, so the token is released
                // here instead.
                _connectionTokenCountSemaphore.SafeRelease();
            }
        }

        /// <summary>
        /// Blocks until at least one node is queued, then takes nodes until the queue is seen
        /// empty. Example: with three nodes queued, all three are taken and the loop stops after
        /// the third. It also stops once adding is completed.
        /// </summary>
        private IEnumerable<NodeInfo> GetNodesToProcess()
        {
            var result = new List<NodeInfo>();
            foreach (var item in _connectQueue.GetConsumingEnumerable())
            {
                result.Add(item);

                // Check for more items without blocking:
                if (!_connectQueue.Any())
                {
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// Errors are only logged, so a failed resume does not end ProcessLoop.
        /// </summary>
        private async Task SafeResumeScan()
        {
            try
            {
                await _scanController.RequestResumeScan().ConfigureAwait(continueOnCapturedContext: false);
            }
            catch (Exception e)
            {
                Logger.Error(e,
                    $"DoConnectAndReadTask error: {e.Message}");
            }
        }

        /// <summary>
        /// Returns false on any error so that ProcessLoop skips the batch and leaves the nodes
        /// queued.
        /// </summary>
        private async Task<bool> SafeSuspendScan()
        {
            try
            {
                await _scanController.SuspendScan().ConfigureAwait(continueOnCapturedContext: false);
                return true;
            }
            catch (Exception e)
            {
                Logger.Error(e,
                    $"Error while suspending scan: {e.Message}");
                return false;
            }
        }

        private void CheckNotDisposed()
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(nameof(StandardConnectAndReadStrategy));
            }
        }

        /// <summary>
        /// Stop runs first, while the token source it cancels is still undisposed. Completing the
        /// queue afterwards makes later adds fail, and ProcessNode handles that failure.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!disposing || _disposed)
            {
                return;
            }

            Logger.Debug("RSSISortingConnectAndReadStrategy Dispose");
            Stop();
            _processLoopTokenSource.Dispose();
            _connectQueue.SafeCompleteAdding();
            _disposed = true;
        }

        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
    }
}
