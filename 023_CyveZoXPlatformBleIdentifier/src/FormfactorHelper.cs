/*
 * Translates FormFactor values to and from abbreviations and display names, and each member passes
 * straight through to one static handler instance.
 */
using CyveZo.XPlatform.BleIdentifier.Helpers;
using CyveZo.XPlatform.BleIdentifier.Organization;
using System.Collections.ObjectModel;

namespace CyveZo.XPlatform.BleIdentifier
{
    public static class FormfactorHelper
    {
        private static readonly BlePropertyHandler<FormFactor> _BlePropertyHandler = new BlePropertyHandler<FormFactor>();

        public static ReadOnlyDictionary<FormFactor, string> FormFactorsLookUp => _BlePropertyHandler.EnumToAbbreviationLookUp;
        public static ReadOnlyDictionary<FormFactor, string> FormFactorsDisplayLookUp => _BlePropertyHandler.EnumToDisplayNameLookUp;

        /// <summary>
        /// Declared with this, so it can also be called as
        /// formFactor.FormFactorEnumToAbbreviation(), unlike the reverse conversion below, which is
        /// a plain static call.
        /// </summary>
        public static string FormFactorEnumToAbbreviation(this FormFactor formFactor)
        {
            return _BlePropertyHandler.EnumToAbbreviation(formFactor);
        }

        public static FormFactor FormFactorAbbreviationToEnum(string abbreviation)
        {
            return _BlePropertyHandler.AbbreviationToEnum(abbreviation);
        }
    }
}
