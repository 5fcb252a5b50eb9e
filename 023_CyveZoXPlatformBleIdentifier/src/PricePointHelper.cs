using CyveZo.XPlatform.BleIdentifier.Helpers;
using CyveZo.XPlatform.BleIdentifier.Organization;
using System.Collections.ObjectModel;

namespace CyveZo.XPlatform.BleIdentifier
{
    /// <summary>
    /// Static wrapper for PricePoint. All members forward to the one shared handler instance.
    /// </summary>
    public static class PricePointHelper
    {
        private static readonly BlePropertyHandler<PricePoint> _BlePropertyHandler = new BlePropertyHandler<PricePoint>();

        public static ReadOnlyDictionary<PricePoint, string> PricePointsLookUp => _BlePropertyHandler.EnumToAbbreviationLookUp;
        public static ReadOnlyDictionary<PricePoint, string> PricePointsDisplayLookUp => _BlePropertyHandler.EnumToDisplayNameLookUp;

        /// <summary>
        /// Per discussion with design serious bandwidth issue exists in BLE. As 2 hearing aids are
        /// being read and bonded at the same time, the follwoing abbreviation for CDI is used
        /// for testing purposes. 
        /// </summary>
        public static readonly PricePoint CdiPricePoint = PricePoint.GenericFacePlate;

        /// <summary>
        /// Conversions use the abbreviation table; CdiPricePoint is a separate value and is not
        /// used by them.
        /// </summary>
        public static string PricePointEnumToAbbreviation(PricePoint pricePoint)
        {
            return _BlePropertyHandler.EnumToAbbreviation(pricePoint);
        }

        public static PricePoint PricePointAbbreviationToEnum(string abbreviation)
        {
            return _BlePropertyHandler.AbbreviationToEnum(abbreviation);
        }
    }
}
