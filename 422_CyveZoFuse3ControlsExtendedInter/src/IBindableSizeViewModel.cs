using CyveZo.Fuse3.Bindable.Interfaces;

namespace CyveZo.Fuse3.Controls.Extended.Interfaces;

public interface IBindableSizeViewModel : IBindableBaseViewModel
{
    double Width { get; set; }
    double Height { get; set; }
}
