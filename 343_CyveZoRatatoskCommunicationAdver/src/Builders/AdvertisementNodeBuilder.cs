/*
 * Collects the values of an advertisement node in mutable fields and turns them into a new
 * AdvertisementNode each time Build is called. A builder starts either from defaults or as a copy
 * of an existing node. Fluent With methods then overwrite single fields and return the same
 * builder, so calls can be chained before one final Build. Byte arrays are copied whenever they
 * enter the builder, so the caller can change its own array afterwards without affecting what gets
 * built.
 */
using System;
using System.Linq;
using CyveZo.XPlatform.Ble.Contracts;
using CyveZo.XPlatform.BleIdentifier;
using CyveZo.Ratatosk.Communication.Advertisement.Model;

namespace CyveZo.Ratatosk.Communication.Advertisement.Builders
{
    /// <summary>
    /// Builder state is private and only changes through the constructors and the With methods.
    /// Reusing one builder after Build keeps every earlier value, so the next node starts from the
    /// same settings.
    /// </summary>
    internal class AdvertisementNodeBuilder
    {
        /// <summary>
        /// Only the device type (hearing instrument) and node data type (None) get explicit
        /// defaults. Every nullable field stays null, references stay null, and RSSI stays 0 until
        /// a With method sets it.
        /// </summary>
        public AdvertisementNodeBuilder()
        {
            _deviceType = DeviceType.HearingInstrument;
            _nodeDataType = NodeDataType.None;
        }

        /// <summary>
        /// Starts from a snapshot of an existing node, so the caller can change a few fields and
        /// build a variant. A null node is rejected up front; otherwise every property would be
        /// read from a null reference. Properties that are null on the source node stay null here.
        /// </summary>
        public AdvertisementNodeBuilder(AdvertisementNode fromNode)
        {
            if (fromNode == null)
            {
                throw new ArgumentNullException(nameof(fromNode));
            }

            _deviceType = fromNode.DeviceType;
            _nodeDataType = fromNode.NodeDataType;
            _bleDevice = fromNode.BleDevice;
            _canAuthenticate = fromNode.CanAuthenticate;
            _deviceIdentity = fromNode.DeviceIdentity;
            _isConnectAndReadFlagSupported = fromNode.IsConnectAndReadFlagSupported;
            _isNotDiscoverable = fromNode.IsNotDiscoverable;
            _lastFittedId = fromNode.LastFittedId;
            _rssi = fromNode.RSSI;
            // The null-conditional keeps a missing ID as null. Otherwise ToArray gives the builder
            // a new array with the same bytes, so editing the builder's copy cannot touch the
            // source node's array. The same pattern is used for the device ID and the receiver
            // info payload.
            _shortenedDeviceId = fromNode.ShortenedDeviceId?.ToArray();
            _deviceName = fromNode.DeviceName;
            _deviceModel = fromNode.DeviceModel;
            _brandInfo = fromNode.BrandInfo;
            _side = fromNode.Side;
            _detectedSide = fromNode.DetectedSide;
            _optionsForDevice = fromNode.OptionsForDevice;
            _otherProximityAddress = fromNode.OtherProximityAddress;
            _ownProximityAddress = fromNode.OwnProximityAddress;
            _platformName = fromNode.PlatformName;
            _privateLabel = fromNode.PrivateLabel;
            _serialNumber = fromNode.SerialNumber;
            _deviceId = fromNode.DeviceId?.ToArray();
            _isBimodalPairingSupported = fromNode.IsBimodalPairingSupported;
            _isBimodalPaired = fromNode.IsBimodalPaired;
            _dateModified = fromNode.DateModified;
            _deviceConfiguration = fromNode.DeviceConfiguration;
            _receiverInfoPayload = fromNode.ReceiverInfoPayload?.ToArray();
            _mode = fromNode.Mode;
            _batteryLevel = fromNode.BatteryLevel;
            _bleIdentifier = fromNode.BleIdentifier;
            _configurationVersion = fromNode.ConfigurationVersion;
            _fittingBlockVersion = fromNode.FittingBlockVersion;
            _completeLocalName = fromNode.CompleteLocalName;
            _shortenedLocalName = fromNode.ShortenedLocalName;
            _pushToDetectCounter = fromNode.PushToDetectCounter;
            _authenticationWindowCounter = fromNode.AuthenticationWindowCounter;
            _isFlexDevice = fromNode.IsFlexDevice;
        }

        /// <summary>
        /// Each call creates a fresh node. Calling Build twice without changes gives two distinct
        /// objects with equal values. The device type goes through the constructor, and all other
        /// values are assigned in the object initializer, which runs after the constructor. Because
        /// of that order, these assignments take precedence over anything the constructor itself
        /// sets for the same properties, including null for fields never given a value.
        /// </summary>
        public AdvertisementNode Build()
        {
            return new AdvertisementNode(_deviceType)
                       {
                           BleDevice = _bleDevice,
                           NodeDataType = _nodeDataType,
                           CanAuthenticate = _canAuthenticate,
                           DeviceIdentity = _deviceIdentity,
                           IsConnectAndReadFlagSupported = _isConnectAndReadFlagSupported,
                           IsNotDiscoverable = _isNotDiscoverable,
                           LastFittedId = _lastFittedId,
                           RSSI = _rssi,
                           ShortenedDeviceId = _shortenedDeviceId,
                           DeviceName = _deviceName,
                           DeviceModel = _deviceModel,
                           BrandInfo = _brandInfo,
                           Side = _side,
                           DetectedSide = _detectedSide,
                           OptionsForDevice = _optionsForDevice,
                           OtherProximityAddress = _otherProximityAddress,
                           OwnProximityAddress = _ownProximityAddress,
                           PlatformName = _platformName,
                           PrivateLabel = _privateLabel,
                           SerialNumber = _serialNumber,
                           DeviceId = _deviceId,
                           IsBimodalPairingSupported = _isBimodalPairingSupported,
                           IsBimodalPaired = _isBimodalPaired,
                           DateModified = _dateModified,
                           DeviceConfiguration = _deviceConfiguration,
                           ReceiverInfoPayload = _receiverInfoPayload,
                           Mode = _mode,
                           BatteryLevel = _batteryLevel,
                           BleIdentifier = _bleIdentifier,
                           ConfigurationVersion = _configurationVersion,
                           FittingBlockVersion = _fittingBlockVersion,
                           CompleteLocalName = _completeLocalName,
                           ShortenedLocalName = _shortenedLocalName,
                           PushToDetectCounter = _pushToDetectCounter,
                           AuthenticationWindowCounter = _authenticationWindowCounter,
                           IsFlexDevice = _isFlexDevice
                       };
        }

        /// <summary>
        /// Every With method follows the same rule: store the value and return this. When a setter
        /// is called twice, the last value wins, and call order between different setters does not
        /// matter.
        /// </summary>
        public AdvertisementNodeBuilder WithDeviceType(DeviceType deviceType)
        {
            _deviceType = deviceType;

            return this;
        }

        public AdvertisementNodeBuilder WithNodeDataType(NodeDataType nodeDataType)
        {
            _nodeDataType = nodeDataType;

            return this;
        }

        public AdvertisementNodeBuilder WithBleDevice(IBleDevice bleDevice)
        {
            _bleDevice = bleDevice;

            return this;
        }

        /// <summary>
        /// The parameter is a plain int while the field is nullable. Once set, the identifier
        /// cannot be cleared back to null through this builder; only a node passed to the copy
        /// constructor can carry a null in.
        /// </summary>
        public AdvertisementNodeBuilder WithBleIdentifier(int bleIdentifier)
        {
            _bleIdentifier = bleIdentifier;

            return this;
        }

        public AdvertisementNodeBuilder WithSerialNumber(string serialNumber)
        {
            _serialNumber = serialNumber;

            return this;
        }

        public AdvertisementNodeBuilder WithSide(Side side)
        {
            _side = side;

            return this;
        }

        public AdvertisementNodeBuilder WithCompleteLocalName(string completeLocalName)
        {
            _completeLocalName = completeLocalName;

            return this;
        }

        public AdvertisementNodeBuilder WithShortenedLocalName(string shortenedLocalName)
        {
            _shortenedLocalName = shortenedLocalName;

            return this;
        }

        public AdvertisementNodeBuilder WithPlatformName(string platformName)
        {
            _platformName = platformName;

            return this;
        }

        public AdvertisementNodeBuilder WithMode(AdvertisementNodeMode mode)
        {
            _mode = mode;

            return this;
        }

        public AdvertisementNodeBuilder WithConfigurationVersion(Version configurationVersion)
        {
            _configurationVersion = configurationVersion;

            return this;
        }

        /// <summary>
        /// This setter takes a nullable value, unlike most others, so passing null clears a last
        /// fitted ID that was copied from an existing node.
        /// </summary>
        public AdvertisementNodeBuilder WithLastFittedId(uint? lastFittedId)
        {
            _lastFittedId = lastFittedId;

            return this;
        }

        public AdvertisementNodeBuilder WithIsNotDiscoverable(bool isNotDiscoverable)
        {
            _isNotDiscoverable = isNotDiscoverable;

            return this;
        }

        public AdvertisementNodeBuilder WithCanAuthenticate(bool canAuthenticate)
        {
            _canAuthenticate = canAuthenticate;

            return this;
        }

        /// <summary>
        /// The nullable parameter lets a caller clear a battery level that came from a copied node.
        /// </summary>
        public AdvertisementNodeBuilder WithBatteryLevel(int? batteryLevel)
        {
            _batteryLevel = batteryLevel;

            return this;
        }

        public AdvertisementNodeBuilder WithDeviceName(string deviceName)
        {
            _deviceName = deviceName;

            return this;
        }

        public AdvertisementNodeBuilder WithDeviceModel(string deviceModel)
        {
            _deviceModel = deviceModel;

            return this;
        }

        /// <summary>
        /// Copies the bytes just like the copy constructor does. For example, a caller that passes
        /// a 6-byte array and later overwrites its first byte still builds a node with the original
        /// six bytes. Null is stored as null.
        /// </summary>
        public AdvertisementNodeBuilder WithDeviceId(byte[] deviceId)
        {
            _deviceId = deviceId?.ToArray();

            return this;
        }

        /// <summary>
        /// Same copy-on-entry rule as the full device ID, applied to the shortened form.
        /// </summary>
        public AdvertisementNodeBuilder WithShortenedDeviceId(byte[] shortenedDeviceId)
        {
            _shortenedDeviceId = shortenedDeviceId?.ToArray();

            return this;
        }

        public AdvertisementNodeBuilder WithDetectedSide(Side detectedSide)
        {
            _detectedSide = detectedSide;

            return this;
        }

        public AdvertisementNodeBuilder WithIsBimodalPairingSupported(bool isBiModalPairingSupported)
        {
            _isBimodalPairingSupported = isBiModalPairingSupported;

            return this;
        }

        public AdvertisementNodeBuilder WithIsBimodalPaired(bool isBimodalPaired)
        {
            _isBimodalPaired = isBimodalPaired;

            return this;
        }

        /// <summary>
        /// RSSI is stored as a non-nullable int. A builder created with the default constructor
        /// therefore builds an RSSI of 0 unless this method is called, and 0 cannot be told apart
        /// from a measured value of 0 here.
        /// </summary>
        public AdvertisementNodeBuilder WithRssi(int rssi)
        {
            _rssi = rssi;

            return this;
        }

        public AdvertisementNodeBuilder WithIsConnectAndReadFlagSupported(bool isConnectAndReadFlagSupported)
        {
            _isConnectAndReadFlagSupported = isConnectAndReadFlagSupported;

            return this;
        }

        public AdvertisementNodeBuilder WithDateModified(DateTimeOffset dateModified)
        {
            _dateModified = dateModified;

            return this;
        }

        /// <summary>
        /// Copies the payload on entry; null stays null so the built node has no payload.
        /// </summary>
        public AdvertisementNodeBuilder WithReceiverInfoPayload(byte[] receiverInfoPayload)
        {
            _receiverInfoPayload = receiverInfoPayload?.ToArray();

            return this;
        }

        public AdvertisementNodeBuilder WithDeviceConfiguration(DeviceConfiguration deviceConfiguration)
        {
            _deviceConfiguration = deviceConfiguration;

            return this;
        }

        /// <summary>
        /// Takes a plain int; like the other value setters, it cannot reset the field to null.
        /// </summary>
        public AdvertisementNodeBuilder WithOptionsForDevice(int optionsForDevice)
        {
            _optionsForDevice = optionsForDevice;

            return this;
        }

        public AdvertisementNodeBuilder WithPrivateLabel(int privateLabel)
        {
            _privateLabel = privateLabel;

            return this;
        }

        /// <summary>
        /// Device identity, proximity addresses, versions and the BLE device are reference values.
        /// They are stored without copying, so the builder and the built node refer to the same
        /// objects.
        /// </summary>
        public AdvertisementNodeBuilder WithDeviceIdentity(BleDeviceIdentity deviceIdentity)
        {
            _deviceIdentity = deviceIdentity;

            return this;
        }

        public AdvertisementNodeBuilder WithOtherProximityAddress(NetworkAddress otherProximityAddress)
        {
            _otherProximityAddress = otherProximityAddress;

            return this;
        }

        public AdvertisementNodeBuilder WithOwnProximityAddress(NetworkAddress ownProximityAddress)
        {
            _ownProximityAddress = ownProximityAddress;

            return this;
        }

        public AdvertisementNodeBuilder WithBrandInfo(Brand brandInfo)
        {
            _brandInfo = brandInfo;

            return this;
        }

        public AdvertisementNodeBuilder WithFittingBlockVersion(Version fittingBlockVersion)
        {
            _fittingBlockVersion = fittingBlockVersion;

            return this;
        }

        public AdvertisementNodeBuilder WithPushToDetectCounter(int pushToDetectCounter)
        {
            _pushToDetectCounter = pushToDetectCounter;

            return this;
        }

        /// <summary>
        /// The counter is limited to the ushort range of 0 to 65535. A caller holding a wider
        /// integer must convert it explicitly before passing it.
        /// </summary>
        public AdvertisementNodeBuilder WithAuthenticationWindowCounter(ushort authenticationWindowCounter)
        {
            _authenticationWindowCounter = authenticationWindowCounter;

            return this;
        }

        /// <summary>
        /// Last of the setters; like the others, it returns the same builder instance rather than a
        /// new one.
        /// </summary>
        public AdvertisementNodeBuilder WithIsFlexDevice(bool isFlexDevice)
        {
            _isFlexDevice = isFlexDevice;

            return this;
        }

        /// <summary>
        /// These three non-nullable fields always have a value, which comes from the default
        /// constructor or the copied node.
        /// </summary>
        private DeviceType _deviceType;
        private IBleDevice _bleDevice;
        private NodeDataType _nodeDataType;
        /// <summary>
        /// Nullable value-type fields stay null until set. Build passes that null straight to the
        /// node, so the built node cannot tell an unset value from one deliberately copied as null.
        /// </summary>
        private int? _batteryLevel;
        private int? _bleIdentifier;
        private Brand? _brandInfo;
        private bool? _canAuthenticate;
        private Version _configurationVersion;
        private DateTimeOffset? _dateModified;
        private Side? _side;
        private Side? _detectedSide;
        private DeviceConfiguration? _deviceConfiguration;
        /// <summary>
        /// Array fields always hold builder-owned copies, or null, because every path that fills
        /// them goes through ToArray.
        /// </summary>
        private byte[] _deviceId;
        private BleDeviceIdentity _deviceIdentity;
        private string _deviceName;
        private string _deviceModel;
        private Version _fittingBlockVersion;
        private bool? _isBimodalPaired;
        private bool? _isBimodalPairingSupported;
        private bool? _isConnectAndReadFlagSupported;
        private bool? _isNotDiscoverable;
        private uint? _lastFittedId;
        private AdvertisementNodeMode? _mode;
        private int? _optionsForDevice;
        private NetworkAddress _otherProximityAddress;
        private NetworkAddress _ownProximityAddress;
        private string _platformName;
        private int? _privateLabel;
        private byte[] _receiverInfoPayload;
        /// <summary>
        /// The only scalar field besides the device and node data types that is not nullable; see
        /// the RSSI setter for its default of 0.
        /// </summary>
        private int _rssi;
        private string _serialNumber;
        private byte[] _shortenedDeviceId;
        private string _completeLocalName;
        private string _shortenedLocalName;
        private int? _pushToDetectCounter;
        /// <summary>
        /// Nullable here even though its setter takes a plain ushort, so null can only come from a
        /// copied node.
        /// </summary>
        private ushort? _authenticationWindowCounter;
        private bool? _isFlexDevice;
    }
}
