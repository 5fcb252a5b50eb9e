using CyveZo.Fuse3.OpenTok.Common;

namespace CyveZo.Fuse3.OpenTok.Events;

/// <summary>
/// Contains the audio and video codecs the client supports.
/// </summary>
public class OpenTokCodecArgs : EventArgs
{
    /// <summary>
    /// The video decoders that the client supports.
    /// </summary>
    public List<OpenTokCodecValue?>? VideoDecoders { get; set; }

    /// <summary>
    /// The video encoders that the client supports.
    /// </summary>
    public List<OpenTokCodecValue?>? VideoEncoders { get; set; }

    /// <inheritdoc/>
    public override string ToString()
    {
        // The lists are not expanded, so this prints the List type name rather than the codec
        // entries.
        return $@"{nameof(VideoDecoders)}: {VideoDecoders} | {nameof(VideoEncoders)}: {VideoEncoders}";
    }
}
