using CyveZo.Fuse3.Bindable.Interfaces;

namespace CyveZo.Fuse3.Controls.Extended.Interfaces;

/// <summary>
/// Content placed over an image at a translation, scaled with it.
/// </summary>
public interface IImageOverlayViewModel : IBindableBaseViewModel
{
    object? Content { get; set; }
    object? ToolTip { get; set; }
    double ImageWidth { get; set; }
    double ImageHeight { get; set; }
    double TranslationX { get; set; }
    double TranslationY { get; set; }
    double ScaleX { get; set; }
    double ScaleY { get; set; }
}
