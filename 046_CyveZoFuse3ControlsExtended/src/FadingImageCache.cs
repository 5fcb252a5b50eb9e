/*
 * Process-wide image cache keyed by string, with a shared lock object for callers.
 */
namespace CyveZo.Fuse3.Controls.Extended;

public static class FadingImageCache
{
    public static object Lock { get; set; } = new object();
    public static Dictionary<string, ImageCache> Cache { get; set; } = new();
}
