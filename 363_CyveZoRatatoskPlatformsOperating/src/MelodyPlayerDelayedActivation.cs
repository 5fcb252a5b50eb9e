/*
 * Maps two shared melody player settings, the delayed activation flag and its length, to and from
 * firmware variables through attribute-tagged static encoders and decoders. Each encoder builds a
 * FirmwareVariable under a fixed symbol name. Each decoder looks that name up in the variables it
 * is given and returns null when the name is absent.
 */
using System;
using System.Linq;
using CyveZo.Ratatosk.Product;

namespace CyveZo.Ratatosk.Platforms.OperatingSystem.Palpatine6
{
    /// <summary>
    /// Represents engine/settings requiring software init. 
    /// </summary>

    // required properties

    [CyveZo.Ratatosk.Product.Property("MelodyPlayer.DelayedActivationEnable", typeof(bool), IsShared = true, IsVisibleOn = "GlobalPropertiesProgram", FromConfiguration = true, DefaultValue = false)]
    [CyveZo.Ratatosk.Product.Property("MelodyPlayer.DelayedActivationLength", typeof(short), IsShared = true, IsVisibleOn = "GlobalPropertiesProgram", FromConfiguration = true, DefaultValue=1, MinValue=1, MaxValue=2)]

    public class MelodyPlayerDelayedActivation : CyveZo.Ratatosk.Product.BlackboardComponent
    {
        /// <summary>
        /// Firmware symbol names that the encoders write and the decoders look up.
        /// </summary>
        private const string DelayedActivationName = "osDelayedActivationEnable";
        private const string DelayedActivationLength = "osDelayedActivationLength";
        
        // Encoders and decoders based on attributed names

        [CyveZo.Ratatosk.Product.PropertyEncoder("MelodyPlayer.DelayedActivationEnable")]
        public static FirmwareVariable DelayedActivationEnableEncoder(bool setting)
        {
            // True is stored as the short 1 and false as 0.
            return new FirmwareVariable(DelayedActivationName, (short)(setting==true ? 1 : 0));
        }

        [CyveZo.Ratatosk.Product.PropertyDecoder("MelodyPlayer.DelayedActivationEnable")]
        public static new bool? DelayedActivationEnableDecoder(System.Collections.ObjectModel.ReadOnlyCollection<CyveZo.Ratatosk.Product.FirmwareVariable> vars)
        {
            // Any nonzero stored value reads back as enabled.
            FirmwareVariable variable = vars.FirstOrDefault(va => va.Name == DelayedActivationName);
            if (variable != null)
                return (short)variable.Value != 0;

            return null;
        }

        [CyveZo.Ratatosk.Product.PropertyEncoder("MelodyPlayer.DelayedActivationLength")]
        public static FirmwareVariable DelayedActivationLengthEncoder(short setting)
        {
            // The value is passed through as it is; the range of 1 to 2 comes only from the
            // property attribute.
            return new FirmwareVariable(DelayedActivationLength, setting);
        }

        [CyveZo.Ratatosk.Product.PropertyDecoder("MelodyPlayer.DelayedActivationLength")]
        public static new short? DelayedActivationLengthDecoder(System.Collections.ObjectModel.ReadOnlyCollection<CyveZo.Ratatosk.Product.FirmwareVariable> vars)
        {
            // Returns the stored short as it is, or null when the variable is missing.
            FirmwareVariable variable = vars.FirstOrDefault(va => va.Name == DelayedActivationLength);
            if (variable != null)
                return (short)variable.Value;

            return null;
        }
	}
}
