/*
 * Maps DeviceConfiguration values to and from short abbreviations and display names by forwarding
 * every call to one shared generic handler, and ConstantLookUps reaches its power-level lookups
 * and conversions through this class.
 */
using CyveZo.XPlatform.BleIdentifier.Helpers;
using CyveZo.XPlatform.BleIdentifier.Organization;
using System.Collections.ObjectModel;

namespace CyveZo.XPlatform.BleIdentifier
{
    public static class DevicePowerLevelHelper
    {
        /// <summary>
        /// Created once, before any static member of this class is first used, and shared by both
        /// tables and both conversions below.
        /// </summary>
        private static readonly BlePropertyHandler<DeviceConfiguration> _BlePropertyHandler = new BlePropertyHandler<DeviceConfiguration>();

        public static ReadOnlyDictionary<DeviceConfiguration, string> DevicePowerLevelsLookUp => _BlePropertyHandler.EnumToAbbreviationLookUp;
        public static ReadOnlyDictionary<DeviceConfiguration, string> DevicePowerLevelsDisplayLookUp => _BlePropertyHandler.EnumToDisplayNameLookUp;


        public static string DevicePowerLevelEnumToAbbreviation(DeviceConfiguration deviceConfiguration)
        {
            return _BlePropertyHandler.EnumToAbbreviation(deviceConfiguration);
        }

        public static DeviceConfiguration DevicePowerLevelAbbreviationToEnum(string abbreviation)
        {
            return _BlePropertyHandler.AbbreviationToEnum(abbreviation);
        }
    }
}
