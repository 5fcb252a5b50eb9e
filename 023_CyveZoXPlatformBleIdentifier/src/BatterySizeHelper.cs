using System.Collections.ObjectModel;
using System.Linq;
using CyveZo.XPlatform.BleIdentifier.Helpers;
using CyveZo.XPlatform.BleIdentifier.Attributes;

namespace CyveZo.XPlatform.BleIdentifier
{
    /// <summary>
    /// Provides info about battery size indication.
    /// </summary>
    public static class BatterySizeHelper
    {
        /// <summary>
        /// A lookup from the <see cref="BatterySize"/> enum to their abbreviation as <see cref="string"/>.
        /// </summary>
        /// <remarks>
        /// <see cref="ReadOnlyDictionary{TKey,TValue}"/> is used in order to prevent modification.
        /// </remarks>
        public static ReadOnlyDictionary<BatterySize, string> BatterySizesLookUp => _BlePropertyHandler.EnumToAbbreviationLookUp;

        /// <summary>
        /// A lookup from the <see cref="BatterySize"/> enum to their display name as <see cref="string"/>.
        /// </summary>
        /// <remarks>
        /// <see cref="ReadOnlyDictionary{TKey,TValue}"/> is used in order to prevent modification.
        /// </remarks>
        public static ReadOnlyDictionary<BatterySize, string> BatterySizesDisplayLookUp => _BlePropertyHandler.EnumToDisplayNameLookUp;

        /// <summary>
        /// Converts: <see cref="BatterySize"/> to a <see cref="string" /> abbreviation.
        /// </summary>
        /// <param name="batterySize">The <see cref="BatterySize"/> enum to convert.</param>
        /// <returns>The <see cref="BatterySize"/> abbreviation as a string.</returns>
        public static string BatterySizeEnumToAbbreviation(BatterySize batterySize)
        {
            // Uses the same handler table as BatterySizesLookUp, so encoding and the parser's
            // candidate check agree.
            return _BlePropertyHandler.EnumToAbbreviation(batterySize);
        }

        /// <summary>
        /// Converts: <see cref="BatterySize"/> abbreviation to a <see cref="BatterySize" /> object.
        /// </summary>
        /// <param name="abbreviation">The <see cref="BatterySize"/> abbreviation to convert.</param>
        /// <returns>The <paramref name="abbreviation"/> as a <see cref="BatterySize" /> object.</returns>
        public static BatterySize BatteryAbbreviationToEnum(string abbreviation)
        {
            // Called with the two- or three-character battery code the device-name parser has
            // already cut out.
            return _BlePropertyHandler.AbbreviationToEnum(abbreviation);
        }

        /// <summary>
        /// Shared by every member of this class so lookups and conversions stay consistent.
        /// </summary>
        private static readonly BlePropertyHandler<BatterySize> _BlePropertyHandler = new BlePropertyHandler<BatterySize>();
    }
}
