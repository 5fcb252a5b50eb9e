/*
 * Maps two shared melody-player configuration properties onto firmware variables: an on/off switch
 * for delayed activation and the activation length. The switch goes through the ToBool and
 * FromBool extensions, while the length is written and read as a plain short. Each decoder finds
 * its variable by name and returns null when it is missing.
 */
using CyveZo.Algorithm.Dooku3;
using CyveZo.Ratatosk.Product;
using System.Collections.ObjectModel;
using System.Linq;

namespace CyveZo.OperatingSystem.Dooku3.Controls
{
    [Property("MelodyPlayer.DelayedActivationEnable", typeof(bool), IsShared = true, IsVisibleOn = "GlobalPropertiesProgram", FromConfiguration = true, DefaultValue = false)]
    [Property("MelodyPlayer.DelayedActivationLength", typeof(short), IsShared = true, IsVisibleOn = "GlobalPropertiesProgram", FromConfiguration = true, DefaultValue = 2, MinValue = 1, MaxValue = 2)]
    public class MelodyPlayerDelayedActivation : BlackboardComponent
    {
        #region Fields
        private const string DelayedActivationName = "DelayedActivationEnable";
        /// <summary>
        /// Holds the name of the firmware variable, not a length value.
        /// </summary>
        private const string DelayedActivationLength = "DelayedActivationLength";
        #endregion

        //Property: MelodyPlayer.DelayedActivationEnable
        [PropertyEncoder("MelodyPlayer.DelayedActivationEnable")]
        public static FirmwareVariable DelayedActivationEnableEncoder(bool setting)
        {
            return new FirmwareVariable(DelayedActivationName, setting.ToBool());
        }

        [PropertyDecoder("MelodyPlayer.DelayedActivationEnable")]
        public static bool? DelayedActivationEnableDecoder(ReadOnlyCollection<FirmwareVariable> vars)
        {
            FirmwareVariable v = vars.FirstOrDefault(va => va.Name == DelayedActivationName);
            if (v != null)
            {
                return ((short)v.Value).FromBool();
            }
            return null;
        }

        //Property: MelodyPlayer.DelayedActivationLength  
        [PropertyEncoder("MelodyPlayer.DelayedActivationLength")]
        public static FirmwareVariable DelayedActivationLengthEncoder(short setting)
        {
            // The value is passed on as given. The 1 to 2 range is declared in the property
            // attribute, and nothing here clamps it.
            return new FirmwareVariable(DelayedActivationLength, setting); 
        }

        [PropertyDecoder("MelodyPlayer.DelayedActivationLength")]
        public static short? DelayedActivationLengthDecoder(ReadOnlyCollection<FirmwareVariable> vars)
        {
            // A variable that is present is cast straight to short. A missing one yields null
            // rather than the default of 2.
            FirmwareVariable v = vars.FirstOrDefault(va => va.Name == DelayedActivationLength);
            if (v != null)
            {
                return (short)v.Value;
            }
            return null;
        }
        
    }
}
