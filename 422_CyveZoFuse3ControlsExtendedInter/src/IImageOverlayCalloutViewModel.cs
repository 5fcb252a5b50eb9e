using CyveZo.Fuse3.Bindable.Interfaces;

namespace CyveZo.Fuse3.Controls.Extended.Interfaces;

/// <summary>
/// Callout line over an image, from its first to its second point.
/// </summary>
public interface IImageOverlayCalloutViewModel : IBindableBaseViewModel
{
    object? Content { get; set; }
    object? ToolTip { get; set; }
    double ImageWidth { get; set; }
    double ImageHeight { get; set; }
    double TranslationX1 { get; set; }
    double TranslationY1 { get; set; }
    double TranslationX2 { get; set; }
    double TranslationY2 { get; set; }
    double ScaleX { get; set; }
    double ScaleY { get; set; }
}
