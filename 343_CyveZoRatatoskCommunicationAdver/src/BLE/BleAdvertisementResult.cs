/*
 * Turns one BLE advertisement into a snapshot of parsed device fields. The constructor does all
 * the parsing once, and properties stay null when no source supplies them. Parsing first picks a
 * mode from the advertised service UUIDs and the connectability flag. It then reads
 * manufacturer-specific data, and after that service data, through field readers, so a field found
 * in both ends up with the service-data value. ToAdvertisementNode copies the properties into an
 * AdvertisementNode, either a minimal identity-only form or the full set, and reads the local
 * names from the store at that moment.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyveZo.Ratatosk.Communication.Advertisement.AD;
using CyveZo.Ratatosk.Communication.Advertisement.AD.Types;
using CyveZo.Ratatosk.Communication.Advertisement.Model;
using CyveZo.Ratatosk.Communication.Advertisement.Readers;
using CyveZo.XPlatform.Ble.Contracts;
using CyveZo.XPlatform.BLE.TALDERIO.Contracts;
using CyveZo.XPlatform.BleIdentifier;
using CyveZo.XPlatform.Transform;

namespace CyveZo.Ratatosk.Communication.Advertisement.BLE
{
    public class BleAdvertisementResult
    {
        /// <summary>
        /// Uses the same logger name as the factory and conversion helpers, so their messages share
        /// one log category.
        /// </summary>
        private static readonly NLog.Logger Logger = NLog.LogManager.GetLogger("CyveZo.Ratatosk.Communication.Advertisement");
        /// <summary>
        /// Source of every parsed field; it is also read again by ToAdvertisementNode for the local
        /// names, so the store must stay valid for this object's lifetime.
        /// </summary>
        private readonly IAdStore _adStore;
        public int? BleIdentifier { get; private set; }
        public IBleDevice BleDevice { get; internal set; }
        public byte[] DeviceId { get; private set; }
        public byte[] ShortenedDeviceId { get; private set; }
        public AdvertisementNodeMode? Mode { get; private set; }
        public Brand? Brand { get; private set; }
        public string DeviceName { get; private set; }
        public string SerialNumber { get; private set; }
        public Side? Side { get; private set; }
        public int? OptionsForDevice { get; private set; }
        public int? PrivateLabel { get; private set; }
        public string PlatformName { get; private set; }
        /// <summary>
        /// Holds the wrapped manufacturer records used for parsing; it stays null when the
        /// advertisement has no manufacturer data.
        /// </summary>
        internal GNSpecificManufacturerData RawManufacturerData { get; private set; }
        public NetworkAddress OwnProximityAddress { get; private set; }
        public NetworkAddress OtherProximityAddress { get; private set; }
        public DateTimeOffset? DateModified { get; private set; }
        public DeviceConfiguration? DeviceConfiguration { get; private set; }
        public Version ConfigurationVersion { get; private set; }
        public bool? IsNotBleDiscoverable { get; private set; }
        /// <summary>
        /// Not nullable: it is always taken from the device's RSSI during construction and is not
        /// refreshed afterwards.
        /// </summary>
        public int BleSignalStrengthValue { get; private set; }
        public int? BatteryLevel { get; private set; }
        public bool? ConnectAndReadFlag { get; private set; }
        public int? ChangeBitSignal { get; private set; }
        public uint? LastFittedId { get; private set; }
        public int? PushToDetectCounter { get; private set; }
        public bool? CanAuthenticate { get; private set; }

        /// <summary>
        /// A null device or store throws ArgumentNullException. The store must be assigned before
        /// ParseAdvertisingPackets runs, because parsing reads only from it.
        /// </summary>
        public BleAdvertisementResult(IBleDevice bleDevice, IAdStore adStore)
        {
            BleDevice = bleDevice ?? throw new ArgumentNullException(nameof(bleDevice));
            _adStore = adStore ?? throw new ArgumentNullException(nameof(adStore));

            ParseAdvertisingPackets(bleDevice);
        }

        /// <summary>
        /// With minimal true the node gets only the device, RSSI, serial number, device id and
        /// mode; with false it gets every parsed field. Id arrays are copied with ToArray, so
        /// changing the node's array leaves this result's array untouched.
        /// </summary>
        public AdvertisementNode ToAdvertisementNode(bool minimal)
        {
            if (minimal)
            {
                // NodeDataType is not set here, so it keeps whatever AdvertisementNode assigns by
                // default.
                var minimalAdvertisementNode = new AdvertisementNode(DeviceType.HearingInstrument)
                {
                    BleDevice = BleDevice,
                    RSSI = BleSignalStrengthValue,
                    SerialNumber = SerialNumber,
                    DeviceId = DeviceId?.ToArray(),
                    Mode = Mode
                };

                return minimalAdvertisementNode;
            }
            else
            {
                var advertisementNode = new AdvertisementNode(DeviceType.HearingInstrument)
                {

                    BleDevice = BleDevice,
                    NodeDataType = NodeDataType.AdvertisementData,
                    RSSI = BleSignalStrengthValue,
                    SerialNumber = SerialNumber,
                    DeviceName = DeviceName,
                    ChangeBitSignal = ChangeBitSignal,
                    DeviceId = DeviceId?.ToArray(),
                    CompleteLocalName = _adStore.CompleteLocalName,
                    ShortenedLocalName = _adStore.ShortenedLocalName,
                    OtherProximityAddress = OtherProximityAddress,
                    OwnProximityAddress = OwnProximityAddress,
                    PlatformName = PlatformName,
                    ConfigurationVersion = ConfigurationVersion,
                    PushToDetectCounter = PushToDetectCounter,
                    LastFittedId = LastFittedId,
                    BleIdentifier = BleIdentifier,
                    IsConnectAndReadFlagSupported = ConnectAndReadFlag,
                    IsNotDiscoverable = IsNotBleDiscoverable,
                    CanAuthenticate = CanAuthenticate ?? !IsNotBleDiscoverable,
                    DeviceConfiguration = DeviceConfiguration,
                    DateModified = DateModified,
                    PrivateLabel = PrivateLabel,
                    OptionsForDevice = OptionsForDevice,
                    ShortenedDeviceId = ShortenedDeviceId?.ToArray(),
                    BatteryLevel = BatteryLevel,
                    Mode = Mode,
                    BrandInfo = Brand,
                    Side = Side,
                    DetectedSide = Side
                };

                return advertisementNode;
            }
        }

        /// <summary>
        /// The order of steps matters: service UUIDs set an initial mode, the non-connectable flag
        /// can replace it, and manufacturer data and then service data can each overwrite it again.
        /// </summary>
        private void ParseAdvertisingPackets(IBleDevice device)
        {
            var serviceUuids = _adStore.GetServiceUuids();
            // The first match wins, checked in the order DFU, HDI, then LEA service UUID. If none
            // matches, Mode stays null.
            if (serviceUuids.Contains(BleDfuCharacteristics.DfuServiceUuid))
            {
                Mode = AdvertisementNodeMode.Dfu;
            }
            else if (serviceUuids.Contains(HdiServiceCharacteristics.HdiServiceUuid))
            {
                Mode = AdvertisementNodeMode.Service;
            }
            else if (serviceUuids.Contains(BleLeaCharacteristics.ServiceUuid))
            {
                Mode = AdvertisementNodeMode.Normal;
            }

            // A non-connectable advertisement overrides whatever mode the service UUIDs gave.
            if (_adStore.AdvertisementType.HasFlag(AdvertisementTypes.NonConnectableIndication))
            {
                Mode = AdvertisementNodeMode.NotConnectible;
            }

            var manufacturerSpecificData = _adStore.GetManufacturerSpecificData();
            if (manufacturerSpecificData.Any())
            {
                // Mode is forced to Normal when still unset, so Mode is always non-null at the
                // next call and the manufacturer parser interprets the bytes in a concrete mode.
                if (Mode == null)
                {
                    Mode = AdvertisementNodeMode.Normal;
                }
                ParseManufacturerSpecificData(manufacturerSpecificData, Mode.GetValueOrDefault());
            }

            // Service data is parsed after manufacturer data, so any field both supply ends up
            // with the service-data value.
            var serviceData = _adStore.GetServiceData();
            if (serviceData.Any())
            {
                ParseServiceSpecificData(serviceData);
            }

            // Always assigned, so after construction this property is never null.
            IsNotBleDiscoverable = !_adStore.IsDiscoverable;

            BleSignalStrengthValue = device.Rssi;
        }

        /// <summary>
        /// Each property is overwritten only when the reader produced a value, so values already
        /// taken from manufacturer data survive when service data lacks that field.
        /// </summary>
        private void ParseServiceSpecificData(IEnumerable<ServiceData> data)
        {
            var fieldReader = ServiceSpecificDataFieldReader.Read(data);

            if (fieldReader.BatteryLevel != null)
            {
                BatteryLevel = fieldReader.BatteryLevel.Value;
            }
            if (fieldReader.Mode != null)
            {
                // This can replace the mode derived from UUIDs, the non-connectable flag or
                // manufacturer data.
                Mode = fieldReader.Mode.Value;
            }
            if (fieldReader.ConnectAndReadFlag != null)
            {
                ConnectAndReadFlag = fieldReader.ConnectAndReadFlag.Value;
            }
            if (fieldReader.ConnectAndReadFlag != null)
            {
                ChangeBitSignal = fieldReader.ChangeBitSignal;
            }
            if (fieldReader.ShortenedDeviceId != null)
            {
                ShortenedDeviceId = fieldReader.ShortenedDeviceId;
            }
            if (fieldReader.CompleteDeviceId != null)
            {
                DeviceId = fieldReader.CompleteDeviceId;
            }
            if (fieldReader.Side != null)
            {
                Side = fieldReader.Side.Value;
            }
            if (fieldReader.Brand != null)
            {
                Brand = fieldReader.Brand.Value;
            }
            if (fieldReader.BleIdentifier != null)
            {
                BleIdentifier = fieldReader.BleIdentifier.Value;
            }
            if (fieldReader.DeviceConfiguration.HasValue)
            {
                DeviceConfiguration = fieldReader.DeviceConfiguration.Value;
            }
            if (fieldReader.HardwarePlatform != null)
            {
                PlatformName = fieldReader.HardwarePlatform;
            }
            if (fieldReader.ConfigurationVersion != null)
            {
                ConfigurationVersion = fieldReader.ConfigurationVersion;
            }
            if (fieldReader.DeviceName != null)
            {
                DeviceName = fieldReader.DeviceName;
            }
            if (fieldReader.PushToDetectCounter != null)
            {
                PushToDetectCounter = fieldReader.PushToDetectCounter.Value;
            }
            if (fieldReader.SerialNumber != null)
            {
                SerialNumber = fieldReader.SerialNumber;
            }
            if (fieldReader.CanAuthenticate != null)
            {
                CanAuthenticate = fieldReader.CanAuthenticate.Value;
            }
            // A name is built only as a last resort: neither source gave a DeviceName, and both
            // BleIdentifier and Brand are known. ConfigurationVersion is passed through and may
            // still be null. This fallback runs only when the advertisement has service data.
            if (string.IsNullOrEmpty(DeviceName))
            {
                if (BleIdentifier != null)
                {
                    if (Brand != null)
                    {
                        DeviceName =
                            Logger.GetDeviceNameFromBleIdentifier(BleIdentifier.Value, Brand.Value, ConfigurationVersion);
                        // Returning here skips the trace message below, which is meant only for
                        // the case where no name could be built.
                        return;
                    }
                }
                // Reached when the name is still empty and either the identifier or the brand is
                // missing.
                Logger.Trace(SerialNumber + " : Cannot construct DeviceName without BleIdentifer and Brand");
            }
        }

        /// <summary>
        /// The additional-data bytes of every manufacturer record are wrapped together and
        /// interpreted according to the mode chosen earlier.
        /// </summary>
        private void ParseManufacturerSpecificData(IEnumerable<ManufacturerSpecificData> manufacturerSpecificData, AdvertisementNodeMode mode)
        {
            GNSpecificManufacturerData gnmd = new GNSpecificManufacturerData(manufacturerSpecificData.Select(m => m.AdditionalData.ToArray()), mode);
            RawManufacturerData = gnmd;

            var fieldReader = ManufacturerSpecificDataFieldReader.Read(gnmd);
            // Same rule as for service data: a property is only overwritten when the reader found
            // the field.
            if (fieldReader.PlatformName != null)
            {
                PlatformName = fieldReader.PlatformName;
            }
            if (fieldReader.Mode != null)
            {
                Mode = fieldReader.Mode.Value;
            }
            if (fieldReader.SerialNumber != null)
            {
                SerialNumber = fieldReader.SerialNumber;
            }
            if (fieldReader.BleIdentifier != null)
            {
                BleIdentifier = fieldReader.BleIdentifier.Value;
            }
            if (fieldReader.DeviceId != null)
            {
                DeviceId = fieldReader.DeviceId;
            }
            if (fieldReader.Brand != null)
            {
                Brand = fieldReader.Brand;
            }
            if (fieldReader.Side != null)
            {
                Side = fieldReader.Side.Value;
            }
            if (fieldReader.OptionsForDevice != null)
            {
                // The reader's value is explicitly converted to int before storing.
                OptionsForDevice = (int)fieldReader.OptionsForDevice;
            }
            if (fieldReader.OtherProximityAddress != null)
            {
                OtherProximityAddress = fieldReader.OtherProximityAddress;
            }
            if (fieldReader.OwnProximityAddress != null)
            {
                OwnProximityAddress = fieldReader.OwnProximityAddress;
            }
            if (fieldReader.PrivateLabel != null)
            {
                PrivateLabel = (int)fieldReader.PrivateLabel;
            }
            if (fieldReader.DateModified != null)
            {
                DateModified = fieldReader.DateModified;
            }
            if (fieldReader.DeviceConfiguration != null)
            {
                DeviceConfiguration = fieldReader.DeviceConfiguration.Value;
            }
            if (fieldReader.ConfigurationVersion != null)
            {
                ConfigurationVersion = fieldReader.ConfigurationVersion;
            }
            if (fieldReader.DeviceName != null)
            {
                DeviceName = fieldReader.DeviceName;
            }
            if (fieldReader.LastFittedId != null)
            {
                LastFittedId = fieldReader.LastFittedId;
            }
        }
    }
}
