/*
 * Copies an advertisement's data onto a FittingNetworkNode. Some fields are written on every call:
 * address, identifier, protocol, signal strength and RSSI, with DeviceId written whenever the
 * advertisement has one. Every other field is written only when the advertisement carries a value,
 * so fields missing from one advertisement keep the value from an earlier one. Each optional field
 * written adds to a change count, and the boolean result reports whether any optional field was
 * present. The node type is derived last, on every call, from the advertised device type.
 */
using CyveZo.Ratatosk.Communication;
using CyveZo.Ratatosk.Communication.Advertisement.Model;
using CyveZo.Ratatosk.Communication.Helpers;

using CyveZo.XPlatform.BleIdentifier;
using CyveZo.XPlatform.HardwareExtensions;
using CyveZo.XPlatform.Logging;

using System;
using System.Linq;

namespace CyveZo.Ratatosk.NodeProcessing
{
    internal sealed class NodeUpdater
    {
        #region Instance Fields
        private readonly ILogger _logger;
        #endregion Instance Fields

        #region Constructors
        public NodeUpdater(ILogger logger)
        {
            _logger = logger ?? new NullLogger();
        }
        #endregion

        #region Instance Methods
        /// <summary>
        /// Updates the properties of the FittingNetworkNode based on the BleNode.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <param name="advertisementNode">The Ble node.</param>
        public bool UpdateFromAdvertisementNode(FittingNetworkNode node, AdvertisementNode advertisementNode)
        {
            // Overwritten on every call, so the node always follows the BLE device that advertised
            // most recently, which the repository relies on for its key.
            node.Address = new BleNodeIdentifier(advertisementNode.BleDevice);
            node.Identifier = advertisementNode.BleDevice.DeviceId;

            _logger.Info($"[NodeUpdater] Updating Node: {node.GetIdentifier()} with info from:{advertisementNode}");

            if (advertisementNode.DeviceId != null)
            {
                node.DeviceId = advertisementNode.DeviceId;
            }
            node.Protocol = Protocols.Ble;
            // Unconditional and not counted in changes. The int RSSI is truncated to short for the
            // signal strength value, while the raw value is kept in RSSI.
            node.SignalStrength = new BleSignalStrengthValue((short)advertisementNode.RSSI);
            node.RSSI = advertisementNode.RSSI;

            // Counts optional fields taken from this advertisement. Changes are not compared
            // against old values, so rewriting an identical value still counts.
            var changes = 0;

            if (!advertisementNode.SerialNumber.IsNullOrEmpty())
            {
                var serialNumber = advertisementNode.SerialNumber;
                node.SerialNumber = serialNumber;
                changes++;
            }

            if (advertisementNode.DeviceConfiguration.HasValue)
            {
                node.DeviceConfiguration = advertisementNode.DeviceConfiguration.Value;
                changes++;
            }
            if (advertisementNode.IsNotDiscoverable.HasValue)
            {
                node.IsNotDiscoverable = advertisementNode.IsNotDiscoverable.Value;
                changes++;
            }
            if (advertisementNode.IsConnectAndReadFlagSupported.HasValue)
            {
                // This is ORed rather than assigned: once any advertisement reports support, a
                // later false does not clear it.
                node.IsConnectAndReadFlagSupported |= advertisementNode.IsConnectAndReadFlagSupported.Value;
                changes++;
            }
            if (advertisementNode.CanAuthenticate.HasValue)
            {
                node.CanAuthenticate = advertisementNode.CanAuthenticate.Value;
                changes++;
            }
            if (advertisementNode.BatteryLevel.HasValue)
            {
                node.BatteryLevel = advertisementNode.BatteryLevel.Value;
                changes++;
            }

            if (advertisementNode.DeviceName != null)
            {
                node.DeviceName = advertisementNode.DeviceName;
                changes++;
            }

            if (advertisementNode.DeviceModel != null)
            {
                node.DeviceModel = advertisementNode.DeviceModel;
                changes++;
            }

            // The complete local name takes precedence over the shortened one. Only one of them is
            // applied and counted, and neither is applied if both are null.
            if (advertisementNode.CompleteLocalName != null)
            {
                node.PatientName = advertisementNode.CompleteLocalName;
                changes++;
            }
            else if (advertisementNode.ShortenedLocalName != null)
            {
                node.PatientName = advertisementNode.ShortenedLocalName;
                changes++;
            }


            if (advertisementNode.BrandInfo.HasValue)
            {
                node.BrandInfo = advertisementNode.BrandInfo.Value;
                changes++;
            }

            if (advertisementNode.DateModified.HasValue)
            {
                node.DateModified = advertisementNode.DateModified.Value;
                changes++;
            }
            if (advertisementNode.OptionsForDevice.HasValue)
            {
                node.OptionsForDevice = advertisementNode.OptionsForDevice.Value;
                changes++;
            }

            if (advertisementNode.AuthenticationWindowCounter.HasValue)
            {
                // The counter is read as whole seconds; for example, a value of 30 gives a
                // 30-second authentication window.
                node.AuthenticationWindow = TimeSpan.FromSeconds(advertisementNode.AuthenticationWindowCounter.Value);
                changes++;
            }

            if (advertisementNode.PrivateLabel.HasValue)
            {
                node.PrivateLabel = advertisementNode.PrivateLabel.Value;
                changes++;
            }

            if (advertisementNode.FittingBlockVersion != null)
            {
                node.FittingBlockVersion = advertisementNode.FittingBlockVersion;
                changes++;
            }

            if (advertisementNode.BleIdentifier.HasValue)
            {
                // Brand and calibration power level come from node fields set earlier in this
                // method. Keeping this block after the BrandInfo and DeviceConfiguration updates
                // lets it use the current advertisement's values.
                node.BleIdentifier = new XPlatform.BleIdentifier.BleIdentifier(advertisementNode.BleIdentifier.Value)
                {
                    Brand = node.BrandInfo,
                    CalibrationPowerlevel = node.DeviceConfiguration,
                };

                node.BleIdentifier.SetVersion(advertisementNode.ConfigurationVersion);

                changes++;
            }

            if (advertisementNode.IsBimodalPairingSupported.HasValue || advertisementNode.IsBimodalPaired.HasValue)
            {
                // Either flag alone triggers the update, and a missing flag is passed as false.
                // For example, supported = true with paired absent gives (true, false).
                node.SetBiModalPairingFlags(advertisementNode.IsBimodalPairingSupported ?? false, advertisementNode.IsBimodalPaired ?? false);
                changes++;
            }

            if (advertisementNode.Side.HasValue)
            {
                node.Side = advertisementNode.Side.ConvertSide();
                changes++;
            }

            if (advertisementNode.PlatformName?.IsNullOrEmpty() == false)
            {
                // Platform is assigned even when creation fails, so an unknown name leaves
                // Platform null. Only a successful creation counts as a change.
                node.Platform = FittingNetworkNodeExtensions.TryCreatePlatform(advertisementNode.PlatformName);
                if (node.Platform == null)
                {
                    _logger.Warn($"[NodeUpdater] Could not create platform from name: {advertisementNode.PlatformName}");
                }
                else
                {
                    changes++;
                }
            }

            if (advertisementNode.DetectedSide.HasValue)
            {
                node.DetectedSide = advertisementNode.DetectedSide.ConvertSide();
                changes++;
            }


            if (advertisementNode.Mode.HasValue)
            {
                node.UpdateMode(advertisementNode.Mode.ConvertMode());
                changes++;
            }


            if (advertisementNode.PushToDetectCounter.HasValue)
            {
                // The button-press event is raised only when the predictor reports that the
                // counter update changed something. The change is counted whenever a counter is
                // present.
                if (node.PushButtonNotificationPredictor.UpdatePushButtonCounter(advertisementNode.PushToDetectCounter.Value))
                {
                    node.RaiseButtonPressTimeChanged();
                }

                changes++;
            }

            if (advertisementNode.DeviceIdentity != null)
            {
                node.DeviceIdentity = advertisementNode.DeviceIdentity;
                changes++;
            }

            if (advertisementNode.OwnProximityAddress != null)
            {
                node.OwnProximityAddress = new NetworkAddress(advertisementNode.OwnProximityAddress.Address);
                changes++;
            }

            if (advertisementNode.OtherProximityAddress != null)
            {
                node.OtherAddress = new NetworkAddress(advertisementNode.OtherProximityAddress.Address);
                changes++;
            }

            if (advertisementNode.IsFlexDevice.HasValue)
            {
                node.IsFlexDevice = advertisementNode.IsFlexDevice.Value;
                changes++;
            }

            if (advertisementNode.E2EPairingCharacteristics != null)
            {
                node.E2EPairingCharacteristics = advertisementNode.E2EPairingCharacteristics;
                changes++;
            }

            if (advertisementNode.ReceiverInfoPayload != null)
            {
                try
                {
                    // A parse failure is logged at debug level and leaves the three receiver
                    // fields and the change count as they were.
                    ReceiverParseResult parsedReceiverData = ReceiverDataParser.Parse(advertisementNode.ReceiverInfoPayload);
                    node.CurrentReceiverData = parsedReceiverData.CurrentReceiverData;
                    node.FittedReceiverData = parsedReceiverData.FittedReceiverData;
                    node.ReceiverStatus = parsedReceiverData.Status;
                    changes++;
                }
                catch (Exception ex)
                {
                    _logger.Debug(ex, "W Receiver data failed to parse: {" + advertisementNode.ReceiverInfoPayload.ToHexString() + "}");
                }
            }

            // Runs on every call, so a node that is neither a dongle nor an accessory is reset to HearingInstrument.
            SetNodeType(node, advertisementNode);

            if (changes > 0 && _logger.IsTraceEnabled)
            {
                _logger.Trace($"[{nameof(NodeUpdater)} Updated {changes} properties on node: {node.GetIdentifier()}.");
            }

            // True when at least one optional advertisement field was applied; the always-written
            // fields alone give false.
            return changes > 0;
        }

        /// <summary>
        /// For a dongle this also forces Side to Paired, overriding any Side written earlier from
        /// the advertisement. Any device type other than Dongle or Accessory maps to
        /// HearingInstrument.
        /// </summary>
        private static void SetNodeType(FittingNetworkNode node, AdvertisementNode advertisementNode)
        {
            if (advertisementNode.DeviceType == Communication.Advertisement.Model.DeviceType.Dongle)
            {
                node.NodeType = FittingNetworkNodeType.Dongle;
                node.Side = Side.Paired;
                return;
            }

            node.NodeType = advertisementNode.DeviceType == Communication.Advertisement.Model.DeviceType.Accessory
                ? FittingNetworkNodeType.Accessory
                : FittingNetworkNodeType.HearingInstrument;
        }
        #endregion
    }
}
