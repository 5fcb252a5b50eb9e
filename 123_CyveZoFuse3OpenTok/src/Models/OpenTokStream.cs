using CyveZo.Fuse3.OpenTok.Common;

namespace CyveZo.Fuse3.OpenTok.Models;

/// <summary>
/// Properties of a stream.
/// </summary>
public class OpenTokStream
{
    /// <summary>
    /// The unique ID of the stream.
    /// </summary>
    public string? Id { get; set; }

    /// <summary>
    /// An OpenTokConnection object representing the client that originated the stream.
    /// </summary>
    public OpenTokConnection? Connection { get; set; }

    /// <summary>
    /// The timestamp for the creation of the stream. This value matches the value returned by the getTime() method of a JavaScript Date object,
    /// and it is compatible with a timestamps you pass into the Vonage Server SDKs (ObjC, Java, PHP, etc).
    /// </summary>
    public long? CreationTime { get; set; }

    /// <summary>
    /// The frame rate of the video.
    /// </summary>
    public int? FrameRate { get; set; }

    /// <summary>
    /// Whether the stream has audio.
    /// </summary>
    public bool? HasAudio { get; set; }

    /// <summary>
    /// Whether the stream has video.
    /// </summary>
    public bool? HasVideo { get; set; }

    /// <summary>
    /// The name of the stream. The stream name is set in the OpenTokProperties.Name property in the options parameter of the Publisher.Init() or GetOrCreatePublisher() method.
    /// </summary>
    public string? Name { get; set; }

    /// <summary>
    /// The stream ID for the stream.
    /// </summary>
    public string? StreamId { get; set; }

    /// <summary>
    /// An object specifying the video dimensions, with properties width and height, if the stream has video.
    /// </summary>
    public OpenTokResolution? VideoDimensions { get; set; }

    /// <summary>
    /// The source type of the video, if the stream has video. Valid values are OpenTokVideoTypes.Camera and OpenTokVideoTypes.Screen.
    /// </summary>
    public OpenTokVideoType? VideoType { get; set; }

    /// <inheritdoc/>
    public override string ToString()
    {
        // Connection and VideoDimensions are printed through their own ToString methods.
        return
            $@"{nameof(Id)}: {Id} | {nameof(Connection)}: {Connection} | {nameof(CreationTime)}: {CreationTime} | {nameof(FrameRate)}: {FrameRate} | {nameof(HasAudio)}: {HasAudio} | {nameof(HasVideo)}: {HasVideo} | {nameof(Name)}: {Name} | {nameof(StreamId)}: {StreamId} | {nameof(VideoDimensions)}: {VideoDimensions} | {nameof(VideoType)}: {VideoType}";
    }
}
