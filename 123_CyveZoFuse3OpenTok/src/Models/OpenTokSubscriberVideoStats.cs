namespace CyveZo.Fuse3.OpenTok.Models;

/// <summary>
/// Subscriber video counters. They are cumulative, and FrameRate may be fractional.
/// </summary>
public class OpenTokSubscriberVideoStats
{
    /// <summary>
    /// The total number of bytes sent by the publisher. This value can be reset to zero if frame rate adaptation causes the publisher to end the stream
    /// it was publishing at a previous frame rate and then to reestablish a new HTTP connection with a receiving subscriber.
    /// </summary>
    public long? BytesReceived { get; set; }

    /// <summary>
    /// The frame rate of the video.
    /// </summary>
    public double? FrameRate { get; set; }

    /// <summary>
    /// The total number of packets lost for the connection between the publisher and server. The calculation of the packet loss ratio depends on the version used of libwebrtc.
    /// In libwebrtc versions prior to M80, the loss ratio is calculated as packetsLost divided by the sum of packetsLost and packetsReceived.
    /// In libwebrtc versions after M80, the loss ratio is calculated when the stream receives packets or is operating with inbound or outbound RTP data, using packetsLost
    /// and packetsReceived as accumulators.The packet loss reporting behavior is not affected by retransmission packets that are lost.
    /// </summary>
    public long? PacketsLost { get; set; }

    /// <summary>
    /// The total number of packets received by the subscriber. If you use a Vonage Video session that uses the OpenTok Media Router, the value refers to the subscriber's
    /// connection to the media server.
    /// </summary>
    public long? PacketsReceived { get; set; }

    /// <inheritdoc/>
    public override string ToString()
    {
        // ToVideoStats copies these values into VideoStats.
        return $@"{nameof(BytesReceived)}: {BytesReceived} | {nameof(PacketsLost)}: {PacketsLost} | {nameof(PacketsReceived)}: {PacketsReceived} |{nameof(FrameRate)}: {FrameRate} ";
    }
}
