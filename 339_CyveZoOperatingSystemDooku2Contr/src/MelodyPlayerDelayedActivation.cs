/*
 * Links two shared configuration properties for melody player delayed activation to firmware
 * variables. The enable flag goes through ToBool on the way out and FromBool on the way back. The
 * length is written and read as a raw short. Both decoders search a firmware variable list by name
 * and return null when the variable is absent, which lets callers tell a missing setting from a
 * stored one.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Text;

namespace CyveZo.OperatingSystem.Dooku2.Controls
{
    using CyveZo.Algorithm.Dooku2;
    using CyveZo.Ratatosk.Product;

    /// <summary>
    /// Control for dealing with Delayed Activation of available audio vendors
    /// in the firmware. 
    /// </summary>
    [Property("MelodyPlayer.DelayedActivationEnable", typeof(bool), IsShared = true, IsVisibleOn = "GlobalPropertiesProgram", FromConfiguration = true, DefaultValue = false)]
    [Property("MelodyPlayer.DelayedActivationLength", typeof(short), IsShared = true, IsVisibleOn = "GlobalPropertiesProgram", FromConfiguration = true, DefaultValue = 2, MinValue = 1, MaxValue = 2)]
    public class MelodyPlayerDelayedActivation : BlackboardComponent
    {
        /// <summary>
        /// Each encoder and its matching decoder must use the same firmware variable name.
        /// </summary>
        private const string DelayedActivationName = "DelayedActivationEnable";
        private const string DelayedActivationLength = "DelayedActivationLength";

        #region Property Encoder / Decoder

        [PropertyEncoder("MelodyPlayer.DelayedActivationEnable")]
        public static FirmwareVariable DelayedActivationEnableEncoder(bool setting)
        {
            return new FirmwareVariable(DelayedActivationName, setting.ToBool());
        }

        [PropertyDecoder("MelodyPlayer.DelayedActivationEnable")]
        public static bool? DelayedActivationEnableDecoder(System.Collections.ObjectModel.ReadOnlyCollection<FirmwareVariable> vars)
        {
            // The first variable with the matching name wins; its value is cast to short before
            // FromBool turns it back into a bool.
            var setting = vars.FirstOrDefault(va => va.Name == DelayedActivationName);

            if (setting != null)
                return ((short)setting.Value).FromBool();

            return null;
        }

        [PropertyEncoder("MelodyPlayer.DelayedActivationLength")]
        public static FirmwareVariable DelayedActivationLengthEncoder(short setting)
        {
            // The attribute declares a range of 1 to 2 with default 2, but this encoder passes the
            // short through as given; for example, 5 is written as 5.
            return new FirmwareVariable(DelayedActivationLength, setting);
        }

        [PropertyDecoder("MelodyPlayer.DelayedActivationLength")]
        public static short? DelayedActivationLengthDecoder(System.Collections.ObjectModel.ReadOnlyCollection<FirmwareVariable> vars)
        {
            var setting = vars.FirstOrDefault(va => va.Name == DelayedActivationLength);

            // The stored short is returned unchanged, with no range applied on read.
            if (setting != null)
                return (short)setting.Value;

            return null;
        }

        #endregion
    }
}
