namespace CyveZo.Fuse3.Bindable.Interfaces
{
    public interface IBindableSimpleListBoxViewModel<T> : IBindableListBoxViewModel<IBindableContentControlViewModel<T>>
    {
    }
}
