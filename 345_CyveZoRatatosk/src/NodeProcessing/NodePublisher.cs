using CyveZo.Ratatosk.Communication;
using CyveZo.Ratatosk.NodePublishing;
using CyveZo.XPlatform.Logging;

using System;
using System.Linq;

namespace CyveZo.Ratatosk.NodeProcessing
{
    internal sealed class NodePublisher
    {
        #region Instance Fields
        private readonly NodePublishingMode _mode;
        private readonly ILogger _logger;
        private readonly PublishingRules _rules;
        #endregion Instance Fields

        #region Events
        /// <summary>
        /// Occurs when publishing a node has been invokes
        /// </summary>
        public event EventHandler<NodePublishEventArgs> OnPublishNode;
        #endregion Events

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="NodePublisher"/> class that will use the specified mode and logger. 
        /// </summary>
        /// <param name="mode">The publishing mode.</param>
        /// <param name="rules">The optional publishing rules.</param>
        /// <param name="logger">The logger to use. If no logging is desired, delete parameter.</param>
        public NodePublisher(NodePublishingMode mode, PublishingRules rules = null, ILogger logger = null)
        {
            _mode = mode;
            _logger = logger ?? new NullLogger();
            _rules = rules ?? new PublishingRules(_logger);
        }

        #endregion Constructors

        #region Instance Methods
        /// <summary>
        /// Requests that the specifed node to be published.
        /// The node will be published if the node matches the configured <see cref="NodePublishingMode"/> and <see cref="PublishingRules"/> and has not already been published. 
        /// </summary>
        /// <param name="node">The node to publish.</param>
        public void Publish(FittingNetworkNode node)
        {
            // The checks run in a fixed order: empty, then rules, then completeness, then already
            // published. IsPublished is set only after all the earlier checks pass, so an
            // incomplete node can still be published by a later advertisement.
            if (IsEmptyNode(node))
            {
                _logger.Trace("[NodePublisher] Node " + node.GetIdentifier() + " is empty, not publishing");
                return;
            }

            if (! _rules.MatchRules(node))
            {
                _logger.Debug("[NodePublisher] Node processed, but rules did not match, ignore");
                return;
            }

            if (_mode == NodePublishingMode.Complete && ! NodeIsComplete(node))
            {
                _logger.Debug("[NodePublisher] Processor configured for Complete mode, but Node did not contain complete information. Node: " + node.GetIdentifier());
                return;
            }

            if (! UpdatePublishedState(node))
            {
                return;
            }

            _logger.Info($"[NodePublisher] Publishing Node {{SerialNumber: {node.SerialNumber}, DeviceIdentity{node.DeviceIdentity}, BleDeviceId {node.Identifier}, DeviceId {node.DeviceId?.ToHexString()} }}");

            try
            {
                // Any exception from a handler is logged and swallowed. The node stays marked as
                // published, so it is not announced again.
                this.OnPublishNode?.Invoke(this.OnPublishNode, new NodePublishEventArgs(node));
            }
            catch (Exception e)
            {
                _logger.Error(e,"[NodePublisher] Error publishing Node '" + e.Message + "'. Node: " + node.GetIdentifier());
            }
        }

        /// <summary>
        /// A node counts as empty only when it has no usable serial number, no device id and no
        /// identity.
        /// </summary>
        private static bool IsEmptyNode(FittingNetworkNode node)
        {
            return !node.HasValidSerialNumber() && node.DeviceId.IsNullOrEmpty() && node.DeviceIdentity == null;
        }

        private static bool NodeIsComplete(FittingNetworkNode node)
        {
            // Hdi nodes need a non-empty DeviceId, and all other modes need a SerialNumber. Both
            // cases also require a BleIdentifier.
            bool hasSerialNumber = node.SerialNumber != null && node.BleIdentifier != null;
            bool hasDeviceId = node.DeviceId?.Any() == true && node.BleIdentifier != null;

            return node.Mode == FittingNetworkNodeMode.Hdi ? hasDeviceId : hasSerialNumber;
        }

        private bool UpdatePublishedState(FittingNetworkNode node)
        {
            if (!node.IsPublished)
            {
                node.IsPublished = true;
                return true;
            }
            else
            {
                _logger.Debug("[NodePublisher] Node processed, but already published, ignore: " + node.GetIdentifier());
                return false;
            }
        }
        #endregion
    }

    /// <summary>
    /// EventArgs with <see cref="FittingNetworkNode"/> as a member.
    /// </summary>
    internal sealed class NodePublishEventArgs : EventArgs
    {
        #region Public Properties
        /// <summary>
        /// Gets the node this instance relates to.
        /// </summary>
        public FittingNetworkNode Node { get; }
        #endregion Public Properties

        #region Constructors
        public NodePublishEventArgs(FittingNetworkNode node)
        {
            Node = node;
        }
        #endregion Constructors

        #region Public methods
        public override string ToString()
        {
            return $"{nameof(Node)}: {Node}";
        }
        #endregion
    }
}
