namespace CyveZo.Fuse3.Bindable.Interfaces
{
    public interface IBindableListBoxItemViewModel<T> : IBindableContentControlSelectionViewModel<T>
    {
    }
}
