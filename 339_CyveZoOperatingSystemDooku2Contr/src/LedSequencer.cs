/*
 * Maps two boolean configuration properties, Os.IsLedPlayerEnabled and
 * Os.IsLedPlayerStatusEnabled, onto firmware variables stored as short values. Each property has a
 * static encoder that writes 1 for true and 0 for false. Its decoder finds the variable by name in
 * a firmware variable list and turns it back into a bool. The attributes bind encoders and
 * decoders to the property names and default both properties to true.
 */
using CyveZo.Ratatosk.Product;
using System;
using System.Linq;
using System.Text;
using CyveZo.Ratatosk.Communication;

namespace CyveZo.OperatingSystem.Dooku2.Controls
{
    [Property("Os.IsLedPlayerEnabled", typeof(bool), DefaultValue = true, FromConfiguration = true, IsVisibleOn = "GlobalPropertiesProgram")]
    [Property("Os.IsLedPlayerStatusEnabled", typeof(bool), DefaultValue = true, FromConfiguration = true, IsVisibleOn = "GlobalPropertiesProgram")]
    public class LedSequencer : BlackboardComponent
    {
        /// <summary>
        /// The encoder and decoder of each property must use the same name, or decoding finds
        /// nothing.
        /// </summary>
        private const string EnableName = "osLedSignalingEnable";
        private const string StatusEnabledName = "osLedSignalingStatusEnabled";

    
        #region Property Encoder / Decoder

        [PropertyEncoder("Os.IsLedPlayerEnabled")]
        public static FirmwareVariable IsLedPlayerEnabledEncoder(bool isLedPlayerEnabled)
        {
            return new FirmwareVariable(EnableName, (isLedPlayerEnabled == true) ? (short)1 : (short)0);
        }

        [PropertyDecoder("Os.IsLedPlayerEnabled")]
        public static bool? IsLedPlayerEnabledDecoder(System.Collections.ObjectModel.ReadOnlyCollection<FirmwareVariable> vars)
        {
            // Only the first variable with this name counts. If none is present the result is null
            // rather than false, so a missing value stays distinguishable from a disabled one.
            var setting = vars.FirstOrDefault(va => va.Name == EnableName);

            // Only exactly 1 reads as true; 0, or any other value such as 2, reads as false.
            if (setting != null)
                return ((short)setting.Value == 1);

            return null;
        }

        [PropertyEncoder("Os.IsLedPlayerStatusEnabled")]
        public static FirmwareVariable IsLedPlayerStatusEnabledEncoder(bool isLedPlayerStatusEnabled)
        {
            return new FirmwareVariable(StatusEnabledName, (isLedPlayerStatusEnabled == true) ? (short)1 : (short)0);
        }

        [PropertyDecoder("Os.IsLedPlayerStatusEnabled")]
        public static bool? IsLedPlayerStatusEnabledDecoder(System.Collections.ObjectModel.ReadOnlyCollection<FirmwareVariable> vars)
        {
            // Uses the same rule as the enable decoder: the first match wins, an absent variable
            // gives null, and only 1 is true.
            var setting = vars.FirstOrDefault(va => va.Name == StatusEnabledName);

            if (setting != null)
                return ((short)setting.Value == 1);

            return null;
        }
        #endregion
    }
}
