/*
 * Maps two boolean configuration properties, LED player enable and LED player status enable, onto
 * 16-bit firmware variables that hold 1 or 0. Each encoder builds its named variable from the
 * bool. Each decoder searches a variable list for the same name constant, so an encoder and its
 * decoder must keep using the same name.
 */
using System.Collections.ObjectModel;
using System.Linq;
using CyveZo.Ratatosk.Product;

namespace CyveZo.OperatingSystem.Dooku3.Controls
{
    [Property("Os.IsLedPlayerEnabled", typeof(bool), DefaultValue = true, FromConfiguration = true, IsVisibleOn = "GlobalPropertiesProgram")]
    [Property("Os.IsLedPlayerStatusEnabled", typeof(bool), DefaultValue = true, FromConfiguration = true, IsVisibleOn = "GlobalPropertiesProgram")]
    public class LedSequencer : BlackboardComponent
    {
        #region Fields
        private const string EnableName = "osLedSignalingEnable";
        private const string StatusEnabledName = "osLedSignalingStatusEnabled";
        #endregion

        [PropertyEncoder("Os.IsLedPlayerEnabled")]
        public static FirmwareVariable IsLedPlayerEnabledEncoder(bool isLedPlayerEnabled)
        {
            return new FirmwareVariable(EnableName, (short)(isLedPlayerEnabled ? 1 : 0));
        }
        [PropertyDecoder("Os.IsLedPlayerEnabled")]
        public static bool? IsLedPlayerEnabledDecoder(ReadOnlyCollection<FirmwareVariable> vars)
        {
            // A missing variable gives null, so the caller can tell "not present" apart from
            // false. Only a stored value of exactly 1 reads as true, so 2 or -1 decode to false.
            FirmwareVariable v = vars.FirstOrDefault(va => va.Name == EnableName);
            if (v != null)
            {
                return ((short)v.Value == 1);
            }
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
            // Same lookup as the enable decoder, but for the status variable; a missing variable
            // gives null.
            FirmwareVariable v = vars.FirstOrDefault(va => va.Name == StatusEnabledName);
            if (v != null)
            {
                return ((short)v.Value == 1);
            }
            return null;
        }
    }
}
