/*
 * Turns an asynchronous advertisement node processor into a blocking per-device call. Process
 * hands a device's advertisement data to the inner processor, then waits on a per-device
 * SynchronizedNode. OnNodeProcessed signals that entry when the processor raises NodeProcessed for
 * the same device id. Both methods do their dictionary lookup under _deviceProcessLock, so an
 * entry exists before any signal for it is delivered. A signalled node stays cached and is
 * returned at once on later calls for that device id. Entries are removed only by Dispose, and
 * only when this instance created the inner processor.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using NLog;
using CyveZo.Ratatosk.Communication.Advertisement;
using CyveZo.Ratatosk.Communication.Advertisement.Container;
using CyveZo.Ratatosk.Communication.Advertisement.Model;
using CyveZo.Ratatosk.Communication.Advertisement.AD;
using CyveZo.Ratatosk.Communication.Cpd.Advertisement.CpdImplementations;
using CyveZo.Ratatosk.Communication.Cpd.Ble;
using CyveZo.Ratatosk.Extensions;
using CyveZo.XPlatform.Ble.Contracts;

namespace CyveZo.Ratatosk.Communication.Cpd.Advertisement
{
    internal sealed class SynchronizedAdvertisementNodeProcessor : ISynchronizedAdvertisementNodeProcessor
    {
        private static readonly Logger Logger = LogManager.GetLogger("CyveZo.Ratatosk.Communication.Cpd");

        private readonly IAdvertisementNodeProcessor _advertisementNodeProcessor;
        private readonly ConcurrentDictionary<Guid, SynchronizedNode> _synchronizedNodes;
        private readonly object _deviceProcessLock;
        /// <summary>
        /// True only through the constructor that builds the inner processor; Dispose then disposes
        /// that processor together with the wait handles.
        /// </summary>
        private readonly bool _ownsNodeProcessor;
        /// <summary>
        /// When false, nodes failing IsCompleteNode are dropped, and the waiter keeps waiting for a
        /// complete node or its timeout.
        /// </summary>
        private readonly bool _supportPartialNodeProcessing;
        private bool _disposed;

        public SynchronizedAdvertisementNodeProcessor(IAdvertisementNodeProcessor advertisementNodeProcessor, bool supportPartialNodePublishing)
        {
            _advertisementNodeProcessor = advertisementNodeProcessor;
            _synchronizedNodes = new ConcurrentDictionary<Guid, SynchronizedNode>();
            _deviceProcessLock = new object();
            _supportPartialNodeProcessing = supportPartialNodePublishing;

            // Subscribing before Start ensures no NodeProcessed event raised after processing
            // begins is missed.
            _advertisementNodeProcessor.NodeProcessed += OnNodeProcessed;
            _advertisementNodeProcessor.Start();
        }

        public SynchronizedAdvertisementNodeProcessor(AdvertisementNodeContainer advertisementNodeContainer, NodeProcessorConfiguration nodeProcessorConfiguration, bool supportPartialNodePublishing) : this(new AdvertisementNodeProcessor(advertisementNodeContainer, nodeProcessorConfiguration), supportPartialNodePublishing)
        {
            _ownsNodeProcessor = true;
        }

        public AdvertisementNode Process(IBleDevice device, TimeSpan timeout)
        {
            if (device == null) throw new ArgumentNullException(nameof(device));
            if (_disposed) throw new ObjectDisposedException($"{nameof(SynchronizedAdvertisementNodeProcessor)} instance already disposed");

            SynchronizedNode synchronizedNode;
            lock (_deviceProcessLock)
            {
                // The entry is created under the lock before the inner processor is called, so
                // OnNodeProcessed finds it when the node arrives.
                synchronizedNode = _synchronizedNodes.GetOrAdd(device.DeviceId, _ => new SynchronizedNode());

                if (synchronizedNode.Node != null)
                {
                    Logger.Trace($"Returning cached advertisement node for device: {device.DeviceId}({device.Name}) - {synchronizedNode.Node.SerialNumber}");
                    return synchronizedNode.Node; // Already have node - just return without waiting
                }
            }

            var nibDevice = (device as CpdBleDevice)?.NibelungBleDevice;
            if (nibDevice == null) throw new InvalidOperationException($"{nameof(IBleDevice)} must be of type {typeof(CpdBleDevice)}");

            // Wrap platform AD data object in an ad store
            IAdStore adStore = new CpdAdStoreWrapper().CreateAdStoreWrapper(nibDevice, null);

            // Process the advertisement
            var accepted = _advertisementNodeProcessor.Process(device, adStore);

            // A rejected advertisement is not waited for. The entry's Node is returned as it
            // stands, which is null unless a signal arrived after the check above.
            if (!accepted)
            {
                Logger.Trace($"Device rejected, address:{nibDevice.Address} {device.DeviceId} ({device.Name})");
                return synchronizedNode.Node;
            }

            // Wait for node to be returned or timeout
            var node = synchronizedNode.GetWait(timeout);

            if (node == null)
            {
                Logger.Warn($"Timed out waiting for {nibDevice.Address} {device.DeviceId} ({device.Name}) to be processed");
            }

            Logger.Trace($"Returning advertisement node for device: {device.DeviceId}({device.Name}) - {node?.SerialNumber ?? "N/A"}");

            return node;
        }

        private void OnNodeProcessed(object sender, NodeProcessedEventArgs e)
        {
            Logger.Trace($"OnNodeProcessed on - {e.Node.BleDevice.DeviceId} -- {e.Node.SerialNumber}");

            if (_disposed) return;

            lock (_deviceProcessLock)
            {
                if (_synchronizedNodes.TryGetValue(e.Node.BleDevice.DeviceId, out var synchronizedNode))
                {
                    // An incomplete node arriving without partial support is ignored, and the
                    // waiter is not woken.
                    if (!_supportPartialNodeProcessing && !IsCompleteNode(e.Node))
                    {
                        return;
                    }
                        
                    Logger.Trace($"Signaling node for device: {e.Node.BleDevice.DeviceId}({e.Node.BleDevice.Name})");
                    synchronizedNode.Signal(e.Node);
                }
                else
                {
                    Logger.Warn($"Receiving node processing event for device we are not waiting for: {e.Node.BleDevice.DeviceId} ({e.Node.BleDevice.Name})");
                }
            }
        }

        /// <summary>
        /// A Random-mode node is complete with a non-empty DeviceId and a BleIdentifier; any other
        /// mode needs a non-null SerialNumber and a BleIdentifier. For example, a Random node with
        /// an empty DeviceId is incomplete even if it has a serial number.
        /// </summary>
        private static bool IsCompleteNode(AdvertisementNode advNode)
        {
            return advNode.Mode == AdvertisementNodeMode.Random
                ? advNode.DeviceId != null && advNode.DeviceId.Any() && advNode.BleIdentifier.HasValue
                : advNode.SerialNumber != null && advNode.BleIdentifier.HasValue;
        }

        public void Dispose()
        {
            Logger.Trace("Disposing SynchronizedAdvertisementNodeProcessor");
            _advertisementNodeProcessor.NodeProcessed -= OnNodeProcessed;

            // A processor passed in by the caller is left running and the entries are kept; only
            // the subscription above is removed.
            if (_ownsNodeProcessor)
            {
                _advertisementNodeProcessor.Dispose();

                foreach (var node in _synchronizedNodes.Values)
                {
                    node.Dispose();
                }

                _synchronizedNodes.Clear();
            }

            _disposed = true;
        }

        private sealed class SynchronizedNode : IDisposable
        {
            public AdvertisementNode Node { get; private set; }

            public AdvertisementNode GetWait(TimeSpan timeout)
            {
                // The event is manual-reset and nothing resets it, so once signalled, every later
                // GetWait returns at once with the cached node.
                _resetEvent.SafeWaitOne(timeout);

                return Node;
            }

            public void Signal(AdvertisementNode node)
            {
                Logger.Trace($"Signal called on {nameof(SynchronizedNode)} {node.SerialNumber},{node.BleDevice.DeviceId}");

                // Node is stored before the event is set, so a woken waiter reads the new value.
                Node = node;
                
                _resetEvent.SafeSet();
            }

            private readonly System.Threading.ManualResetEvent _resetEvent = new System.Threading.ManualResetEvent(false);

            public void Dispose()
            {
                _resetEvent?.Dispose();
            }
        }
    }
}
