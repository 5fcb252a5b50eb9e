using System;
using System.Collections.Generic;
using System.Linq;
using CyveZo.Ratatosk.Communication;

namespace CyveZo.Ratatosk.Fitting
{
    /// <summary>
    /// What one detection looks for, and how long it looks. Every With method returns a changed copy.
    /// </summary>
    public class FittingSessionDetectionOptions
    {
        /// <summary>
        /// The duration used when none is given.
        /// </summary>
        public static readonly TimeSpan DefaultDuration = TimeSpan.FromSeconds(3);

        private Protocols? userDefinedDetectionProtocols;

        public TimeSpan Duration { get; private set; }
        public IEnumerable<FittingNetworkNode> NodesToLookFor { get; private set; }
        public bool ExactDetect { get; private set; }
        public int MultiDetectMaxAttempts { get; private set; }
        public DetectionDeviceType DetectionDeviceType { get; private set; }
        public NodePublishing.NodePublishingMode NodePublishingMode { get; private set; }
        public bool ReadDeviceModel { get; private set; }
        public bool PreserveStateDuringWiredDetection { get; private set; }

        public Protocols DetectionProtocols
        {
            get { return userDefinedDetectionProtocols ?? Protocols.DetectionDefaultDetectionProtocols; }
        }

        public bool MultiDetectInUse
        {
            get { return MultiDetectMaxAttempts > 1; }
        }

        public FittingSessionDetectionOptions()
            : this(DefaultDuration)
        {
        }

        /// <summary>
        /// A duration of 0 ms gives the default duration.
        /// </summary>
        public FittingSessionDetectionOptions(long durationInMilliSeconds)
            : this(durationInMilliSeconds == 0 ? DefaultDuration : TimeSpan.FromMilliseconds(durationInMilliSeconds))
        {
        }

        public FittingSessionDetectionOptions(TimeSpan duration)
        {
            Duration = duration;
            NodesToLookFor = Array.Empty<FittingNetworkNode>();
            MultiDetectMaxAttempts = 1;
            DetectionDeviceType = DetectionDeviceType.HearingInstrument;
        }

        /// <summary>
        /// The protocols the caller chose; null when the device's own protocols are to be used.
        /// </summary>
        public Protocols? GetUserDefinedDetectionProtocols()
        {
            return userDefinedDetectionProtocols;
        }

        public FittingSessionDetectionOptions WithDuration(TimeSpan duration)
        {
            var result = Clone();
            result.Duration = duration;
            return result;
        }

        public FittingSessionDetectionOptions WithNodesToLookFor(IEnumerable<FittingNetworkNode> nodesToLookFor)
        {
            var result = Clone();
            result.NodesToLookFor = nodesToLookFor?.ToArray() ?? Array.Empty<FittingNetworkNode>();
            return result;
        }

        public FittingSessionDetectionOptions WithNodesToLookFor(params FittingNetworkNode[] nodesToLookFor)
        {
            return WithNodesToLookFor((IEnumerable<FittingNetworkNode>)nodesToLookFor);
        }

        public FittingSessionDetectionOptions WithExactDetect(bool exactDetect)
        {
            var result = Clone();
            result.ExactDetect = exactDetect;
            return result;
        }

        public FittingSessionDetectionOptions WithDetectionProtocols(Protocols detectionProtocols)
        {
            var result = Clone();
            result.userDefinedDetectionProtocols = detectionProtocols;
            return result;
        }

        public FittingSessionDetectionOptions WithDetectionBleOnly()
        {
            return WithDetectionProtocols(Protocols.Ble);
        }

        public FittingSessionDetectionOptions WithDeviceDetectionType(DetectionDeviceType detectionDeviceType)
        {
            var result = Clone();
            result.DetectionDeviceType = detectionDeviceType;
            return result;
        }

        public FittingSessionDetectionOptions WithMultiDetectMaxAttempts(int multiDetectMaxAttempts)
        {
            var result = Clone();
            result.MultiDetectMaxAttempts = multiDetectMaxAttempts;
            return result;
        }

        /// <summary>
        /// Shares the total duration out over the attempts: each attempt detects for totalDuration / attempts.
        /// </summary>
        public FittingSessionDetectionOptions WithMultiDetect_FromTotalDetectDuration(TimeSpan totalDuration, int multiDetectMaxAttempts)
        {
            var result = WithMultiDetectMaxAttempts(multiDetectMaxAttempts);
            result.Duration = TimeSpan.FromTicks(totalDuration.Ticks / Math.Max(1, multiDetectMaxAttempts));
            return result;
        }

        private FittingSessionDetectionOptions Clone()
        {
            return (FittingSessionDetectionOptions)MemberwiseClone();
        }
    }
}
