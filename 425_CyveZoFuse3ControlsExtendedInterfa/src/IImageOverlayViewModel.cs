namespace CyveZo.Fuse3.Controls.Extended.Interfaces;

/// <summary>
/// Content placed over an image, moved and scaled with it.
/// </summary>
public interface IImageOverlayViewModel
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

/// <summary>
/// Content placed over an image with a callout line between two points.
/// </summary>
public interface IImageOverlayCalloutViewModel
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
