/*
 * Converts ModelExtension values to and from abbreviations and display names, and each call
 * forwards to one shared static handler that ConstantLookUps also reaches through this class.
 */
using CyveZo.XPlatform.BleIdentifier.Helpers;
using CyveZo.XPlatform.BleIdentifier.Organization;
using System.Collections.ObjectModel;

namespace CyveZo.XPlatform.BleIdentifier
{
    public static class ModelExtensionHelper
    {
        /// <summary>
        /// Initialized before any static member here is first used; every lookup below reads from
        /// this one instance.
        /// </summary>
        private static readonly BlePropertyHandler<ModelExtension> _BlePropertyHandler = new BlePropertyHandler<ModelExtension>();

        public static ReadOnlyDictionary<ModelExtension, string> ModelExtensionLookUp => _BlePropertyHandler.EnumToAbbreviationLookUp;
        public static ReadOnlyDictionary<ModelExtension, string> ModelExtensionDisplayLookUp => _BlePropertyHandler.EnumToDisplayNameLookUp;

        public static string ModelExtensionEnumToAbbreviation(ModelExtension modelExtension)
        {
            return _BlePropertyHandler.EnumToAbbreviation(modelExtension);
        }

        public static ModelExtension ModelExtensionAbbreviationToEnum(string abbreviation)
        {
            return _BlePropertyHandler.AbbreviationToEnum(abbreviation);
        }


    }
}
