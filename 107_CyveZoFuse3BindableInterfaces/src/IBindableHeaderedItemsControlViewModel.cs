/*
 * Items control with an untyped header and its format string.
 */
namespace CyveZo.Fuse3.Bindable.Interfaces
{
    public interface IBindableHeaderedItemsControlViewModel<T> : IBindableItemsControlViewModel<T>
    {
        object Header { get; set; }
        string HeaderStringFormat { get; set; }
    }
}
