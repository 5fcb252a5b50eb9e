/*
 * Converts WirelessConfiguration values to and from short abbreviations and display names through
 * one static handler, and backs the wireless lookups that ConstantLookUps exposes.
 */
using CyveZo.XPlatform.BleIdentifier.Helpers;
using CyveZo.XPlatform.BleIdentifier.Organization;
using System.Collections.ObjectModel;

namespace CyveZo.XPlatform.BleIdentifier
{
    public static class WirelessHelper
    {
        /// <summary>
        /// Built once for the class; both tables and both conversions read from it.
        /// </summary>
        private static readonly BlePropertyHandler<WirelessConfiguration> _BlePropertyHandler = new BlePropertyHandler<WirelessConfiguration>();

        public static ReadOnlyDictionary<WirelessConfiguration, string> WirelessConfigurationLookUp => _BlePropertyHandler.EnumToAbbreviationLookUp;
        public static ReadOnlyDictionary<WirelessConfiguration, string> WirelessConfigurationDisplayLookUp => _BlePropertyHandler.EnumToDisplayNameLookUp;


        public static string WirelessConfigurationEnumToAbbreviation(WirelessConfiguration wirelessConfiguration)
        {
            return _BlePropertyHandler.EnumToAbbreviation(wirelessConfiguration);
        }

        /// <summary>
        /// ConstantLookUps calls this method by the exact name
        /// WirelessConfiguratioAbbreviationToEnum, so renaming it here means renaming that call
        /// too.
        /// </summary>
        public static WirelessConfiguration WirelessConfiguratioAbbreviationToEnum(string abbreviation)
        {
            return _BlePropertyHandler.AbbreviationToEnum(abbreviation);
        }
    }
}
