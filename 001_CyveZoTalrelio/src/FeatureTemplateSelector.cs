/*
 * Chooses a DataTemplate for either a raw IFeature or a feature view model. View models are
 * unwrapped first: hidden ones get FeatureNotApplicable, and MicBalanceFeaturesViewModel gets the
 * group template. BasicFeatureViewModel, including LegacyMicBalanceFeaturesViewModel, yields its
 * Feature. The feature's value kind then picks the template, with a few feature IDs given
 * dedicated templates.
 */
using CyveZo.Fuse.DomainFeature.Interfaces;
using CyveZo.Fuse.DomainFeatures;
using CyveZo.Fuse.UI.FittingControls.ViewModels;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace CyveZo.Talrelio
{
    public class FeatureTemplateSelector : DataTemplateSelector
    {
        public DataTemplate FeatureBoolDataType { get; set; }
        public DataTemplate FeatureEnumDataType { get; set; }
        public DataTemplate FeatureMelodyDataType { get; set; }
        public DataTemplate FeatureNotApplicable { get; set; }
        public DataTemplate FeatureOnOffRangeDataType { get; set; }
        public DataTemplate FeatureGroupDataType { get; set; }
        public DataTemplate FeatureBeamwidthType { get; set; }
        public DataTemplate FeatureFrequencyLoweringType { get; set; }
        public DataTemplate FeatureBassType { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // The fallback for null items, unrecognized view model types, hidden features and
            // features that match no test below.
            DataTemplate result = FeatureNotApplicable;

            if (item != null)
            {
                IFeature feature = (item is IFeature) ? (item as IFeature) : null;
                // The IsVisible check on the view model runs before any type test, so even a
                // hidden mic-balance group gets FeatureNotApplicable.
                if (feature == null && item is AbsractFeatureViewModel)
                {
                    if (!(item as AbsractFeatureViewModel).IsVisible)
                    {
                        return FeatureNotApplicable;
                    }

                    if (item is MicBalanceFeaturesViewModel)
                    {
                        return FeatureGroupDataType;
                    }
                    else if (item is BasicFeatureViewModel)
                    {
                        feature = (item as BasicFeatureViewModel).Feature;
                    }
                }

                // Checks run in order: a bool Value wins over a non-empty Values list, which wins
                // over the Melody and OnOffRange type tests. So a MelodyFeature that has Values
                // gets a list-based template.
                if (feature != null && feature.IsVisible)
                {
                    // Determine what type of Feature we are dealing with, and return the proper
                    // DataTemplate 
                    if (feature.Value != null && feature.Value is bool)
                    {
                        result = FeatureBoolDataType;
                    }
                    else if (feature.Values != null && feature.Values.Any())
                    {
                        // Three IDs with value lists get dedicated templates: BeamWidthLevel,
                        // FreqLow.Level and NaturalDirectionality. Every other enumerated feature
                        // uses FeatureEnumDataType.
                        switch(feature.ID)
                        {
                            case "BeamWidthLevel":
                            {
                                result = FeatureBeamwidthType;
                                break;
                            }
                            case "FreqLow.Level":
                            {
                                result = FeatureFrequencyLoweringType;
                                break;
                            }
                            case "NaturalDirectionality":
                            {
                                result = FeatureBassType;
                                break;
                            }
                            default:
                            {
                                result = FeatureEnumDataType;
                                break;
                            }
                        }
                    }
                    else if (feature is MelodyFeature)
                    {
                        result = FeatureMelodyDataType;
                    }
                    else if (feature is OnOffRangeFeature)
                    {
                        result = FeatureOnOffRangeDataType;
                    }
                }
            }
            return result;
        }
    }
}
