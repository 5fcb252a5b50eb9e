/*
 * Adds the video frame rate to the shared byte, packet and timestamp counters.
 */
namespace CyveZo.Fuse3.OpenTok.Models;

public class VideoStats : Stats
{
    public double FrameRate { get; set; }

    /// <inheritdoc/>
    public override string ToString()
    {
        return $@"{base.ToString()} {nameof(FrameRate)}: {FrameRate}";
    }
}
