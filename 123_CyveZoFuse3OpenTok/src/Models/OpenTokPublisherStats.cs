namespace CyveZo.Fuse3.OpenTok.Models;

/// <summary>
/// Contains information about incoming and outgoing audio and video.
/// </summary>
public class OpenTokPublisherStats
{
    /// <summary>
    /// The statistics for a specific subscriber.
    /// </summary>
    public OpenTokPublisherStat? Stats { get; set; }

    /// <inheritdoc/>
    public override string ToString()
    {
        // Prints Stats through OpenTokPublisherStat.ToString.
        return $@"{nameof(Stats)}: {Stats}";
    }
}
