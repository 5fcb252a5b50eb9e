/*
 * Converts CefSharp log severities into logging categories, and flattens OpenTok publisher and
 * subscriber stat snapshots into the shared Stats or VideoStats shape. Publisher sent counts and
 * subscriber received counts land in the same SentReceived properties, so downstream code can
 * treat both directions alike. Null source fields leave the matching target property at its
 * default of zero.
 */
using CefSharp;
using CyveZo.Fuse3.OpenTok.Models;
using CyveZo.XPlatform.Logging.Interfaces;

namespace CyveZo.Fuse3.OpenTok.Extension;

public static class CefSharpExtensions
{
    /// <summary>
    /// Verbose and Default map to Debug, Info to Information, and Warning to Warning. Error, Fatal
    /// and Disable all map to Error, and any value outside the enum falls back to Debug instead of
    /// throwing.
    /// </summary>
    public static Category ToPrismCategory(this LogSeverity logSeverity)
    {
        return logSeverity switch
        {
            LogSeverity.Verbose => Category.Debug,
            LogSeverity.Info => Category.Information,
            LogSeverity.Warning => Category.Warning,
            LogSeverity.Error or LogSeverity.Fatal or LogSeverity.Disable => Category.Error,
            LogSeverity.Default => Category.Debug,
            _ => Category.Debug,
        };
    }

    /// <summary>
    /// Returns null when the stat or its Audio part is null, so a video-only snapshot yields no
    /// audio stats. Each nullable value is copied only when present. For example, BytesSent 5000
    /// with no PacketsLost gives BytesSentReceived 5000 and PacketsLost 0.
    /// </summary>
    public static Stats? ToAudioStats(this OpenTokPublisherStat openTokStats)
    {
        Stats? stats = null;
        if (openTokStats?.Audio != null)
        {
            stats = new Stats();

            // Timestamp is kept as raw milliseconds since the Unix epoch and is not converted to a
            // DateTime here, unlike GetTimestampFromEpoch.
            if (openTokStats.Timestamp != null)
            {
                stats.Timestamp = openTokStats.Timestamp.Value;
            }

            if (openTokStats.Audio.BytesSent != null)
            {
                stats.BytesSentReceived = openTokStats.Audio.BytesSent.Value;
            }

            if (openTokStats.Audio.PacketsLost != null)
            {
                stats.PacketsLost = openTokStats.Audio.PacketsLost.Value;
            }

            if (openTokStats.Audio.PacketsSent != null)
            {
                stats.PacketsSentReceived = openTokStats.Audio.PacketsSent.Value;
            }
        }

        return stats;
    }

    /// <summary>
    /// This is the subscriber counterpart of the publisher audio conversion: the received byte and
    /// packet counts fill the SentReceived properties.
    /// </summary>
    public static Stats? ToAudioStats(this OpenTokSubscriberStat openTokStats)
    {
        Stats? stats = null;
        if (openTokStats?.Audio != null)
        {
            stats = new Stats();

            if (openTokStats.Timestamp != null)
            {
                stats.Timestamp = openTokStats.Timestamp.Value;
            }

            if (openTokStats.Audio.BytesReceived != null)
            {
                stats.BytesSentReceived = openTokStats.Audio.BytesReceived.Value;
            }

            if (openTokStats.Audio.PacketsLost != null)
            {
                stats.PacketsLost = openTokStats.Audio.PacketsLost.Value;
            }

            if (openTokStats.Audio.PacketsReceived != null)
            {
                stats.PacketsSentReceived = openTokStats.Audio.PacketsReceived.Value;
            }
        }

        return stats;
    }

    /// <summary>
    /// Builds a VideoStats but returns it typed as Stats, so callers must cast the result to read
    /// FrameRate. The subscriber overload returns VideoStats directly.
    /// </summary>
    public static Stats? ToVideoStats(this OpenTokPublisherStat openTokStats)
    {
        VideoStats? stats = null;
        if (openTokStats?.Video != null)
        {
            stats = new VideoStats();

            if (openTokStats.Timestamp != null)
            {
                stats.Timestamp = openTokStats.Timestamp.Value;
            }

            if (openTokStats.Video.BytesSent != null)
            {
                stats.BytesSentReceived = openTokStats.Video.BytesSent.Value;
            }

            if (openTokStats.Video.PacketsLost != null)
            {
                stats.PacketsLost = openTokStats.Video.PacketsLost.Value;
            }

            if (openTokStats.Video.PacketsSent != null)
            {
                stats.PacketsSentReceived = openTokStats.Video.PacketsSent.Value;
            }

            // FrameRate is a double on both sides, so a fractional rate such as 29.97 carries
            // through unchanged.
            if (openTokStats.Video.FrameRate != null)
            {
                stats.FrameRate = openTokStats.Video.FrameRate.Value;
            }
        }

        return stats;
    }

    public static VideoStats? ToVideoStats(this OpenTokSubscriberStat openTokStats)
    {
        VideoStats? stats = null;
        if (openTokStats?.Video != null)
        {
            stats = new VideoStats();

            if (openTokStats.Timestamp != null)
            {
                stats.Timestamp = openTokStats.Timestamp.Value;
            }

            if (openTokStats.Video.BytesReceived != null)
            {
                stats.BytesSentReceived = openTokStats.Video.BytesReceived.Value;
            }

            if (openTokStats.Video.PacketsLost != null)
            {
                stats.PacketsLost = openTokStats.Video.PacketsLost.Value;
            }

            if (openTokStats.Video.PacketsReceived != null)
            {
                stats.PacketsSentReceived = openTokStats.Video.PacketsReceived.Value;
            }

            if (openTokStats.Video.FrameRate != null)
            {
                stats.FrameRate = openTokStats.Video.FrameRate.Value;
            }
        }

        return stats;
    }
}
