namespace CyveZo.Ratatosk.Communication.Advertisement.Model
{
    using System;
    using System.Linq;
    using BLE;
    using XPlatform.Ble.Contracts;
    using XPlatform.BleIdentifier;
    using Core;
    using Readers;

    /// <summary>
    ///     Represents an advertisement node for RSDK hearing device.
    /// </summary>
    public class AdvertisementNode
    {
        /// <summary>
        /// Gets the last processed advertisement.
        /// </summary>
        /// <value>The last processed.</value>
        public DateTime LastProcessed { get; internal set; }

        /// <summary>
        /// This value is copied as is by UpdateFrom; nothing in this class increments it.
        /// </summary>
        public int UpdateCounter { get; internal set; }

        /// <summary>
        ///     Gets the data type of the node.
        /// </summary>
        /// <value>The node data type.</value>
        public NodeDataType NodeDataType { get; internal set; }

        /// <summary>
        ///     Gets the type of the device.
        /// </summary>
        /// <value>The type of the device.</value>
        public DeviceType DeviceType { get; internal set; }

        /// <summary>
        ///     Gets the BLE device for this device.
        /// </summary>
        /// <value>The BLE device.</value>
        public IBleDevice BleDevice { get; internal set; }

        /// <summary>
        ///     Gets the signal strength in dBm for the device.
        /// </summary>
        /// <value>The signal strength.</value>
        public int RSSI { get; internal set; }

        /// <summary>
        ///     Gets the serial number of the device.
        /// </summary>
        /// <value>The serial number of the device.</value>
        public string SerialNumber { get; internal set; }

        /// <summary>
        ///     Gets the device identity of the device.
        /// </summary>
        /// <value>The device identity of the device.</value>
        public BleDeviceIdentity DeviceIdentity { get; internal set; }

        /// <summary>
        ///     Gets the device id of the device.
        /// </summary>
        /// <value>The device id of the device.</value>
        public byte[] DeviceId { get; internal set; }

        /// <summary>
        ///     Gets the BLE identifier.
        /// </summary>
        /// <value>The BLE identifier.</value>
        public int? BleIdentifier { get; internal set; }

        /// <summary>
        ///     Gets the complete name of the local device. This might be missing from the advertisement if the device name is long.
        /// </summary>
        /// <value>The local name.</value>
        public string CompleteLocalName { get; internal set; }

        /// <summary>
        ///     Gets the shortened name of the local device.
        /// </summary>
        public string ShortenedLocalName { get; internal set; }

        /// <summary>
        ///     Gets the ear side for the device. This is the user configured side.
        /// </summary>
        public Side? Side { get; internal set; }

        /// <summary>
        ///     Gets the side detected by the device. This is the side which should be used when pairing.
        /// </summary>
        public Side? DetectedSide { get; internal set; }

        /// <summary>
        ///     Gets the name of the platform.
        /// </summary>
        /// <value>The name of the platform.</value>
        public string PlatformName { get; internal set; }

        /// <summary>
        ///     Gets the operational mode for the device. This is mode in which the hearing device is operating. Essentially FOR
        ///     cleared or non-FOR cleared mode.
        /// </summary>
        public AdvertisementNodeMode? Mode { get; internal set; }

        /// <summary>
        ///     Gets the version of the configuration.
        /// </summary>
        /// <value>The version of the configuration.</value>
        public Version ConfigurationVersion { get; internal set; }

        /// <summary>
        ///     Gets the last fitted id.
        /// </summary>
        /// <value>The last fitted id.</value>
        public uint? LastFittedId { get; internal set; }

        /// <summary>
        ///     Gets a value whether the device still responds to advertisements.
        /// </summary>
        /// <value><c>true</c> if this instance is not discoverable; otherwise, <c>false</c>.</value>
        public bool? IsNotDiscoverable { get; internal set; }

        /// <summary>
        ///     Gets the change bit signal.
        /// </summary>
        /// <value>The change bit signal.</value>
        internal int? ChangeBitSignal { get; set; }

        /// <summary>
        ///     Gets a value indicating whether you can authenticate, that is, this node is active, or someone else has connected to it.
        /// </summary>
        /// <value><c>true</c> if this instance can authenticate; otherwise, <c>false</c>.</value>
        public bool? CanAuthenticate { get; internal set; }

        /// <summary>
        ///     Gets the battery level.
        /// </summary>
        public int? BatteryLevel { get; internal set; }

        /// <summary>
        ///     Gets the name of the device which should be presented to user.
        /// </summary>
        public string DeviceName { get; internal set; }

        /// <summary>
        /// Gets the model of the device.
        /// </summary>
        public string DeviceModel { get; internal set; }

        /// <summary>
        ///     Gets the shortened device ID.
        /// </summary>
        public byte[] ShortenedDeviceId { get; internal set; }

        /// <summary>
        ///     Gets a value indicating whether [bimodal pairing supported].
        /// </summary>
        /// <value><c>true</c> if [bimodal pairing supported]; otherwise, <c>false</c>.</value>
        public bool? IsBimodalPairingSupported { get; internal set; }

        /// <summary>
        /// Gets a value indicating whether [is bimodal paired].
        /// </summary>
        public bool? IsBimodalPaired { get; internal set; }

        /// <summary>
        ///     Gets a value indicating whether [connect and read flag supported].
        /// </summary>
        /// <value><c>true</c> if [connect and read flag supported]; otherwise, <c>false</c>.</value>
        public bool? IsConnectAndReadFlagSupported { get; internal set; }

        /// <summary>
        /// Gets the date modified.
        /// </summary>
        public DateTimeOffset? DateModified { get; internal set; }

        /// <summary>
        ///     Gets the receiver info payload.
        /// </summary>
        public byte[] ReceiverInfoPayload { get; internal set; }

        /// <summary>
        ///     Gets the device configuration.
        /// </summary>
        public DeviceConfiguration? DeviceConfiguration { get; internal set; }

        /// <summary>
        ///     Gets the options for device.
        /// </summary>
        public int? OptionsForDevice { get; internal set; }

        /// <summary>
        ///     Gets the private label.
        /// </summary>
        public int? PrivateLabel { get; internal set; }

        /// <summary>
        ///     Gets the address of the other proximity sensor
        /// </summary>
        public NetworkAddress OtherProximityAddress { get; internal set; }

        /// <summary>
        ///     Gets the address of the own proximity sensor
        /// </summary>
        public NetworkAddress OwnProximityAddress { get; internal set; }

        /// <summary>
        ///     Gets the brand info.
        /// </summary>
        public Brand? BrandInfo { get; internal set; }

        /// <summary>
        ///     Gets the version number for the model data.
        /// </summary>
        public Version FittingBlockVersion { get; internal set; }

        /// <summary>
        ///     Gets the push to detect counter.
        /// </summary>
        public int? PushToDetectCounter { get; internal set; }

        /// <summary>
        ///     Gets the authentication window counter.
        /// </summary>
        public ushort? AuthenticationWindowCounter { get; internal set; }
        
        /// <summary>
        /// Gets the value whether the data (if any) has been read from the device.
        /// </summary>
        public bool DataHasBeenRead { get; internal set; }

        /// <summary>
        ///     Gets the value whether the device is a Flex device.
        /// </summary>
        public bool? IsFlexDevice { get; internal set; }

        /// <summary>
        /// Gets the E2E pairing characteristics.
        /// </summary>
        public E2EPairingCharacteristics E2EPairingCharacteristics { get; internal set; }

        public AdvertisementNode(DeviceType deviceType)
        {
            // This uses local time, not UTC, so comparing it with UTC timestamps needs a
            // conversion.
            LastProcessed = DateTime.Now;
            DeviceType = deviceType;
        }

        #region Manipulation and diagnostics methods

        /// <summary>
        ///     Creates a copy from an identifiers of another node.
        /// </summary>
        /// <param name="node">The node to copy identifiers from.</param>
        /// <returns></returns>
        internal static AdvertisementNode CreateFromIdentifiers(AdvertisementNode node)
        {
            // Only identity and signal fields are copied here. Every other field starts unset, so
            // a later UpdateFrom will keep the target's existing values for those fields.
            var result = new AdvertisementNode(node.DeviceType)
            {
                BleDevice = node.BleDevice,
                NodeDataType = NodeDataType.AdvertisementData,
                RSSI = node.RSSI,
                SerialNumber = node.SerialNumber
            };

            // The array is copied so the new node does not share its buffer with the source node.
            result.DeviceId = node.DeviceId?.ToArray();
            result.DeviceIdentity = node.DeviceIdentity;

            return result;
        }

        /// <summary>
        ///     Updates the node from another node.
        /// </summary>
        /// <param name="node">The node.</param>
        internal void UpdateFrom(AdvertisementNode node)
        {
            // Keep non-null original values for the following props, so in case new valuse are null, they remain unchanged.
            BleDevice = node.BleDevice ?? BleDevice;
            // NodeDataType, RSSI, DataHasBeenRead, E2EPairingCharacteristics, UpdateCounter,
            // DeviceType and LastProcessed are always overwritten, even when the new value is
            // default or null. The other properties keep their old value when the new one is null.
            NodeDataType = node.NodeDataType;
            RSSI = node.RSSI;
            SerialNumber = node.SerialNumber ?? SerialNumber;
            // Byte arrays are copied, so later changes to the source node do not reach this node.
            DeviceId = node.DeviceId?.ToArray() ?? DeviceId;
            DeviceIdentity = node.DeviceIdentity ?? DeviceIdentity;
            BleIdentifier = node.BleIdentifier ?? BleIdentifier;
            CompleteLocalName = node.CompleteLocalName ?? CompleteLocalName;
            ShortenedLocalName = node.ShortenedLocalName ?? ShortenedLocalName;
            Side = node.Side ?? Side;
            DetectedSide = node.DetectedSide ?? DetectedSide;
            PlatformName = node.PlatformName ?? PlatformName;
            Mode = node.Mode ?? Mode;
            ConfigurationVersion = node.ConfigurationVersion ?? ConfigurationVersion;
            LastFittedId = node.LastFittedId ?? LastFittedId;
            IsNotDiscoverable = node.IsNotDiscoverable ?? IsNotDiscoverable;
            ChangeBitSignal = node.ChangeBitSignal ?? ChangeBitSignal;
            CanAuthenticate = node.CanAuthenticate ?? CanAuthenticate;
            BatteryLevel = node.BatteryLevel ?? BatteryLevel;
            DeviceName = node.DeviceName ?? DeviceName;
            DeviceModel = node.DeviceModel ?? DeviceModel;
            ShortenedDeviceId = node.ShortenedDeviceId?.ToArray() ?? ShortenedDeviceId;
            IsBimodalPairingSupported = node.IsBimodalPairingSupported ?? IsBimodalPairingSupported;
            IsBimodalPaired = node.IsBimodalPaired ?? IsBimodalPaired;
            IsConnectAndReadFlagSupported = node.IsConnectAndReadFlagSupported ?? IsConnectAndReadFlagSupported;
            ReceiverInfoPayload = node.ReceiverInfoPayload?.ToArray() ?? ReceiverInfoPayload;
            DeviceConfiguration = node.DeviceConfiguration ?? DeviceConfiguration;
            OptionsForDevice = node.OptionsForDevice ?? OptionsForDevice;
            PrivateLabel = node.PrivateLabel ?? PrivateLabel;
            OtherProximityAddress = node.OtherProximityAddress ?? OtherProximityAddress;
            OwnProximityAddress = node.OwnProximityAddress ?? OwnProximityAddress;
            BrandInfo = node.BrandInfo ?? BrandInfo;
            FittingBlockVersion = node.FittingBlockVersion ?? FittingBlockVersion;
            PushToDetectCounter = node.PushToDetectCounter ?? PushToDetectCounter;
            AuthenticationWindowCounter = node.AuthenticationWindowCounter ?? AuthenticationWindowCounter;
            // A non-nullable bool cannot signal "unknown", so a newer node with false clears an
            // earlier true.
            DataHasBeenRead = node.DataHasBeenRead;
            IsFlexDevice = node.IsFlexDevice ?? IsFlexDevice;
            // Unlike most reference properties, a null here replaces the stored value.
            E2EPairingCharacteristics = node.E2EPairingCharacteristics;
            UpdateCounter = node.UpdateCounter;
            DeviceType = node.DeviceType;
            DateModified = node.DateModified ?? DateModified;
            LastProcessed = node.LastProcessed;
        }

        /// <summary>
        ///     Compares the volatile dynamic data of an advertisement result.
        /// </summary>
        /// <param name="compareTo">The advertisement result.</param>
        /// <returns><c>true</c> if volatile data has been changed, otherwise <c>false</c></returns>
        internal bool DynamicDataChanged(BleAdvertisementResult compareTo)
        {
            // Only signal strength and state flags are compared. Identity fields do not count as a
            // change.
            if (compareTo == null)
            {
                throw new ArgumentNullException(nameof(compareTo));
            }

            // RSSI is always compared, so any signal fluctuation counts as a change.
            if (this.RSSI != compareTo.BleSignalStrengthValue)
            {
                return true;
            }

            // A null value in the result means "not reported" and is not treated as a change. A
            // reported value that differs from a null stored value is a change.
            if (compareTo.IsNotBleDiscoverable != null && this.IsNotDiscoverable != compareTo.IsNotBleDiscoverable)
            {
                return true;
            }

            if (compareTo.CanAuthenticate != null && this.CanAuthenticate != compareTo.CanAuthenticate)
            {
                return true;
            }

            if (compareTo.PushToDetectCounter != null && this.PushToDetectCounter != compareTo.PushToDetectCounter)
            {
                return true;
            }

            if (compareTo.BatteryLevel != null && this.BatteryLevel != compareTo.BatteryLevel)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        ///     Returns a <see cref="string" /> that represents this instance.
        /// </summary>
        /// <returns>
        ///     A <see cref="string" /> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            return
                $"Type: {DeviceType} (#{UpdateCounter}), "
                + $"Serial number: {SerialNumber ?? "<null>"}, BLE Id: {FormatNullable(BleDevice?.DeviceId)}, Device Id: {DeviceId?.ToHexString() ?? "<null>"}, Complete local name: {CompleteLocalName ?? "<null>"}, Shortened local name: {ShortenedLocalName ?? "<null>"}, Side: {FormatNullable(Side)}, Platform: {PlatformName ?? "<null>"}, PushToDetectCounter: {FormatNullable(PushToDetectCounter)}, "
                + $"DataHasBeenRead: {DataHasBeenRead}, "
                + $"IsNotDiscoverable: {FormatNullable(IsNotDiscoverable)}, CanAuthenticate: {FormatNullable(CanAuthenticate)}, "
                + $"IsFlexDevice: {FormatNullable(IsFlexDevice)}, "
                + $"E2EPairingCharacteristics: {FormatReference(E2EPairingCharacteristics)}";
        }

        /// <summary>
        ///     Formats a nullable value, using "&lt;null&gt;" when it has no value.
        /// </summary>
        internal static string FormatNullable<T>(T? nullableValue) where T : struct
        {
            // Shared by ToString so that missing values print as "<null>" instead of an empty
            // string.
            if (nullableValue.HasValue)
            {
                return nullableValue.Value.ToString();
            }

            return "<null>";
        }

        /// <summary>
        ///     Formats a reference, using "&lt;null&gt;" when it is null.
        /// </summary>
        internal static string FormatReference<T>(T nullableValue) where T : class
        {
            if (nullableValue != null)
            {
                return nullableValue.ToString();
            }

            return "<null>";
        }

        #endregion
    }
}
