/*
 * Inline whose decorations are nullable, so they may be left null, unlike the text block's
 * non-nullable TextDecorations.
 */
namespace CyveZo.Fuse3.Bindable.Interfaces
{
    public interface IBindableInlineViewModel : IBindableTextElementViewModel
    {
        TextDecorations? TextDecorations { get; set; }
    }
}
