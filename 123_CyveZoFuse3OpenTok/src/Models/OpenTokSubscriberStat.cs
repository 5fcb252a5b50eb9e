using CyveZo.Fuse3.OpenTok.Common;

namespace CyveZo.Fuse3.OpenTok.Models;

/// <summary>
/// An object with session connection information and statistics about incoming and outgoing audio and video.
/// </summary>
public class OpenTokSubscriberStat
{
    /// <summary>
    /// Audio part of the snapshot. It can be null, and in that case ToAudioStats returns null.
    /// </summary>
    public OpenTokSubscriberAudioStats? Audio { get; set; }

    /// <summary>
    /// The timestamp for the snapshot of connection and stream statistics. The timestamp is in milliseconds since the Unix epoch.
    /// </summary>
    public double? Timestamp { get; set; }

    /// <summary>
    /// Video part of the snapshot. It can be null, and in that case ToVideoStats returns null.
    /// </summary>
    public OpenTokSubscriberVideoStats? Video { get; set; }

    /// <summary>
    /// Gets the timestamp value of the stat, as a DateTime value.
    /// </summary>
    /// <returns></returns>
    public DateTime GetTimestampFromEpoch()
    {
        // A missing Timestamp gives DateTime.MinValue. Otherwise the epoch milliseconds are
        // converted to local time.
        return Timestamp == null ? DateTime.MinValue : OpenTokCommon.EpochDateTime.AddMilliseconds(Timestamp.Value).ToLocalTime();
    }

    /// <inheritdoc/>
    public override string ToString()
    {
        // Audio and Video are printed through their own ToString methods.
        return $@"{nameof(Timestamp)}: {Timestamp} | {nameof(Audio)}: {Audio} | {nameof(Video)}: {Video}";
    }
}
