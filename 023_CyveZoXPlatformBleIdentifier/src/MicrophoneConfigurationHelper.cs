/*
 * Provides MicrophoneConfiguration lookups in both directions, as abbreviations and as display
 * names, by delegating to one static handler instance built when the class is first used.
 */
using CyveZo.XPlatform.BleIdentifier.Helpers;
using CyveZo.XPlatform.BleIdentifier.Organization;
using System.Collections.ObjectModel;

namespace CyveZo.XPlatform.BleIdentifier
{
    public static class MicrophoneConfigurationHelper
    {
        private static readonly BlePropertyHandler<MicrophoneConfiguration> _BlePropertyHandler = new BlePropertyHandler<MicrophoneConfiguration>();

        /// <summary>
        /// Both tables come from the same handler: this one gives abbreviations and the next gives
        /// display names.
        /// </summary>
        public static ReadOnlyDictionary<MicrophoneConfiguration, string> MicrophoneConfigurationLookUp => _BlePropertyHandler.EnumToAbbreviationLookUp;
        public static ReadOnlyDictionary<MicrophoneConfiguration, string> MicrophoneConfigurationDisplayLookUp => _BlePropertyHandler.EnumToDisplayNameLookUp;


        public static string MicrophoneConfigurationEnumToAbbreviation(MicrophoneConfiguration microphoneConfiguration)
        {
            return _BlePropertyHandler.EnumToAbbreviation(microphoneConfiguration);
        }

        /// <summary>
        /// The inverse of the method above, routed through the same handler.
        /// </summary>
        public static MicrophoneConfiguration MicrophoneConfigurationAbbreviationToEnum(string abbreviation)
        {
            return _BlePropertyHandler.AbbreviationToEnum(abbreviation);
        }
    }
}
