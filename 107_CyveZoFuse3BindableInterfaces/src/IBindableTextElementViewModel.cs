/*
 * Text element with nullable font style and weight, so either may be left null.
 */
namespace CyveZo.Fuse3.Bindable.Interfaces
{
    public interface IBindableTextElementViewModel : IBindableFrameworkContentElementViewModel
    {
        FontStyle? FontStyle { get; set; }
        FontWeight? FontWeight { get; set; }
    }
}
