/*
 * Button whose content is an inner typed content control, with SetContent taking the bare T.
 */
namespace CyveZo.Fuse3.Bindable.Interfaces
{
    public interface IBindableSimpleButtonViewModel<T> : IBindableButtonViewModel<IBindableContentControlViewModel<T>>
    {
        void SetContent(T content);
    }
}
