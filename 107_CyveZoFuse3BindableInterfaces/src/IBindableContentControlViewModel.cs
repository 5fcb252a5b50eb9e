/*
 * Control view model whose content is exposed as an untyped display object.
 */
namespace CyveZo.Fuse3.Bindable.Interfaces
{
    public interface IBindableContentControlViewModel : IBindableControlViewModel
    {
        object DisplayContent { get; set; }
    }
}
