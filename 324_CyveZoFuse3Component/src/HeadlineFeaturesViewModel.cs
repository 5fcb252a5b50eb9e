namespace CyveZo.Fuse3.Component;

using Interfaces;
using Presentation.Interfaces;
using Presentation;
using Bindable.Interfaces;
using System.Collections.ObjectModel;

/// <summary>
/// Defines the <see cref="HeadlineFeaturesViewModel"/> class.
/// </summary>
public class HeadlineFeaturesViewModel : TextViewModel, IHeadlineFeaturesViewModel
{
    /// <summary>
    /// Gets the FormattedHeadline
    /// </summary>
    public IRunViewModel FormattedHeadline { get; }

    /// <summary>
    /// Initializes a new instance of the <see cref="HeadlineFeaturesViewModel"/> class.
    /// </summary>
    /// <param name="presentationFactory">The presentationFactory<see cref="IPresentationFactory"/></param>
    public HeadlineFeaturesViewModel(IPresentationFactory presentationFactory)
    {
        TextWrapping = Bindable.Interfaces.TextWrapping.NoWrap;
        TextTrimming = Bindable.Interfaces.TextTrimming.CharacterEllipsis;

        FontWeight = FontWeight.Bold;

        // Without a factory there is no inline collection and FormattedHeadline stays null, so
        // ToString then throws.
        if (presentationFactory != null)
        {
            this.InlineCollection = new ObservableCollection<IBindableInlineViewModel>();

            FormattedHeadline = presentationFactory.CreateRunViewModel();
            this.InlineCollection.Add(FormattedHeadline);
            this.RefreshInlines();
        }
    }

    /// <summary>
    /// The ToString
    /// </summary>
    /// <returns>The <see cref="string"/></returns>
    public override string ToString()
    {
        // The interpolation turns a null headline text into an empty string.
        return $"{FormattedHeadline.Text}";
    }
}
