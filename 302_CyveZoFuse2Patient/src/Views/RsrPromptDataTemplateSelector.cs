using System.Windows;
using System.Windows.Controls;
using CyveZo.Fuse2.Patient.Support;

namespace CyveZo.Fuse2.Patient.Views;

/// <summary>
/// Class to select which DataTemplate will be used to display Questionnaire items.
/// </summary>
public class RsrPromptDataTemplateSelector : DataTemplateSelector
{
    /// <summary>
    /// Gets or sets the Rsr Prompt Ratings Data Template.
    /// </summary>
    public DataTemplate RsrPromptRatingsTemplate { get; set; }

    /// <summary>
    /// Gets or sets the Rsr Prompt Ratings Comparison Data Template.
    /// </summary>
    public DataTemplate RsrPromptRatingsComparisonTemplate { get; set; }

    /// <summary>
    /// Gets or sets the Questionnaire Model Item Data Template.
    /// </summary>
    public DataTemplate QuestionnaireModelItemTemplate { get; set; }

    /// <summary>
    /// When selecting a data template, it selects the correct implementation depending on Item's type.
    /// </summary>
    /// <param name="item">Questionnarie model item.</param>
    /// <param name="container">Item's container.</param>
    /// <returns>The implementation of the template to be displayed.</returns>
    public override DataTemplate SelectTemplate(object item, DependencyObject container)
    {
        // The order matters: an item matching more than one type gets the first matching template.
        if (item is FeedbackRating)
        {
            return RsrPromptRatingsTemplate;
        }
        else if(item is FeedbackRatingsComparison)
        {
            return RsrPromptRatingsComparisonTemplate;
        }
        else
        {
            // Any other item, null included, gets the questionnaire template, so a new prompt type
            // shows that way until it gets its own branch.
            return QuestionnaireModelItemTemplate;
        }
    }
}
