/*
 * Applies the Mi5Muting configuration property by changing one bit in the PMAD_VRF_PSU_MAIN_CFG
 * entry of the HardwareInitData layout item, then saving that item. The Trigger attribute ties
 * TriggerCommandMi5Muting to that property, and the item is found through the blackboard's storage
 * layout.
 */
using CyveZo.Algorithm.Dooku2;
using CyveZo.Ratatosk.NvramLayout;
using CyveZo.Ratatosk.Product;
using System.Linq;

namespace CyveZo.OperatingSystem.Dooku2.Controls
{
    [Property("Mi5Muting", typeof(string), FromConfiguration = true, DefaultValue = "Disabled", AllowedValues = new string[] { "Disabled", "Enabled" }, IsVisibleOn = "GlobalPropertiesProgram")]
    public class Mi5Configuration : BlackboardComponent
    {
        private const string HardwareInitDataItemName = "HardwareInitData";
        private const string PmadVrfPSUConfigName = "PMAD_VRF_PSU_MAIN_CFG";
        // The mask 128 is 0x80, bit 7 of the configuration word; the Disabled value sets it.
        private const short disableMi5Muting = 128;

        [Trigger("Mi5Muting")]
        public void TriggerCommandMi5Muting(string mi5Muting)
        {
            // A null blackboard, layout or item collection, or no item with this display name,
            // ends the call without changes.
            var item = this.Blackboard?.StorageLayout?.LayoutItems?.Values.OfType<HardwareInitDataItem>().FirstOrDefault(li => li.DisplayName == HardwareInitDataItemName);
            if (item == null)
                return;

            if (!item.HardwareConfiguration.ContainsKey(PmadVrfPSUConfigName))
            {
                throw new BlackboardException($"Property {PmadVrfPSUConfigName} wasn't found in layoutitem {HardwareInitDataItemName} (HardwareConfiguration-section)");
            }

            // Only the exact string Enabled clears the bit; Disabled, null or any other text sets
            // it. For example, 0x00C3 becomes 0x0043 when Enabled and stays 0x00C3 when Disabled.
            if (mi5Muting == "Enabled")
            {
                item.HardwareConfiguration[PmadVrfPSUConfigName] = (short)(item.HardwareConfiguration[PmadVrfPSUConfigName] & ~disableMi5Muting);
            }
            else
            {
                item.HardwareConfiguration[PmadVrfPSUConfigName] = (short)(item.HardwareConfiguration[PmadVrfPSUConfigName] | disableMi5Muting);
            }

            // Saving happens only after the bit has been changed, and it passes the instrument's
            // id.
            item.SaveConfigurableProperties<HardwareInitDataItem>(Blackboard.Program.HearingInstrument.GetId());
        }
    }
}
