/*
 * Connects two shared melody-player settings to firmware variables: an enable flag, default false,
 * and a length, default 2 and limited to 1–2 by its property attribute. Each encoder builds one
 * FirmwareVariable; each decoder looks its variable up by name and returns null when it is absent.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using CyveZo.Algorithm.Dooku1;
using CyveZo.Ratatosk.Product;
using CyveZo.Ratatosk.Product.Environment;

namespace CyveZo.Ratatosk.Platforms.OperatingSystem.Dooku1
{
    [Property("MelodyPlayer.DelayedActivationEnable", typeof(bool), IsShared = true, IsVisibleOn = "GlobalPropertiesProgram", FromConfiguration = true, DefaultValue = false)]
    [Property("MelodyPlayer.DelayedActivationLength", typeof(short), IsShared = true, IsVisibleOn = "GlobalPropertiesProgram", FromConfiguration = true, DefaultValue = 2, MinValue = 1, MaxValue = 2)]
    public class MelodyPlayerDelayedActivation : BlackboardComponent
    {
        private const string DelayedActivationName = "DelayedActivationEnable";
        private const string DelayedActivationLength = "DelayedActivationLength";

        #region Encoders/Decoders

        [PropertyEncoder("MelodyPlayer.DelayedActivationEnable")]
        public static FirmwareVariable DelayedActivationEnableEncoder(bool setting)
        {
            // The bool is turned into the stored value by the ToBool extension, and
            // DelayedActivationEnableDecoder reverses it with FromBool on a short.
            return new FirmwareVariable(DelayedActivationName, setting.ToBool());
        }

        [PropertyDecoder("MelodyPlayer.DelayedActivationEnable")]
        public static bool? DelayedActivationEnableDecoder(ReadOnlyCollection<FirmwareVariable> vars)
        {
            var variable = vars.FirstOrDefault(va => va.Name == DelayedActivationName);
            if (variable != null)
                return ((short)variable.Value).FromBool();
            return null;
        }

        [PropertyEncoder("MelodyPlayer.DelayedActivationLength")]
        public static FirmwareVariable DelayedActivationLengthEncoder(short setting)
        {
            // The length is stored unchanged; its 1–2 range is declared on the property and is not
            // checked here.
            return new FirmwareVariable(DelayedActivationLength, setting);
        }

        [PropertyDecoder("MelodyPlayer.DelayedActivationLength")]
        public static short? DelayedActivationLengthDecoder(ReadOnlyCollection<FirmwareVariable> vars)
        {
            var variable = vars.FirstOrDefault(va => va.Name == DelayedActivationLength);
            // Unboxing requires the stored value to be a short; it is returned as is.
            if (variable != null)
                return ((short)variable.Value);
            return null;
        }

        #endregion
    }
}
