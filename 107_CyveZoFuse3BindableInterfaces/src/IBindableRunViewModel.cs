/*
 * Inline run with untyped text and tag plus a visibility flag.
 */
namespace CyveZo.Fuse3.Bindable.Interfaces
{
    public interface IBindableRunViewModel : IBindableInlineViewModel
    {
        object Text { get; set; }
        object Tag { get; set; }
        bool IsVisible { get; set; }
    }
}
