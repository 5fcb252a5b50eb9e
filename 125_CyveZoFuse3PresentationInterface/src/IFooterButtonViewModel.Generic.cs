using CyveZo.Fuse3.Bindable.Interfaces;

namespace CyveZo.Fuse3.Presentation.Interfaces
{
    /// <summary>
    /// Footer button whose command parameter is of type T
    /// </summary>
    public interface IFooterButtonViewModel<T> : IBindableSimpleButtonViewModel<T>
    {
    }
}
