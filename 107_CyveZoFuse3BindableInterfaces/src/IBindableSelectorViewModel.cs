/*
 * Items control with one selected item of the item type.
 */
namespace CyveZo.Fuse3.Bindable.Interfaces
{
    public interface IBindableSelectorViewModel<T> : IBindableItemsControlViewModel<T>
    {
        T SelectedItem { get; set; }
    }
}
