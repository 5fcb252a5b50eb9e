/*
 * Chooses the beam-width template for a FeatureValue from its FeatureValueId, mapping Narrow,
 * Medium and Wide to the matching template properties.
 */
using CyveZo.Fuse.DomainFeatures;
using System.Windows;
using System.Windows.Controls;

namespace CyveZo.Talrelio
{
    public class BeamTemplateSelector : DataTemplateSelector
    {
        public DataTemplate WideBeamTemplate { get; set; }
        public DataTemplate MediumBeamTemplate { get; set; }
        public DataTemplate NarrowBeamTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (item != null && item is FeatureValue)
            {
                switch((item as FeatureValue).FeatureValueId)
                {
                    case "Narrow":
                        return NarrowBeamTemplate;
                    case "Medium":
                        return MediumBeamTemplate;
                    case "Wide":
                        return WideBeamTemplate;
                }
            }

            // Null results for non-FeatureValue items, for unknown IDs, and when the matching
            // template property was never set.
            return null;
        }
    }
}
