/*
 * Adds typed Content to the non-generic content presenter contract.
 */
namespace CyveZo.Fuse3.Bindable.Interfaces
{
    public interface IBindableContentPresenterViewModel<T> : IBindableContentPresenterViewModel
    {
        T Content { get; set; }
    }
}
