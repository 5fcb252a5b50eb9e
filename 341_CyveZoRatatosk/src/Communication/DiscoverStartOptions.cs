/*
 * Holds the settings for a network discovery as a chainable builder, for example new
 * DiscoverStartOptions(TimeSpan.FromSeconds(5)).WithDetectionBleIncluded().WithExactDetect(true).
 * Every With method except WithOptions clones the current instance, changes one setting on the
 * copy and returns it, leaving the original untouched. WithOptions instead returns a copy of its
 * argument. The setters are private, so only the constructor, Clone and these methods can change a
 * value. ToString renders most of the settings for logging.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CyveZo.Ratatosk.Communication
{
    /// <summary>
    /// Options for the CommunicationDevice.StartNetworkDiscovery method
    /// </summary>
    public class DiscoverStartOptions
    {
        public TimeSpan Duration { get; private set; }
        public IEnumerable<FittingNetworkNode> PrimedNodes { get; private set; }
        public Protocols DetectionProtocols { get; private set; }
        public DetectionDeviceType DetectionDeviceType { get; private set; }
        public bool ExactDetect { get; private set; }
        public bool ReadDeviceModel { get; private set; }
        /// <summary>
        /// This is a uint tuple, hence the CLSCompliant(false) mark. The constructor never sets it,
        /// so it starts as (0, 0).
        /// </summary>
        [CLSCompliant(false)]
        public (uint left, uint right) NumberOfAvailableConnections { get; private set; }
        public NodePublishing.NodePublishingMode NodePublishingMode { get; private set; }
        public NodeProcessing.PublishingRules NodePublishingRules { get; private set; }


        /// <summary>
        /// Only the duration is required. PrimedNodes starts empty, the protocols start at the
        /// default detection set and the device type at HearingInstrument. The flags and the
        /// publishing settings keep their type defaults.
        /// </summary>
        public DiscoverStartOptions(TimeSpan duration)
        {
            Duration = duration;
            PrimedNodes = Array.Empty<FittingNetworkNode>();
            DetectionProtocols = Protocols.DetectionDefaultDetectionProtocols;
            DetectionDeviceType = DetectionDeviceType.HearingInstrument;
        }

        /// <summary>
        /// The current instance plays no part here. The result is a fresh copy of the given
        /// options, and null throws ArgumentNullException.
        /// </summary>
        public DiscoverStartOptions WithOptions(DiscoverStartOptions options)
        {
            if (options == null) throw new ArgumentNullException(nameof(options));

            return options.Clone();
        }

        /// <summary>
        /// The value is converted as milliseconds, so 2500 becomes a TimeSpan of 2.5 seconds.
        /// </summary>
        public DiscoverStartOptions WithDuration(long durationInMilliSeconds)
        {
            var result = Clone();
            result.Duration = TimeSpan.FromMilliseconds(durationInMilliSeconds);

            return result;
        }

        public DiscoverStartOptions WithDuration(TimeSpan duration)
        {
            var result = Clone();
            result.Duration = duration;

            return result;
        }

        public DiscoverStartOptions WithPrimedNodes(IEnumerable<FittingNetworkNode> primedNodes)
        {
            var result = Clone();
            // Null is replaced by an empty array so that Clone and ToString can always enumerate
            // PrimedNodes. The caller's sequence is stored as given until the next Clone copies it
            // into an array.
            result.PrimedNodes = primedNodes ?? Array.Empty<FittingNetworkNode>();

            return result;
        }

        public DiscoverStartOptions WithDetectionProtocols(Protocols detectionProtocols)
        {
            // This is a flag test, so any value that has the Proximity bit set is rejected, even
            // when it is combined with other protocols. The exception is thrown before any copy is
            // made.
            if ((detectionProtocols & Protocols.Proximity) != 0)
            {
                throw new NotSupportedException("Proximity not supported");
            }

            var result = Clone();
            result.DetectionProtocols = detectionProtocols;

            return result;
        }

        public DiscoverStartOptions WithDetectionAllTypes()
        {
            var result = Clone();
            result.DetectionProtocols = Protocols.DetectionDefaultDetectionProtocols;

            return result;
        }

        public DiscoverStartOptions WithDetectionBleIncluded()
        {
            var result = Clone();
            // A bitwise OR adds Ble and keeps every protocol that is already selected.
            result.DetectionProtocols = result.DetectionProtocols | Protocols.Ble;

            return result;
        }

        public DiscoverStartOptions WithDetectionBleOnly()
        {
            var result = Clone();
            result.DetectionProtocols = Protocols.Ble;

            return result;
        }

        public DiscoverStartOptions WithoutDetectionBle()
        {
            var result = Clone();
            // AND with the complement clears only the Ble bit. The other protocols stay as they
            // were.
            result.DetectionProtocols = result.DetectionProtocols & ~Protocols.Ble;

            return result;
        }

        public DiscoverStartOptions WithExactDetect(bool exactDetect)
        {
            var result = Clone();
            result.ExactDetect = exactDetect;

            return result;
        }

        public DiscoverStartOptions WithReadDeviceModel(bool readDeviceModel)
        {
            var result = Clone();
            result.ReadDeviceModel = readDeviceModel;

            return result;
        }

        public DiscoverStartOptions WithDetectionDeviceType(DetectionDeviceType detectionDeviceType)
        {
            var result = Clone();
            result.DetectionDeviceType = detectionDeviceType;

            return result;
        }

        [CLSCompliant(false)]
        public DiscoverStartOptions WithNumberOfAvailableConnections((uint left, uint right) availableConnections)
        {
            var result = Clone();
            var (left, right) = availableConnections;
            result.NumberOfAvailableConnections = (left, right);

            return result;
        }

        public DiscoverStartOptions WithNodePublishingMode(NodePublishing.NodePublishingMode nodePublishingMode)
        {
            var result = Clone();
            result.NodePublishingMode = nodePublishingMode;

            return result;
        }

        public DiscoverStartOptions WithNodePublishingRules(NodeProcessing.PublishingRules publishingRules)
        {
            var result = Clone();
            result.NodePublishingRules = publishingRules;

            return result;
        }

        private DiscoverStartOptions Clone()
        {
            // ToArray copies the primed-node sequence into a new array, so a lazy sequence is
            // evaluated at this point. The node objects themselves are shared with the original.
            return new DiscoverStartOptions(Duration)
            {
                PrimedNodes = PrimedNodes.ToArray(),
                DetectionProtocols = DetectionProtocols,
                DetectionDeviceType = DetectionDeviceType,
                ExactDetect = ExactDetect,
                ReadDeviceModel = ReadDeviceModel,
                NumberOfAvailableConnections = NumberOfAvailableConnections,
                NodePublishingMode = NodePublishingMode,
                NodePublishingRules = NodePublishingRules
            };
        }

        public override string ToString()
        {
            // Primed nodes are shown by their serial numbers only.
            var nodes = string.Join(", ", PrimedNodes.Select(n => n.SerialNumber));
            return $"{nameof(Duration)}: {Duration}, {nameof(DetectionProtocols)}: {DetectionProtocols}, " +
                $"{nameof(PrimedNodes)}: [{nodes}], {nameof(ExactDetect)}: {ExactDetect}, " +
                $"{nameof(ReadDeviceModel)}: {ReadDeviceModel}, " +
                $"{nameof(NumberOfAvailableConnections)}: [{NumberOfAvailableConnections}, " +
                $"{nameof(DetectionDeviceType)} : {DetectionDeviceType}, " +
                $"{nameof(NodePublishingMode)} : {NodePublishingMode} ";
        }
    }
}
