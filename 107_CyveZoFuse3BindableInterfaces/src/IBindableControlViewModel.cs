/*
 * Control view model with bindable padding and a separate UpdatePadding method.
 */
namespace CyveZo.Fuse3.Bindable.Interfaces
{
    public interface IBindableControlViewModel : IBindableFrameworkElementViewModel
    {
        IBindableThickness Padding { get; set; }
        void UpdatePadding();
    }
}
