/*
 * Fluent builder for detection settings: the constructor fixes the duration and sets the device
 * type to All, and each With method changes this same instance and returns it for chaining.
 * Because the object is mutable, later calls affect every holder of a shared instance.
 */
using System;
using System.Collections.Generic;
using CyveZo.Ratatosk.NodePublishing;

namespace CyveZo.Ratatosk.Communication
{
    public sealed class WirelessSessionDetectionOptions
    {
        public TimeSpan Duration { get; private set; }
        public DetectionDeviceType DetectionDeviceType { get; private set; }
        /// <summary>
        /// Stays null until WithPrimedNodes is called; that method turns a null argument into an
        /// empty array.
        /// </summary>
        public IEnumerable<FittingNetworkNode> PrimedNodes { get; private set; }
        /// <summary>
        /// Keeps the enum's default value unless WithNodePublishingMode sets it.
        /// </summary>
        public NodePublishingMode NodePublishingMode { get; private set; }

        /// <summary>
        /// The default predicate accepts every node.
        /// </summary>
        public Predicate<FittingNetworkNode> NodePredicate { get; private set; } = _ => true;

        public WirelessSessionDetectionOptions(TimeSpan duration)
        {
            Duration = duration;
            DetectionDeviceType = DetectionDeviceType.All;
        }

        public WirelessSessionDetectionOptions WithDeviceDetectionType(DetectionDeviceType detectionDeviceType)
        {
            DetectionDeviceType = detectionDeviceType;

            return this;
        }

        public WirelessSessionDetectionOptions WithNodePublishingMode(NodePublishingMode nodePublishingMode)
        {
            NodePublishingMode = nodePublishingMode;

            return this;
        }

        public WirelessSessionDetectionOptions WithPrimedNodes(IEnumerable<FittingNetworkNode> primedNodes)
        {
            PrimedNodes = primedNodes ?? Array.Empty<FittingNetworkNode>();

            return this;
        }

        public WirelessSessionDetectionOptions WithNodePredicate(Predicate<FittingNetworkNode> nodePredicate)
        {
            // Unlike WithPrimedNodes, the argument is stored exactly as given and replaces the
            // accept-all default.
            NodePredicate = nodePredicate;

            return this;
        }
    }
}
