/*
 * Holds a video width and height; both are nullable, so an unset dimension stays null rather than
 * zero.
 */
namespace CyveZo.Fuse3.OpenTok.Models;

public class OpenTokResolution
{
    public int? Height { get; set; }

    public int? Width { get; set; }

    /// <inheritdoc/>
    public override string ToString()
    {
        return $@"{nameof(Width)}: {Width} | {nameof(Height)}: {Height}";
    }
}
