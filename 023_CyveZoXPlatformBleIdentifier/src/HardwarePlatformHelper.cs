/*
 * Converts HardwarePlatform values to and from short abbreviations and display names; all members
 * share one static handler, and ConstantLookUps forwards its hardware platform lookups here.
 */
using CyveZo.XPlatform.BleIdentifier.Helpers;
using CyveZo.XPlatform.BleIdentifier.Organization;
using System.Collections.ObjectModel;

namespace CyveZo.XPlatform.BleIdentifier
{
    public static class HardwarePlatformHelper
    {
        private static readonly BlePropertyHandler<HardwarePlatform> _BlePropertyHandler = new BlePropertyHandler<HardwarePlatform>();

        /// <summary>
        /// Expression-bodied, so each read asks the handler again instead of keeping a copy of the
        /// dictionary in this class.
        /// </summary>
        public static ReadOnlyDictionary<HardwarePlatform, string> HardwarePlatformsLookUp => _BlePropertyHandler.EnumToAbbreviationLookUp;
        public static ReadOnlyDictionary<HardwarePlatform, string> HardwarePlatformsDisplayLookUp => _BlePropertyHandler.EnumToDisplayNameLookUp;

        public static string HardwarePlatformLookUpEnumToAbbreviation(HardwarePlatform hardwarePlatform)
        {
            return _BlePropertyHandler.EnumToAbbreviation(hardwarePlatform);
        }

        public static HardwarePlatform HardwarePlatformAbbreviationToEnum(string abbreviation)
        {
            return _BlePropertyHandler.AbbreviationToEnum(abbreviation);
        }
    }
}
