/*
 * Typed content control with a nullable scroll-to-end flag.
 */
namespace CyveZo.Fuse3.Bindable.Interfaces
{
    public interface IBindableScrollViewerViewModel<T> : IBindableContentControlViewModel<T>
    {
        bool? ScrollToEndUpdate { get; set; }
    }
}
