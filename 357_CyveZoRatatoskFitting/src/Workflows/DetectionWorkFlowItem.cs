using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using CyveZo.Ratatosk.Communication;
using CyveZo.Ratatosk.Fittingt.Workflows;
using CyveZo.Ratatosk.Product;
using CyveZo.Ratatosk.Extensions;
using CyveZo.Ratatosk.NodeProcessing;
using CyveZo.Ratatosk.NodePublishing;
using CyveZo.XPlatform.Ble.Contracts;

namespace CyveZo.Ratatosk.Fitting.Workflows
{
    internal abstract class DetectionWorkFlowItem : WorkFlowItem
    {
        protected ConcurrentBag<FittingNetworkNode> DiscoveredNodes;

        /// <summary>
        /// The <see cref="FittingNetworkNode"/> nodes to look for.
        /// </summary>
        public List<FittingNetworkNode> NodesToLookFor { get; set; }
        /// <summary>
        /// Specifies the Protocols to detect hearing-instruments on.
        /// The property supports multiple Protocols specified.
        /// </summary>
        public Protocols DetectionProtocols { get; set; }

        /// <summary>
        /// Specify if hi-devices, cradles or other interfaces connected to a PC should be detected.
        /// </summary>
        public DetectionDeviceType DetectionDeviceType { get; set; }

        /// <summary>
        /// Should the wired detection preserve the state of the hearing-instrument. This setting
        /// means that the Initialization (STO->Gap-State, AID_state = AID_SWITCH_TO_FIT) will
        /// not be executed on the hearing-instrument.
        /// </summary>
        public bool PreserveStateDuringWiredDetection { get; set; }


        /// <summary>
        /// Specifies whether Model identification should be executed after a node has been discovered.
        /// </summary>
        public bool ReadDeviceModel { get; set; }

        /// <summary>
        /// True when detection should end as soon as every entry in NodesToLookFor has been found.
        /// </summary>
        protected bool StopWhenAllNodesFound => FittingSession.Options.DoStopDetectionWhenAllNodesFound;

        protected bool ExactDetect => FittingSession.Options.ExactDetect;

        /// <summary>
        /// Defines the purpose of this detection. 
        /// </summary>
        public NodePublishingMode NodePublishingMode { get; set; }

        /// <summary>
        /// Defines the rules for when to publish the found node. The rules are RuleType AND PropertyValue.
        /// When the set of rules is empty, discovered nodes of type NodePublishingMode are published directly (backwards compatibility)
        /// </summary>
        public PublishingRules PublishingRules { get; set; }

        /// <summary>
        /// The BleDetectionWorkFlowItem has an optional duration.
        /// </summary>
        protected int BleFastScanningDuration
        {
            // Zero means not configured and falls back to 10 as the default duration.
            get
            {
                var duration = FittingSession.Options.BleFastScanningDuration;
                return duration == 0 ? 10 : duration;
            }
        }

        /// <summary>
        /// Defaults: 20 second duration, every protocol, hearing instruments only, and the wired
        /// initialisation step is performed.
        /// </summary>
        public DetectionWorkFlowItem(FittingSession session)
            : base(session)
        {
            DiscoveredNodes = new ConcurrentBag<FittingNetworkNode>();
            NodesToLookFor = new List<FittingNetworkNode>();
            Duration = TimeSpan.FromSeconds(20);
            DetectionProtocols = Protocols.All;
            DetectionDeviceType = DetectionDeviceType.HearingInstrument;
            PreserveStateDuringWiredDetection = false;
        }



        /// <summary>
        /// Returns a snapshot, so callers can enumerate it while discovery keeps adding nodes.
        /// </summary>
        public IEnumerable<FittingNetworkNode> GetDiscoveredNodes()
        {
            return DiscoveredNodes.ToArray();
        }
    }
}
