using System.Linq;
using System.Windows;
using System.Windows.Controls;
using CyveZo.Fuse2.UI.FeaturesModels;

namespace CyveZo.Fuse2.AdvancedFeatures.Views
{
/// <summary>
/// Feature Data template selector for Advanced Tab
/// </summary>
public class FeatureDataTemplateSelector : DataTemplateSelector
{
    /// <summary>
    /// Combo box template
    /// </summary>
    public DataTemplate ComboBoxFeatureDataTemplate { get; set; }

    /// <summary>
    /// Combo box template with images
    /// </summary>
    public DataTemplate ComboBoxFeatureWithImagesDataTemplate { get; set; }

    /// <summary>
    /// Radio button template
    /// </summary>
    public DataTemplate RadioButtonFeatureDataTemplate { get; set; }

    /// <summary>
    /// Slider Template
    /// </summary>
    public DataTemplate SliderFeatureDataTemplate { get; set; }

    /// <summary>
    /// Not available feature data template
    /// </summary>
    public DataTemplate NotAvailableFeatureDataTemplate { get; set; }

    /// <summary>
    /// Toggle switch feature data template
    /// </summary>
    public DataTemplate ToggleSwitchFeatureDataTemplate { get; set; }

    /// <summary>
    /// Noise tracker feature data template
    /// </summary>
    public DataTemplate NoiseTrackerFeatureDataTemplate { get; set; }

    /// <summary>
    /// Text Feature Data Template
    /// </summary>
    public DataTemplate TextFeatureDataTemplate { get; set; }

    /// <summary>
    /// Not available noise tracker data template
    /// </summary>
    public DataTemplate NotAvailableNoiseTrackerTemplate { get; set; }

    /// <summary>
    /// Select the feature data template
    /// </summary>
    /// <param name="item"></param>
    /// <param name="container"></param>
    /// <returns></returns>
    public override DataTemplate SelectTemplate(object item, DependencyObject container)
    {
        // The not-available template is the fallback for null items, items that are not
        // SingleSideFeature, hidden features and unmatched feature types.
        DataTemplate returnValue = this.NotAvailableFeatureDataTemplate;

        if ((item is SingleSideFeature feature) && feature.IsVisible)
        {
            // Order matters: the image combo is tested before the plain combo, so if it derives
            // from the combo type it still gets its own template. Any reordering must keep derived
            // types ahead of their base types.
            if (item is SingleSideComboFeatureWithImage)
            {
                returnValue = this.ComboBoxFeatureWithImagesDataTemplate;
            }
            else if (item is SingleSideComboFeature)
            {
                returnValue = this.ComboBoxFeatureDataTemplate;
            }
            else if (item is SingleSideOnOffFeature)
            {
                returnValue = this.RadioButtonFeatureDataTemplate;
            }
            else if (item is SingleSideToggleSwitchFeature)
            {
                returnValue = this.ToggleSwitchFeatureDataTemplate;
            }
            else if (item is SingleSideNoiseTrackerFeature)
            {
                // A DNN noise tracker always gets the not-available noise-tracker template,
                // whatever values it offers.
                if (item is SingleSideNoiseTrackerFeature singleSideNoiseTrackerFeature && singleSideNoiseTrackerFeature.IsDNNFeature)
                {
                    returnValue = this.NotAvailableNoiseTrackerTemplate;
                }
                else if (item is SingleSideNoiseTrackerFeature noiseTrackerFeature && noiseTrackerFeature.FeatureValues.FirstOrDefault(fv => fv.FeatureValueId == "PerEnv") != null)
                {
                    returnValue = this.NoiseTrackerFeatureDataTemplate;
                }
                else
                {
                    returnValue = this.SliderFeatureDataTemplate;
                }
            }
            else if (item is SingleSideSliderFeature)
            {
                returnValue = this.SliderFeatureDataTemplate;
            }
            else if (item is SingleSideTextFeature)
            {
                returnValue = this.TextFeatureDataTemplate;
            }
        }

        return returnValue;
    }
}
}
