namespace CyveZo.Fuse3.Bindable.Interfaces
{
    public interface IBindableCheckBoxViewModel<T> : IBindableToggleButtonViewModel<T>
    {
    }
}
