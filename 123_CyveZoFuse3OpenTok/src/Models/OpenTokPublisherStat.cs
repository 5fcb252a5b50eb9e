using CyveZo.Fuse3.OpenTok.Common;

namespace CyveZo.Fuse3.OpenTok.Models;

/// <summary>
/// An object with session connection information and statistics about incoming and outgoing audio and video.
/// </summary>
public class OpenTokPublisherStat
{
    /// <summary>
    /// Audio part of the snapshot. It can be null, and in that case ToAudioStats returns null.
    /// </summary>
    public OpenTokPublisherAudioStats? Audio { get; set; }

    /// <summary>
    /// The connection identifier, representing the connection of the publisher stream to the session.
    /// </summary>
    public string? ConnectionId { get; set; }

    /// <summary>
    /// The stream ID of the subscriber associated with the publisher. If there are multiple subscribers receiving the same stream, multiple
    /// subscriberId values are reported.
    /// </summary>
    public string? SubscriberId { get; set; }

    /// <summary>
    /// The timestamp for the snapshot of connection and stream statistics. The timestamp is milliseconds since the Unix epoch.
    /// </summary>
    public double? Timestamp { get; set; }

    /// <summary>
    /// Video part of the snapshot. It can be null, and in that case ToVideoStats returns null.
    /// </summary>
    public OpenTokPublisherVideoStats? Video { get; set; }

    /// <summary>
    /// Gets the timestamp value of the stat, as a DateTime value.
    /// </summary>
    /// <returns></returns>
    public DateTime GetTimestampFromEpoch()
    {
        // A missing Timestamp gives DateTime.MinValue. Otherwise the milliseconds are added to the
        // UTC epoch and the result is converted to local time, for example 1000 gives 1970-01-01
        // 00:00:01 UTC shifted to the local zone.
        return Timestamp == null ? DateTime.MinValue : OpenTokCommon.EpochDateTime.AddMilliseconds(Timestamp.Value).ToLocalTime();
    }

    /// <inheritdoc/>
    public override string ToString()
    {
        return $@"{nameof(Timestamp)}: {Timestamp} | {nameof(Audio)}: {Audio} | {nameof(Video)}: {Video} | {nameof(ConnectionId)}: {ConnectionId} | {nameof(SubscriberId)}: {SubscriberId}";
    }
}
