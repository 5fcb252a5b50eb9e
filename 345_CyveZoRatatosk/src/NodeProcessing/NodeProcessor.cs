/*
 * Turns each incoming advertisement into a single tracked FittingNetworkNode and hands it to the
 * publisher. For each advertisement it looks up an existing node in the repository, or creates and
 * stores a new one. It copies the advertisement's fields onto that node and then asks the
 * publisher to publish it. All of this runs under a lock for that BLE device id, so two
 * advertisements from the same device are processed one after the other.
 */
using CyveZo.Ratatosk.Communication;
using CyveZo.Ratatosk.Communication.Advertisement.Model;
using CyveZo.XPlatform.Logging;

using System;
using System.Collections.Concurrent;

namespace CyveZo.Ratatosk.NodeProcessing
{
    internal sealed class NodeProcessor
    {
        #region Instance Fields
        private readonly NodePublisher _nodePublisher;
        private readonly ILogger _logger;
        private readonly NodeUpdater _nodeUpdater;
        private readonly NodeRepository _nodeRepository;

        /// <summary>
        /// One lock object per BLE device id. Entries are only added, never removed, so the
        /// dictionary grows with each distinct device seen.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, object> _locks = new ConcurrentDictionary<Guid, object>();
        #endregion Instance Fields

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="NodeProcessor"/> class.
        /// </summary>
        /// <param name="nodePublisher">The publisher to call when a node is ready.</param>
        /// <param name="logger">The logger to use.</param>
        /// <exception cref="ArgumentNullException">nodePublisher</exception>
        public NodeProcessor(NodePublisher nodePublisher, ILogger logger)
        {
            _logger = logger ?? new NullLogger();
            _nodeUpdater = new NodeUpdater(_logger);
            _nodeRepository = new NodeRepository(_logger);
            _nodePublisher = nodePublisher ?? throw new ArgumentNullException(nameof(nodePublisher));
        }
        #endregion Constructors

        #region Instance Methods
        /// <summary>
        /// Processes the node.
        /// </summary>
        /// <param name="advertisementNode">The node to process.</param>
        public void ProcessNode(AdvertisementNode advertisementNode)
        {
            _logger.Info("NodeProcessed.ProcessNode called");
            // GetOrAdd hands every caller the same stored object for a given device id. This keeps
            // lookup, update and insert atomic per device while different devices proceed in
            // parallel.
            lock (_locks.GetOrAdd(advertisementNode.BleDevice.DeviceId, new object()))
            {
                FittingNetworkNode nodeToPublish = _nodeRepository.TryGet(advertisementNode);
                if (nodeToPublish != null)
                {
                    _ = _nodeUpdater.UpdateFromAdvertisementNode(nodeToPublish, advertisementNode);
                }
                else
                {
                    nodeToPublish = new FittingNetworkNode();
                    // The node is updated before AddNode, because AddNode needs a unique
                    // identifier that only the update sets; a blank node would be rejected.
                    _ = _nodeUpdater.UpdateFromAdvertisementNode(nodeToPublish, advertisementNode);
                    _ = _nodeRepository.AddNode(nodeToPublish);
                    _logger.Info($"[NodeProcessor] FittingNetworkNode for {advertisementNode.BleDevice.DeviceId} created and added");
                }

                // Publishing runs for both found and new nodes. The publisher decides whether this
                // call actually raises an event.
                _nodePublisher.Publish(nodeToPublish);
            }
        }
        #endregion Instance Methods
    }
}
