/*
 * Turns one manufacturer-specific advertisement record into a flat, nullable field set that the
 * rest of the advertisement code can read. Read sorts records by their data type. Hijacked records
 * and Partial6 records keep only the serial number and then stop. Every other type must carry a
 * device identifier before the full field set is filled in. When a configuration version can be
 * derived, the private GenerateDeviceName helper combines identifier, brand, device configuration
 * and version into a display name. Any exception from that helper is logged and then propagates
 * out of Read.
 */
using System;
using System.Linq;
using CyveZo.Ratatosk.Communication.Advertisement.BLE;
using CyveZo.Ratatosk.Communication.Advertisement.Model;
using CyveZo.XPlatform.Ble.Contracts;
using CyveZo.XPlatform.BleIdentifier;

namespace CyveZo.Ratatosk.Communication.Advertisement.Readers
{
    internal static class ManufacturerSpecificDataFieldReader
    {
        /// <summary>
        /// Returns a new ManufacturerSpecificDataFields on every path. The fields that are filled
        /// depend on data.DataType and on whether DeviceIdentifier is present, so callers must
        /// expect most properties to be null for the early-return record types.
        /// </summary>
        public static ManufacturerSpecificDataFields Read(GNSpecificManufacturerData data)
        {
            var parsedData = new ManufacturerSpecificDataFields();

            // PlatformName is copied before the type checks, so it survives every early return; an
            // empty or null name leaves the property null.
            if (!string.IsNullOrEmpty(data.PlatformName))
            {
                parsedData.PlatformName = data.PlatformName;
            }

            // A Hijacked record is the only case that sets Mode, here to NotConnectible. On every
            // other path Mode stays null.
            if (data.DataType == GNSpecificManufacturerData.DataTypes.Hijacked)
            {
                parsedData.Mode = AdvertisementNodeMode.NotConnectible;
                parsedData.SerialNumber = data.SerialNumber;
                Logger.Trace($"Received BLE data from a non-connectible node: SerialNumber: {parsedData.SerialNumber}");
                return parsedData;
            }

            // Partial6 yields only the serial number, and Mode is left null; the trace message
            // calls such a node connectible.
            if (data.DataType == GNSpecificManufacturerData.DataTypes.Partial6)
            {
                parsedData.SerialNumber = data.SerialNumber;
                Logger.Trace($"Received BLE data from a connectible node: SerialNumber: {parsedData.SerialNumber}");
                return parsedData;
            }

            // Captured before the identifier check so that DeviceId is copied only for
            // ServiceMode23 records; every other full record leaves DeviceId null.
            var inServiceMode = data.DataType == GNSpecificManufacturerData.DataTypes.ServiceMode23;

            // Without a device identifier no field beyond PlatformName is set, not even
            // SerialNumber, even though the serial is logged.
            if (!data.DeviceIdentifier.HasValue)
            {
                Logger.Trace($"BLE BleNode is not found on device with serial number {data.SerialNumber}");
                return parsedData;
            }

            parsedData.BleIdentifier = (int)data.DeviceIdentifier.Value;
            if (inServiceMode)
            {
                parsedData.DeviceId = data.DeviceId.ToArray();
            }

            parsedData.Brand = (Brand?)(data.Brand ?? 0);
            parsedData.Side = data.Side != null ? BleConversion.GenerateSide(data.Side) : (Side?)null;
            parsedData.OptionsForDevice = data.OptionsForDevice ?? 0;
            parsedData.OtherProximityAddress = BleConversion.ConvertProximityAddress(data.OtherNetworkId);
            parsedData.OwnProximityAddress = BleConversion.ConvertProximityAddress(data.OwnNetworkId);
            parsedData.PrivateLabel = data.PrivateLabel;
            parsedData.SerialNumber = data.SerialNumber;
            // DateModified and LastFittedId come from the same LastFittingId value: one holds the
            // converted timestamp and the other the raw number, and both are null when it is
            // absent.
            parsedData.DateModified = data.LastFittingId.HasValue ? ((long)data.LastFittingId.Value).ToUniversalTime() : (DateTimeOffset?)null;
            parsedData.DeviceConfiguration = BleConversion.GenerateDeviceConfiguration(data.DeviceReceiverConfig);
            parsedData.ConfigurationVersion = BleConversion.GenerateVersion(data.ReceiverConfigVersion);
            parsedData.LastFittedId = data.LastFittingId;

            // GenerateDeviceName dereferences ConfigurationVersion.Major and Minor, so the name is
            // built only when a version was produced; otherwise DeviceName stays null.
            if (parsedData.ConfigurationVersion != null)
            {
                parsedData.DeviceName = GenerateDeviceName(parsedData);
            }

            Logger.Trace(
                    "Received BLE data:\nBleIdentifier: {0}, Brand:{1}, Side:{2}, OptionsForDevice:{3}, OtherProximityAddress:{4}, OwnProximityAddress:{5}, PrivateLabel:{6}, SerialNumber:{7}, DateModified:{8}, DeviceConfiguration:{9},ConfigurationVersion:{10}, DeviceName:{11}, In-Service-Mode:{12}, DeviceId:{13}",
                    parsedData.BleIdentifier, parsedData.Brand, parsedData.Side, parsedData.OptionsForDevice, parsedData.OtherProximityAddress, parsedData.OwnProximityAddress,
                    parsedData.PrivateLabel, parsedData.SerialNumber, parsedData.DateModified, parsedData.DeviceConfiguration, parsedData.ConfigurationVersion, parsedData.DeviceName, inServiceMode, parsedData.DeviceId == null ? "<null>" : parsedData.DeviceId.ToHexString());

            return parsedData;
        }

        /// <summary>
        /// Throws InvalidOperationException when BleIdentifier, DeviceConfiguration or Brand is
        /// missing. Because Read does not catch it, that failure ends the whole Read call.
        /// </summary>
        private static string GenerateDeviceName(ManufacturerSpecificDataFields data)
        {
            if (!data.BleIdentifier.HasValue || data.DeviceConfiguration.HasValue == false || data.Brand.HasValue == false)
            {
                var exception = new InvalidOperationException("BleIdentifier, DeviceConfiguration and Brand must have a value.");
                Logger.Error(exception, $"Cannot create BleIdentifier from BleIdentifier value: '{data.BleIdentifier}'");
                throw exception;
            }

            try
            {
                // Version Major and Minor are cast to byte, so values above 255 keep only their
                // low 8 bits; for example, Major 300 becomes 44.
                var bleIdentifier = new XPlatform.BleIdentifier.BleIdentifier(data.BleIdentifier.Value)
                {
                    Brand = data.Brand.Value,
                    CalibrationPowerlevel = data.DeviceConfiguration.Value,
                    VersionMajor = (byte)data.ConfigurationVersion.Major,
                    VersionMinor = (byte)data.ConfigurationVersion.Minor
                };

                return bleIdentifier.ToDeviceNameWithBrandAndVersionInfo();
            }
            catch (Exception e)
            {
                // Any failure while building or formatting the identifier is logged with the raw
                // identifier and rethrown unchanged.
                Logger.Error(e, $"Cannot create BleIdentifier from BleIdentifier value: '{data.BleIdentifier}' : {e.Message}");
                throw;
            }
        }

        private static readonly NLog.Logger Logger = NLog.LogManager.GetLogger("CyveZo.Ratatosk.Communication.Advertisement");

        /// <summary>
        /// Result holder whose setters are internal, so only code inside the assembly fills it.
        /// Nullable members mark data absent from the record type that was read.
        /// </summary>
        internal class ManufacturerSpecificDataFields
        {
            public string PlatformName { get; internal set; }

            public AdvertisementNodeMode? Mode { get; internal set; }

            public string SerialNumber { get; internal set; }

            public int? BleIdentifier { get; internal set; }

            public byte[] DeviceId { get; internal set; }

            public Brand? Brand { get; internal set; }

            public Side? Side { get; internal set; }

            public ushort? OptionsForDevice { get; internal set; }

            public NetworkAddress OtherProximityAddress { get; internal set; }

            public NetworkAddress OwnProximityAddress { get; internal set; }

            public ushort? PrivateLabel { get; internal set; }

            public DateTimeOffset? DateModified { get; internal set; }

            public DeviceConfiguration? DeviceConfiguration { get; internal set; }

            public Version ConfigurationVersion { get; internal set; }

            public string DeviceName { get; internal set; }

            public uint? LastFittedId { get; internal set; }
        }
    }
}
