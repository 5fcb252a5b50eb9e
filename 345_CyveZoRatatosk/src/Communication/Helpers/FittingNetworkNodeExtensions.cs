/*
 * Turns BLE advertisement data into FittingNetworkNode objects and describes nodes by their
 * identity. ToFittingNetworkNode checks its input and sends accessories to
 * CreateAccessoryFromAdvertisementNode. For any other device type it builds a hearing-instrument
 * node, fills missing advertised values with type defaults, converts side and mode (through
 * ConvertMode) and parses a receiver payload when one is present. NodeHasUniqueIdentifier and
 * GetIdentifier look at the serial number, device identity, device ID and address to decide
 * whether a node can be told apart and to build a label for logs. The shared static Logger records
 * platform-creation and receiver-parse problems at debug level.
 */
namespace CyveZo.Ratatosk.Communication.Helpers
{
    using CyveZo.Ratatosk.Communication.Advertisement.Model;
    using CyveZo.XPlatform.BLE.TALDERIO.Contracts;
    using System;
    using CyveZo.XPlatform.BleIdentifier;
    using CyveZo.XPlatform.HardwareExtensions;
    using NLog;

    internal static class FittingNetworkNodeExtensions
    {
        private static readonly Logger Logger = LogManager.GetLogger("Ratatosk.Ble");

        /// <summary>
        /// Returns true at the first identity source found and false only when there is no valid
        /// serial number, DeviceIdentity and DeviceId are both null, and Identifier equals
        /// Guid.Empty.
        /// </summary>
        public static bool NodeHasUniqueIdentifier(this FittingNetworkNode node)
        {
            if (node.HasValidSerialNumber())
            {
                return true;
            }

            if (node.DeviceIdentity != null)
            {
                return true;
            }

            if (node.DeviceId != null)
            {
                return true;
            }

            if(!node.Identifier.Equals(Guid.Empty))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Label priority is a valid serial number, then DeviceId as hex, then the address.
        /// DeviceIdentity and Identifier are not used here, so a node that NodeHasUniqueIdentifier
        /// accepts through them is still labelled by its address, as in "DeviceIdentifier:
        /// {address}".
        /// </summary>
        public static string GetIdentifier(this FittingNetworkNode node)
        {
            if (node.HasValidSerialNumber())
            {
                return "SerialNumber: " + node.SerialNumber;
            }
            else
            {
                if (node.DeviceId != null)
                {
                    return "DeviceId: " + node.DeviceId.ToHexString();
                }
            }

            return string.Format("DeviceIdentifier: {0}", node.Address);
        }

        /// <summary>
        /// Preconditions: a null argument throws ArgumentNullException, and a null BleDevice throws
        /// InvalidOperationException before any node is built.
        /// </summary>
        internal static FittingNetworkNode ToFittingNetworkNode(this AdvertisementNode advertisementNode)
        {
            if (advertisementNode == null)
            {
                throw new ArgumentNullException("advertisementNode");
            }

            if (advertisementNode.BleDevice == null)
            {
                throw new InvalidOperationException("BleDevice not set");
            }

            // Accessories take their own path, which fills a smaller set of fields and never sets
            // mode, receiver data or authentication window.
            if (advertisementNode.DeviceType == DeviceType.Accessory)
            {
                return CreateAccessoryFromAdvertisementNode(advertisementNode);
            }

            // GetValueOrDefault turns each missing advertised value into its type default (false,
            // 0, default enum), so the node cannot tell "not advertised" apart from a real
            // default. PatientName prefers the complete local name and falls back to the shortened
            // one.
            var fittingNetworkNode = new FittingNetworkNode
                                         {
                                             NodeType = FittingNetworkNodeType.HearingInstrument,
                                             Protocol = Protocols.Ble,
                                             LolaState = LolaState.NotEnabled,
                                             SerialNumber = advertisementNode.SerialNumber,
                                             DeviceConfiguration = advertisementNode.DeviceConfiguration.GetValueOrDefault(),
                                             IsNotDiscoverable = advertisementNode.IsNotDiscoverable.GetValueOrDefault(),
                                             IsConnectAndReadFlagSupported = advertisementNode.IsConnectAndReadFlagSupported.GetValueOrDefault(),
                                             CanAuthenticate = advertisementNode.CanAuthenticate.GetValueOrDefault(),                                            
                                             BatteryLevel = advertisementNode.BatteryLevel,
                                             DeviceName = advertisementNode.DeviceName,
                                             PatientName = advertisementNode.CompleteLocalName ?? advertisementNode.ShortenedLocalName,
                                             DeviceId = advertisementNode.DeviceId,
                                             BrandInfo = advertisementNode.BrandInfo.GetValueOrDefault(),
                                             OptionsForDevice = advertisementNode.OptionsForDevice.GetValueOrDefault(),
                                             PrivateLabel = advertisementNode.PrivateLabel.GetValueOrDefault(),
                                             FittingBlockVersion = advertisementNode.FittingBlockVersion,
                                             IsFlexDevice = advertisementNode.IsFlexDevice.GetValueOrDefault(),
                                             E2EPairingCharacteristics = advertisementNode.E2EPairingCharacteristics
                                         };

            // The counter is read as seconds: a counter of 30 gives a 30-second window. When the
            // counter is absent, the node's property keeps its initial value.
            if (advertisementNode.AuthenticationWindowCounter.HasValue)
            {
                fittingNetworkNode.AuthenticationWindow = TimeSpan.FromSeconds(advertisementNode.AuthenticationWindowCounter.Value);
            }

            if (advertisementNode.DateModified.HasValue)
            {
                fittingNetworkNode.DateModified = advertisementNode.DateModified.Value;
            }

            // The object initializer above must run first, because Brand and CalibrationPowerlevel
            // are copied from the node's BrandInfo and DeviceConfiguration. A missing advertised
            // identifier becomes the default value rather than null, so SetVersion can be called
            // without a null check.
            fittingNetworkNode.BleIdentifier = new BleIdentifier(advertisementNode.BleIdentifier.GetValueOrDefault())
            {
                Brand = fittingNetworkNode.BrandInfo,
                CalibrationPowerlevel = fittingNetworkNode.DeviceConfiguration
            };

            fittingNetworkNode.BleIdentifier.SetVersion(advertisementNode.ConfigurationVersion);
            // Both bimodal flags default to false when they are not advertised.
            fittingNetworkNode.SetBiModalPairingFlags(advertisementNode.IsBimodalPairingSupported.GetValueOrDefault(), advertisementNode.IsBimodalPaired.GetValueOrDefault());

            // Side is only overwritten when advertised, whereas DetectedSide below is assigned on
            // every call.
            if (advertisementNode.Side.HasValue)
            {
                fittingNetworkNode.Side = advertisementNode.Side.ConvertSide();
            }

            // A null platform is logged and then assigned anyway, so callers must accept Platform
            // being null.
            var platform = CyveZo.Ratatosk.FittingNetworkNodeExtensions.TryCreatePlatform(advertisementNode.PlatformName);
            if (platform == null)
            {
                Logger.Debug(string.Format("FittingNetworkNode: Unable to create platform: Address={0}, Serial={1} - PlatformName={2}", fittingNetworkNode.Address, fittingNetworkNode.SerialNumber, advertisementNode.PlatformName));
            }
            fittingNetworkNode.Platform = platform;

            fittingNetworkNode.DetectedSide = advertisementNode.DetectedSide.ConvertSide();
            // ConvertMode maps a missing mode to Off.
            fittingNetworkNode.Mode = ConvertMode(advertisementNode.Mode);
            // RSSI is cast to short for the signal-strength value and is also stored unchanged in
            // RSSI below.
            fittingNetworkNode.SignalStrength = new BleSignalStrengthValue((short)advertisementNode.RSSI);
            // A missing push-to-detect counter is passed on as 0.
            fittingNetworkNode.PushButtonNotificationPredictor.UpdatePushButtonCounter(advertisementNode.PushToDetectCounter.GetValueOrDefault());
            fittingNetworkNode.RSSI = advertisementNode.RSSI;
            fittingNetworkNode.DeviceIdentity = advertisementNode.DeviceIdentity;
            // Each proximity address is rewrapped as a new NetworkAddress built from its Address,
            // and null stays null.
            fittingNetworkNode.OwnProximityAddress = advertisementNode.OwnProximityAddress == null ? null : new NetworkAddress(advertisementNode.OwnProximityAddress.Address);
            fittingNetworkNode.OtherAddress = advertisementNode.OtherProximityAddress == null ? null : new NetworkAddress(advertisementNode.OtherProximityAddress.Address);

            // A parse failure is caught and logged with the payload in hex, leaving the three
            // receiver properties unset, and the node is still returned.
            if (advertisementNode.ReceiverInfoPayload != null)
            {
                try
                {
                    var receiverParseResult = ReceiverDataParser.Parse(advertisementNode.ReceiverInfoPayload);
                    fittingNetworkNode.CurrentReceiverData = receiverParseResult.CurrentReceiverData;
                    fittingNetworkNode.FittedReceiverData = receiverParseResult.FittedReceiverData;
                    fittingNetworkNode.ReceiverStatus = receiverParseResult.Status;
                }
                catch (Exception exception)
                {
                    Logger.Debug(exception, $"W Receiver data failed to parse: {{{advertisementNode.ReceiverInfoPayload.ToHexString()}}}");
                }
            }

            return fittingNetworkNode;
        }

        /// <summary>
        /// Accessories always get Side.Other. BleIdentifier stays null when none was advertised,
        /// which is why SetVersion below uses a null-conditional call.
        /// </summary>
        private static FittingNetworkNode CreateAccessoryFromAdvertisementNode(AdvertisementNode advertisementNode)
        {
            var fittingNetworkNode = new FittingNetworkNode
            {
                NodeType = FittingNetworkNodeType.Accessory,
                Side = Side.Other,
                Protocol = Protocols.Ble,
                SerialNumber = advertisementNode.SerialNumber,
                DeviceName = advertisementNode.DeviceName,
                PatientName = advertisementNode.CompleteLocalName ?? advertisementNode.ShortenedLocalName,
                BrandInfo = advertisementNode.BrandInfo.GetValueOrDefault(),
                IsNotDiscoverable = advertisementNode.IsNotDiscoverable.GetValueOrDefault(),
                RSSI = advertisementNode.RSSI,
                BleIdentifier = advertisementNode.BleIdentifier == null ? null : new BleIdentifier(advertisementNode.BleIdentifier.Value),
                SignalStrength = new BleSignalStrengthValue((short)advertisementNode.RSSI),
                BatteryLevel = advertisementNode.BatteryLevel
            };

            fittingNetworkNode.BleIdentifier?.SetVersion(advertisementNode.ConfigurationVersion);
            return fittingNetworkNode;
        }

        /// <summary>
        /// Maps each defined advertisement mode to the fitting-network mode of the same name, and
        /// null to Off. Any other value, such as an out-of-range cast, falls through the switch and
        /// throws ArgumentOutOfRangeException.
        /// </summary>
        public static FittingNetworkNodeMode ConvertMode(this AdvertisementNodeMode? nodeMode)
        {
            switch (nodeMode)
            {
                case AdvertisementNodeMode.Off:
                    return FittingNetworkNodeMode.Off;
                case AdvertisementNodeMode.Stream:
                    return FittingNetworkNodeMode.Stream;
                case AdvertisementNodeMode.Normal:
                    return FittingNetworkNodeMode.Normal;
                case AdvertisementNodeMode.Bimodal:
                    return FittingNetworkNodeMode.Bimodal;
                case AdvertisementNodeMode.Asha:
                    return FittingNetworkNodeMode.Asha;
                case AdvertisementNodeMode.CrossLink:
                    return FittingNetworkNodeMode.CrossLink;
                case null:
                    return FittingNetworkNodeMode.Off;
            }

            throw new ArgumentOutOfRangeException(nameof(nodeMode), nodeMode, "Unrecognized AdvertisementNodeMode");
        }
    }
}
