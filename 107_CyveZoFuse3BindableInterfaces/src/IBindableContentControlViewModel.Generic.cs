/*
 * Adds typed Content beside the untyped DisplayContent, plus a flag for binding content to the
 * tooltip.
 */
namespace CyveZo.Fuse3.Bindable.Interfaces
{
    public interface IBindableContentControlViewModel<T> : IBindableContentControlViewModel
    {
        T Content { get; set; }
        bool IsContentBoundToToolTip { get; set; }
    }
}
