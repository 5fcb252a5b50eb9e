namespace CyveZo.Fuse3.Bindable.Interfaces
{
    public interface IBindableContentControlSelectionViewModel<T> : IBindableContentControlViewModel<T>
    {
        bool IsSelected { get; set; }
    }
}
