using System;
using System.Linq;
using CyveZo.Ratatosk.NvramLayout;
using CyveZo.Ratatosk.Product;
using CyveZo.Ratatosk;


namespace CyveZo.OperatingSystem.Dooku3.Controls
{    
    /// <summary>
    /// Default behaviour handler for "AudioOutputBoost" property 
    /// </summary>
    [PropertyAttribute("AudioOutputBoost", typeof(string), FromConfiguration = true, DefaultValue = "Disabled", AllowedValues = new string[] { "Disabled", "Enabled" }, IsVisibleOn = "GlobalPropertiesProgram")]
    public class AudioOutputBoost : BlackboardComponent
    {
        private const string ConfigurationDataItemName = "ConfigurationData";
        private const string DSPNoiseShaperConfigName = "DSP_AUDIO_OUTPUT_NS_CONFIG";
        // Bit mask for the boost flag in the noise-shaper config, e.g. 0x0005 | 2 gives 0x0007,
        // and 0x0007 & ~2 gives 0x0005.
        private const short EnableBoost = (short)2;
        /// <summary>
        /// Trigger for "AudioOutputBoost" property
        /// </summary>
        /// <param name="audioOutputBoosted">Expected type string</param>
        [TriggerAttribute("AudioOutputBoost")]
        public void TriggerCommandAudioOutputBoost(string audioOutputBoosted)
        {
            // Null-conditional chain; with no blackboard, layout or matching "ConfigurationData"
            // item the trigger does nothing at all, including no save.
            HardwareInitDataItem hwIniItem = Blackboard?.StorageLayout?.LayoutItems?.Values.OfType<HardwareInitDataItem>().FirstOrDefault(li => li.DisplayName == ConfigurationDataItemName);
            if (hwIniItem != null)
            {
                // Only the boost bit is toggled, so the key must already exist; its other bits are
                // kept by the OR and AND-NOT below.
                if (!hwIniItem.HardwareConfiguration.ContainsKey(AudioOutputBoost.DSPNoiseShaperConfigName))
                {
                    //If the config data for the layoutItem "ConfigurationData" don't contain the key "DSP_AUDIO_OUTPUT_NS_CONFIG", we are unable to change it, and will return with an exception
                    throw new BlackboardException("Property " + AudioOutputBoost.DSPNoiseShaperConfigName + " wasn't found in layoutitem " + ConfigurationDataItemName + " (HardwareConfiguration-section)");
                }
                // Any value other than exactly "Enabled" (also null or different casing) clears
                // the boost bit.
                if (audioOutputBoosted == "Enabled")
                {
                    //Add flag to hardwareconfiguration
                    hwIniItem.HardwareConfiguration[AudioOutputBoost.DSPNoiseShaperConfigName] |= AudioOutputBoost.EnableBoost;
                }
                else
                {
                    //Remove flag from hardwareconfiguration
                    hwIniItem.HardwareConfiguration[AudioOutputBoost.DSPNoiseShaperConfigName] &= ~AudioOutputBoost.EnableBoost;
                }
                //Make sure new changes in HardwareConfiguration is written
                hwIniItem.SaveConfigurableProperties<HardwareInitDataItem>(this.Blackboard.Program.HearingInstrument.GetId());
            }
        }
    }
}
