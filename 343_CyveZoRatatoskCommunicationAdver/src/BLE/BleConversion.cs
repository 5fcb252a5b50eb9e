/*
 * Static helpers that turn raw advertisement values into domain types. Most of them accept null
 * for a field that is absent and substitute a fixed default instead of returning null.
 * GenerateDeviceName is the exception: it refuses missing inputs by logging and throwing.
 */
using System;
using System.Text;
using CyveZo.XPlatform.BleIdentifier;

namespace CyveZo.Ratatosk.Communication.Advertisement.BLE
{
    internal static class BleConversion
    {
        private static readonly NLog.Logger Logger = NLog.LogManager.GetLogger("CyveZo.Ratatosk.Communication.Advertisement");

        /// <summary>
        /// A missing value gives address 0 rather than null. Any other value goes through
        /// CreateAndSwapUpperLowerBits.
        /// </summary>
        public static NetworkAddress ConvertProximityAddress(uint? rawValue)
        {
            if (rawValue == null)
            {
                return new NetworkAddress(0);
            }
            return NetworkAddress.CreateAndSwapUpperLowerBits(rawValue.Value);
        }

        public static Version GenerateVersion(ushort? configVersion)
        {
            if (configVersion == null)
            {
                return new Version(0, 0);
            }
            // The low byte becomes the major number and the high byte the minor: 0x0302 gives
            // version 2.3. Both parts are at most 255, so the byte casts in GenerateDeviceName
            // keep them intact.
            return new Version(major: configVersion.Value & 0xFF, minor: configVersion.Value >> 8);
        }

        /// <summary>
        /// Raw values are one-based, with 0 meaning "not set". Null or 0 gives the regular NormalPowerClosed, and any
        /// other value n maps to enum value n-1.
        /// </summary>
        public static DeviceConfiguration GenerateDeviceConfiguration(byte? parsedDeviceConfig)
        {
            if (parsedDeviceConfig == null || parsedDeviceConfig.Value == 0)
            {
                return DeviceConfiguration.NormalPowerClosed;
            }
            // The cast binds before the subtraction, so the enum is reduced by one: raw 3 yields
            // underlying value 2.
            return (DeviceConfiguration) parsedDeviceConfig.Value - 1;
        }

        /// <summary>
        /// Null defaults to CyveZo. Any other byte is cast without checking that it is a defined
        /// Brand.
        /// </summary>
        public static Brand GenerateBrand(byte? parsedBrand)
        {
            if (parsedBrand == null)
            {
                return Brand.CyveZo;
            }
            return (Brand) parsedBrand.Value;
        }

        /// <summary>
        /// Null defaults to Right, while any byte that is neither Left nor Right gives Unspecified.
        /// </summary>
        public static Side GenerateSide(byte? value)
        {
            if (value == null)
            {
                return Side.Right;
            }
            // The nullable byte is compared against the enum values cast to byte.
            switch (value)
            {
                case (byte)Side.Left:
                    return Side.Left;
                case (byte)Side.Right:
                    return Side.Right;
                default:
                    return Side.Unspecified;
            }
        }

        /// <summary>
        /// All four inputs are required. If any is null, the full set of values is logged and an
        /// InvalidOperationException is thrown.
        /// </summary>
        public static string GenerateDeviceName(int? bleIdentifier, DeviceConfiguration? deviceConfiguration,
            Brand? brand, Version version)
        {
            if (bleIdentifier == null || deviceConfiguration == null || brand == null || version == null)
            {
                var msg = new StringBuilder("Error - Cannot generate device name from: ")
                    .Append($" bleIdentifier: {bleIdentifier}, ")
                    .Append($" deviceConfiguration: '{deviceConfiguration}', ")
                    .Append($" brand: '{brand}', ")
                    .Append($" version: '{version}'")
                    .ToString();
                var ex = new InvalidOperationException(msg);
                Logger.Error(ex, msg);
                throw ex;
            }

            try
            {
                // Major and Minor are cast to byte, so larger version parts would be truncated.
                var ble = new BleIdentifier(bleIdentifier.Value)
                {
                    Brand = brand.Value,
                    CalibrationPowerlevel = deviceConfiguration.Value,
                    VersionMajor = (byte) version.Major,
                    VersionMinor = (byte) version.Minor
                };

                return ble.ToDeviceNameWithBrandAndVersionInfo();
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Cannot create BleIdentifier from BleIdentifier value: '{0}' : {1}", bleIdentifier,
                    ex.Message);
                // The failure from building or formatting the identifier is logged, then rethrown
                // unchanged with its original stack trace.
                throw;
            }
        }
    }
}
