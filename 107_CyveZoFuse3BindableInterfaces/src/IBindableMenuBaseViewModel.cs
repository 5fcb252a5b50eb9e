namespace CyveZo.Fuse3.Bindable.Interfaces
{
    public interface IBindableMenuBaseViewModel<T> : IBindableItemsControlViewModel<IBindableMenuItemViewModel<T>>
    {
    }
}
