/*
 * Turns each advertisement directly into an AdvertisementNode and publishes it to the host,
 * without connecting. For advertisements that are non-connectible or marked not discoverable, the
 * host's primed-device lookup supplies the device and identity, or the whole node when none could
 * be created. Start and Stop only log. Disposal just sets a flag that makes ProcessNode return
 * false and Start throw.
 */
using System;
using NLog;
using CyveZo.Ratatosk.Communication.Advertisement.BLE;
using CyveZo.Ratatosk.Communication.Advertisement.Model;

namespace CyveZo.Ratatosk.Communication.Advertisement.Strategies.Standard
{
    internal class StandardLegacyStrategy : IAdvertisementLegacyNodeStrategy
    {
        private readonly IAdvertisementProcessorHost _host;
        private bool _disposed;
        private static readonly Logger Logger = LogManager.GetLogger("CyveZo.Ratatosk.Communication.Advertisement");

        public StandardLegacyStrategy(IAdvertisementProcessorHost host)
        {
            _host = host ?? throw new ArgumentNullException(nameof(host));
        }

        public bool ProcessNode(NodeInfo nodeInfo, BleAdvertisementResult bleAdvertisementResult)
        {
            if (_disposed)
            {
                return false;
            }

            Logger.Trace($"Processing non connect and read node, State:{nodeInfo.State} - ADDR:{nodeInfo.BleDevice.DeviceId}");

            nodeInfo.SetAdvertisementResult(bleAdvertisementResult);
            // Discovered remains the state when no node can be produced; it becomes
            // ProcessingCompletedSuccessfully only below.
            nodeInfo.State = NodeState.Discovered;
            // May return null, and that counts as failure only after the primed-device lookup has
            // had its chance.
            var newNode = _host.TryCreateAdvertisementNode(bleAdvertisementResult, false);

            // IsNotBleDiscoverable is compared with true, so only an explicit true takes this
            // path.
            if (bleAdvertisementResult.Mode == AdvertisementNodeMode.NotConnectible ||
                bleAdvertisementResult.IsNotBleDiscoverable == true)
            {
                Logger.Trace($"Non-connectible device, ADDR:{nodeInfo.BleDevice.DeviceId}");
                var primedNode = _host.TryToResolveAsPrimedDevice(nodeInfo.BleDevice);

                if (primedNode != null)
                {
                    Logger.Trace($"Resolved node from prime list, ADDR:{nodeInfo.BleDevice.DeviceId}");
                    // The new node keeps its advertisement data but takes the primed device and
                    // identity.
                    if (newNode != null)
                    {
                        newNode.BleDevice = primedNode.BleDevice;
                        newNode.DeviceIdentity = primedNode.DeviceIdentity;
                    }

                    if (newNode == null)
                    {
                        newNode = primedNode;
                    }

                    // Retries are reset only when the primed lookup finds a node.
                    nodeInfo.ResetNoConnectionRetries();
                }
            }

            if (newNode != null)
            {
                // The node comes from the advertisement or from the primed list, and either way it
                // is stored and published.
                nodeInfo.State = NodeState.ProcessingCompletedSuccessfully;
                nodeInfo.AdvertisementNode = newNode;
                _host.PublishNode(newNode);
                return true;
            }

            Logger.Trace($"Not able to create AdvertisementNode from non connect and read node, ADDR:{nodeInfo.BleDevice.DeviceId}");
            return false;
        }


        public void Start()
        {
            CheckNotDisposed();
            Logger.Debug("StandardLegacyStrategy Start()");
        }

        public void Stop()
        {
            Logger.Debug("StandardLegacyStrategy Stop()");
        }

        private void CheckNotDisposed()
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(nameof(StandardLegacyStrategy));
            }
        }

        #region IDisposable Members

        /// <summary>
        /// Returns early when called with false or a second time; the flag is the only state to
        /// change.
        /// </summary>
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

            Logger.Debug("StandardLegacyStrategy Dispose");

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
