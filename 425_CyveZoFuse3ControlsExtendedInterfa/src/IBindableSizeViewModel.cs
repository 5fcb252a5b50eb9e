namespace CyveZo.Fuse3.Controls.Extended.Interfaces;

/// <summary>
/// Width and height of a cached image.
/// </summary>
public interface IBindableSizeViewModel
{
    double Width { get; set; }
    double Height { get; set; }
}
