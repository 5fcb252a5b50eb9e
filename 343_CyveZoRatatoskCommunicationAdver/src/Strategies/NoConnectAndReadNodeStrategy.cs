/*
 * Strategy that publishes a node straight from its advertisement without connecting to the device;
 * Start, Stop and Dispose do nothing.
 */
using NLog;
using CyveZo.Ratatosk.Communication.Advertisement.Strategies;

namespace CyveZo.Ratatosk.Communication.Advertisement.Strategies
{
    internal sealed class NoConnectAndReadNodeStrategy : IAdvertisementConnectAndReadNodeStrategy
    {
        private IAdvertisementProcessorHost _host;
        private readonly Logger _logger;
        
        public NoConnectAndReadNodeStrategy(IAdvertisementProcessorHost host)
        {
            _host = host;
            _logger = LogManager.GetLogger("CyveZo.Ratatosk.Communication.Advertisement");
        }

        public void Start()
        {
        }

        public void Stop()
        {
        }

        public bool ProcessNode(NodeInfo nodeInfo, Ratatosk.Communication.Advertisement.BLE.BleAdvertisementResult bleAdvertisementResult)
        {
            _logger.Trace($"Processing connect and read node, State:{nodeInfo.State} - Device:{nodeInfo.BleDevice.DeviceId}");
            // The NodeInfo is updated before the node is created, so it keeps the new result even
            // when false is returned.
            nodeInfo.SetAdvertisementResult(bleAdvertisementResult);
            var node = _host.TryCreateAdvertisementNode(bleAdvertisementResult, false);
            if (node == null)
                return false;

            // The identity stored on the NodeInfo is copied to the new node before the node is
            // stored and published through the host.
            node.DeviceIdentity = nodeInfo.DeviceIdentity;
            nodeInfo.AdvertisementNode = node;
            _host.PublishNode(node);
            return true;
        }

        public void Dispose()
        {
        }
    }
}
