/*
 * Picks the data template for a wireless accessory entry from its pairing state and its accessory
 * type, choosing among the three templates assigned as properties.
 */
using CyveZo.Fuse.Common;
using System.Windows;
using System.Windows.Controls;

namespace CyveZo.Fuse.UI.CustomControls
{
    public class AccessoryTemplateSelector : DataTemplateSelector
    {
        public DataTemplate UnpairedTemplate { get; set; }
        public DataTemplate PairedTemplate { get; set; }
        public DataTemplate PairedSpouseMicrophoneTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            WirelessAccessory wa = item as WirelessAccessory;

            // Items that aren't a WirelessAccessory, or that have no Accessory, get null, so this
            // selector supplies no template for them.
            if (wa == null || wa.Accessory == null)
            {
                return null;
            }

            // Any state other than Paired uses the unpaired template whatever the accessory type;
            // only paired spouse microphones get their own template.
            if (wa.PairingState == PairingState.Paired)
            {
                if (wa.Accessory.Type == FuseAccessoryType.SpouseMicrophone)
                {
                    return PairedSpouseMicrophoneTemplate;
                }
                else
                {
                    return PairedTemplate;
                }
            }
            else
            {
                return UnpairedTemplate;
            }
        }
    }
}
