/*
 * Toggles one flag bit in the DSP_AUDIO_OUTPUT_NS_CONFIG entry of the HardwareInitData layout item
 * whenever the AudioOutputBoost property changes. It then saves the item's configurable properties
 * under the hearing instrument's id. Other bits in the entry are kept.
 */
using System;
using System.Linq;
using CyveZo.Ratatosk.NvramLayout;
using CyveZo.Ratatosk.Product;

namespace CyveZo.OperatingSystem.Dooku2.Controls
{
    [Property("AudioOutputBoost", typeof (string), FromConfiguration = true, DefaultValue = "Disabled", AllowedValues = new[] {"Disabled", "Enabled"}, IsVisibleOn = "GlobalPropertiesProgram")]
    public class AudioOutputBoost : BlackboardComponent
    {
        private const string HardwareInitDataItemName = "HardwareInitData";
        private const string DSPNoiseShaperConfigName = "DSP_AUDIO_OUTPUT_NS_CONFIG";
        // Mask for bit 1 of the noise shaper configuration word.
        private const short EnableBoost = 2;

        [Trigger("AudioOutputBoost")]
        public void TriggerCommandAudioOutputBoost(string audioOutputBoosted)
        {
            // Find HardwareInitData layout item
            var hardwareInitDataItem = Blackboard?.StorageLayout?.LayoutItems?.Values.OfType<HardwareInitDataItem>()
                .FirstOrDefault(li => li.DisplayName == HardwareInitDataItemName);

            // A missing blackboard, layout or HardwareInitData item ends the call silently. A
            // present item that lacks the config key throws instead.
            if (hardwareInitDataItem == null)
            {
                return;
            }

            // Verify need items in layout item
            if (!hardwareInitDataItem.HardwareConfiguration.ContainsKey(DSPNoiseShaperConfigName))
            {
                throw new BlackboardException("Property DSP_AUDIO_OUTPUT_NS_CONFIG wasn't found in layoutitem HardwareInitData (HardwareConfiguration-section)");
            }

            // Update HardwareConfiguration section
            if (audioOutputBoosted == "Enabled")
            {
                // OR sets only the boost bit. For example, 0x0005 becomes 0x0007.
                hardwareInitDataItem.HardwareConfiguration[DSPNoiseShaperConfigName] =
                    (short)(hardwareInitDataItem.HardwareConfiguration[DSPNoiseShaperConfigName] | EnableBoost);
            }
            else
            {
                // Any value other than "Enabled" clears the bit. For example, 0x0007 & ~2 gives
                // 0x0005.
                hardwareInitDataItem.HardwareConfiguration[DSPNoiseShaperConfigName] =
                    (short)(hardwareInitDataItem.HardwareConfiguration[DSPNoiseShaperConfigName] & ~EnableBoost);
            }

            // Blackboard is not null here, because the item lookup above went through it.
            hardwareInitDataItem.SaveConfigurableProperties<HardwareInitDataItem>(Blackboard.Program.HearingInstrument.GetId());
        }
    }
}
