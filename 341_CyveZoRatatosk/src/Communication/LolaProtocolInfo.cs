/*
 * Parses LoLA protocol info bytes into a protocol info version, a LoLA version, and a map that
 * gives each LolaLcds member its LoLaCharacteristicDetails. Parse is the only way to build an
 * instance. The map can be queried per LCD or rendered as display text, which uses each enum
 * field's Description where one exists.
 */
namespace CyveZo.Ratatosk.Communication
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Reflection;

    /// <summary>
    /// Represents the protocol info of LoLA Configuration.
    /// </summary>
    public class LolaProtocolInfo
    {
        /// <summary>
        /// A byte in the data maps straight to one of these values. A byte above 3 is still cast
        /// and becomes an unnamed value.
        /// </summary>
        public enum LoLaCharacteristicDetails
        {
            [Description("Not Supported")]NotSupported = 0,
            [Description("Plaintext")]Unencrypted = 1,
            [Description("Encrypted (Global Stream)")]EncryptedGlobalStream = 2,
            [Description("Encrypted (Special Stream)")]EncryptedSpecialStream = 3
        }

        /// <summary>
        /// Parse reads one byte per member in value order, and the values here are the implicit 0–7
        /// in declaration order. Reordering or inserting members changes which byte each LCD is
        /// read from.
        /// </summary>
        public enum LolaLcds
        {
            [Description("LoLA Operation LCD")]LolaOperation,
            [Description("LoLA DSP Error LCD")]LolaDspError,
            [Description("LoLA Radio Error LCD")]LolaRadioError,
            [Description("LoLA Persisted Error LCD")]LolaPersistedError,
            [Description("LoLA Device Id LCD")]LolaDeviceId,
            [Description("LoLA Info LCD")]LolaInfo,
            [Description("LoLA Protocol Info LCD")]LolaProtocolInfo,
            [Description("LoLA Certificate LCD")]LolaCertificate
        };

        private static readonly Version MinimumProtocolVersion = new Version(1, 0);

        private readonly IDictionary<LolaLcds, LoLaCharacteristicDetails> _lcdMap;

        private IReadOnlyDictionary<string, string> _displayProperties;

        /// <summary>
        /// Gets the protocol info version.
        /// </summary>
        public Version ProtocolInfoVersion { get; }

        /// <summary>
        /// Gets the LoLA version.
        /// </summary>
        public Version LolaVersion { get; }

        private LolaProtocolInfo(Version protocolInfoVersion, Version lolaVersion, IDictionary<LolaLcds, LoLaCharacteristicDetails> lcdMap)
        {
            ProtocolInfoVersion = protocolInfoVersion;
            LolaVersion = lolaVersion;
            _lcdMap = lcdMap;
        }

        /// <summary>
        /// Parse the array into a LoLA Protocol structure.
        /// </summary>
        /// <param name="data">Data to parse.</param>
        /// <returns></returns>
        public static LolaProtocolInfo Parse(byte[] data)
        {
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }
            if (data.Length<2)
            {
                throw new CommunicationException("Incompatible LoLA Protocol format");
            }
            
            // Bytes 0 and 1 give the protocol info version as major.minor.
            var protocolInfoVersion = new Version(data[0], data[1]);
            if (protocolInfoVersion < MinimumProtocolVersion)
            {
                throw new CommunicationException("Incompatible LoLA Protocol version: {0}. Version {1} or higher expected", protocolInfoVersion, MinimumProtocolVersion);
            }
            
            // Bytes 2 and 3 give the LoLA version.
            var lolaVersion = new Version(data[2], data[3]);

            var lcdMap = new Dictionary<LolaLcds, LoLaCharacteristicDetails>();
            // LolaOperation is read from byte 4 and LolaCertificate from byte 11, so a full block
            // spans at least 12 bytes.
            var index = 4; // first byte after 'header'
            foreach (LolaLcds lcd in Enum.GetValues(typeof(LolaLcds)))
            {
                lcdMap[lcd] = (LoLaCharacteristicDetails)data[index++];
            }

            return new LolaProtocolInfo(protocolInfoVersion, lolaVersion, lcdMap);
        }

        /// <summary>
        /// Gets the LoLA LCD configuration.
        /// </summary>
        public LoLaCharacteristicDetails? GetLolaLcd(LolaLcds lcd)
        {
            LoLaCharacteristicDetails d;
            // Parse fills every named member, so null comes back only for an LolaLcds value
            // outside the named ones.
            return _lcdMap.TryGetValue(lcd, out d) ? (LoLaCharacteristicDetails?) d : null;
        }

        /// <summary>
        /// Gets properties used for display
        /// </summary>
        /// <returns>the properties</returns>
        public IReadOnlyDictionary<string, string> GetDisplayProperties()
        {
            // Built once and cached. The data behind it never changes after Parse.
            if (_displayProperties == null)
            {
                var rawMap = new Dictionary<string, string>();

                rawMap["Protocol Info Version"] = ProtocolInfoVersion.ToString();
                rawMap["Lola Version"] = LolaVersion.ToString();

                foreach (var kvp in _lcdMap)
                {
                    // Description text is used where present, e.g. key "LoLA Info LCD" with value
                    // "Encrypted (Global Stream)" for byte 2. Unnamed values fall back to their
                    // number.
                    var key = GetDescription(kvp.Key) ?? kvp.Key.ToString();
                    var value = GetDescription(kvp.Value) ?? kvp.Value.ToString();
                    rawMap[key] = value;
                }

                _displayProperties = rawMap;
            }
            return _displayProperties;
        }

        private static string GetDescription(Enum value)
        {
            // For a value with no named field, GetField returns null and so does this method.
            var attributes = value.GetType().GetField(value.ToString())?.GetCustomAttribute<DescriptionAttribute>();
            // Null also when the field exists but carries no DescriptionAttribute.
            return attributes?.Description;
        }
    }
}
