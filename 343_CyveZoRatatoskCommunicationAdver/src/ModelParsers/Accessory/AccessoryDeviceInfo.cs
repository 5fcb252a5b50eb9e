/*
 * Holds decoded accessory device information as read-only values set once in the constructor. The
 * constructor rejects a negative battery level and a null serial number or firmware version but
 * leaves the other values unchecked. ToString lists every property by name for log output.
 */
using System;
using CyveZo.XPlatform.BleIdentifier;

namespace CyveZo.Ratatosk.Communication.Advertisement.ModelParsers.Accessory
{
    internal class AccessoryDeviceInfo
    {
        public int FormatVersion { get; private set; }
        public Brand Brand { get; private set; }
        public int BleIdentifier { get; private set; }
        public string SerialNumber { get; private set; }
        public Version FirmwareVersion { get; private set; }
        public int BatteryLevel { get; private set; }

        public AccessoryDeviceInfo(int formatVersion,
            Brand brand,
            int bleIdentifier,
            string serialNumber,
            Version firmwareVersion,
            int batteryLevel)
        {
            // Zero is allowed; only negatives are rejected, and no upper bound is enforced here.
            if (batteryLevel < 0)
                throw new ArgumentOutOfRangeException(nameof(batteryLevel));

            FormatVersion = formatVersion;
            Brand = brand;
            BleIdentifier = bleIdentifier;
            SerialNumber = serialNumber ?? throw new ArgumentNullException(nameof(serialNumber));
            FirmwareVersion = firmwareVersion ?? throw new ArgumentNullException(nameof(firmwareVersion));
            BatteryLevel = batteryLevel;
        }

        /// <summary>
        /// Output reads like "FormatVersion: 1, Brand: ...", with each name and value pair
        /// separated by a comma and a space.
        /// </summary>
        public override string ToString()
        {
            return
                $"{nameof(FormatVersion)}: {FormatVersion}, " +
                $"{nameof(Brand)}: {Brand}, " +
                $"{nameof(BleIdentifier)}: {BleIdentifier}, " +
                $"{nameof(SerialNumber)}: {SerialNumber}, " +
                $"{nameof(FirmwareVersion)}: {FirmwareVersion}, " +
                $"{nameof(BatteryLevel)}: {BatteryLevel}";
        }
    }
}
