/*
 * Maps two boolean LED-signalling properties, both defaulting to true and loaded from
 * configuration, to and from the firmware variables osLedSignalingEnable and
 * osLedSignalingStatusEnabled.
 */
using System.Collections.ObjectModel;
using System.Linq;
using CyveZo.Ratatosk.Product;

namespace CyveZo.Ratatosk.Platforms.OperatingSystem.Dooku1
{
    [Property("Os.IsLedPlayerEnabled", typeof(bool), DefaultValue = true, FromConfiguration = true, IsVisibleOn = "GlobalPropertiesProgram")]
    [Property("Os.IsLedPlayerStatusEnabled", typeof(bool), DefaultValue = true, FromConfiguration = true, IsVisibleOn = "GlobalPropertiesProgram")]
    public class LedSequencer : BlackboardComponent
    {
        private const string EnableName = "osLedSignalingEnable";
        private const string StatusEnabledName = "osLedSignalingStatusEnabled";

        [PropertyEncoder("Os.IsLedPlayerEnabled")]
        public static FirmwareVariable IsLedPlayerEnabledEncoder(bool isLedPlayerEnabled)
        {
            // Encoded as a short, 1 for true and 0 for false.
            return new FirmwareVariable(EnableName, (short)(isLedPlayerEnabled ? 1 : 0));
        }
        [PropertyDecoder("Os.IsLedPlayerEnabled")]
        public static bool? IsLedPlayerEnabledDecoder(ReadOnlyCollection<FirmwareVariable> vars)
        {
            // Decoding returns true only for exactly 1, so any other stored value reads as false,
            // and it returns null when the variable is absent from the collection. The value must
            // be a boxed short for the unboxing cast to succeed.
            var variable = vars.FirstOrDefault(va => va.Name == EnableName);
            if (variable != null)
                return ((short)variable.Value) == 1;
            return null;
        }

        [PropertyEncoder("Os.IsLedPlayerStatusEnabled")]
        public static FirmwareVariable IsLedPlayerStatusEnabledEncoder(bool isLedPlayerStatusEnabled)
        {

            return new FirmwareVariable(StatusEnabledName, (short)(isLedPlayerStatusEnabled ? 1 : 0));
        }
        [PropertyDecoder("Os.IsLedPlayerStatusEnabled")]
        public static bool? IsLedPlayerStatusEnabledDecoder(ReadOnlyCollection<FirmwareVariable> vars)
        {
            // Same rules as the enable decoder, applied to the status variable.
            var variable = vars.FirstOrDefault(va => va.Name == StatusEnabledName);
            if (variable != null)
                return ((short)variable.Value) == 1;
            return null;
        }
    }
}
