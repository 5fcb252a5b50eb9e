/*
 * Turns the Mi5Muting configuration value into the PMAD_MI_MutingEnabled entry of the
 * ConfigurationData hardware-init layout item, then saves that item for the current instrument.
 */
using CyveZo.Ratatosk.NvramLayout;
using CyveZo.Ratatosk.Product;
using System.Linq;

namespace CyveZo.OperatingSystem.Dooku3.Controls
{
    [Property("Mi5Muting", typeof(string), FromConfiguration = true, DefaultValue = "Enabled", AllowedValues = new string [] { "Disabled", "Enabled" }, IsVisibleOn = "GlobalPropertiesProgram")]
    public class Mi5Configuration : BlackboardComponent
    {
        #region Fields
        private const string ConfigurationDataItemName = "ConfigurationData";
        private const string MiMutingConfig = "PMAD_MI_MutingEnabled";
        #endregion


        [Trigger("Mi5Muting")]
        public void TriggerCommandMi5Muting(string mi5Muting)
        {
            // If the blackboard, storage layout or layout items are null, or no matching item
            // exists, the trigger returns without changing anything.
            var hardwareInitDataItem = this.Blackboard?.StorageLayout?.LayoutItems?.Values.OfType<HardwareInitDataItem>().FirstOrDefault(li => li.DisplayName == ConfigurationDataItemName);

            if (hardwareInitDataItem == null)
                return;

            if (!hardwareInitDataItem.HardwareConfiguration.ContainsKey(MiMutingConfig))
                throw new BlackboardException($"Property {MiMutingConfig} wasn't found in LayoutItem ConfigurationData (HardwareConfiguration-section)");

            // Only the exact string "Enabled" writes 1; "Disabled" or any other text writes 0.
            if (mi5Muting == "Enabled")
                hardwareInitDataItem.HardwareConfiguration[MiMutingConfig] = 1;
            else
                hardwareInitDataItem.HardwareConfiguration[MiMutingConfig] = 0;

            // Saves the changed item under the hearing instrument's id.
            hardwareInitDataItem.SaveConfigurableProperties<HardwareInitDataItem>(this.Blackboard.Program.HearingInstrument.GetId());
        }


    }
}
