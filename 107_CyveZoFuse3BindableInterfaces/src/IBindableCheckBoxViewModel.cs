namespace CyveZo.Fuse3.Bindable.Interfaces
{
    /// <summary>
    /// A check box: a toggle button with its own contract.
    /// </summary>
    public interface IBindableCheckBoxViewModel<T> : IBindableToggleButtonViewModel<T>
    {
    }
}
