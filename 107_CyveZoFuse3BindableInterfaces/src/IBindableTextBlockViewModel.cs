/*
 * Text block contract: untyped text or a collection of inline view models, font and text layout
 * settings, tooltip and empty-visibility flags, and helpers that insert spaces between inlines and
 * turn inlines into a string.
 */
using System.Collections.ObjectModel;

namespace CyveZo.Fuse3.Bindable.Interfaces
{
    public interface IBindableTextBlockViewModel : IBindableFrameworkElementViewModel, IBindableSubscription
    {
        object Text { get; set; }
        ObservableCollection<IBindableInlineViewModel> InlineCollection { get; set; }
        FontStyle FontStyle { get; set; }
        FontWeight FontWeight { get; set; }
        TextAlignment TextAlignment { get; set; }
        TextDecorations TextDecorations { get; set; }
        TextTrimming TextTrimming { get; set; }
        TextWrapping TextWrapping { get; set; }
        bool IsTextBoundToToolTip { get; set; }
        bool IsVisibleWhenEmpty { get; set; }
        void InsertSpacesBetweenInlines();
        string InLinesToString();
    }
}
