namespace CyveZo.Fuse3.Bindable.Interfaces
{
    public interface IBindableContentPresenterSelectionViewModel<T> : IBindableContentPresenterViewModel<T>
    {
        bool IsSelected { get; set; }
    }
}
