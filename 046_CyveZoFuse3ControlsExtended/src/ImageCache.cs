/*
 * One cache entry: raw image bytes paired with a bindable size view model.
 */
using CyveZo.Fuse3.Controls.Extended.Interfaces;

namespace CyveZo.Fuse3.Controls.Extended;

public class ImageCache
{
    public byte[] Bytes { get; set; }
    public IBindableSizeViewModel SizeViewModel { get; set; }
}
