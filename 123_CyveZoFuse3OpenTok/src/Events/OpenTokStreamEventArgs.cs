using CyveZo.Fuse3.OpenTok.Models;
using CyveZo.Fuse3.OpenTok.Common;

namespace CyveZo.Fuse3.OpenTok.Events;

/// <summary>
/// Contains information about a session event.
/// </summary>
public class OpenTokStreamEventArgs : OpenTokEventArgs
{
    /// <summary>
    /// Describes event in detail, such as "ClientEvents.clientDisconnected" for the streamDestroyed event.
    /// </summary>
    public OpenTokEventReason? Reason { get; set; }

    /// <summary>
    /// The Stream that created or destroyed.
    /// </summary>
    public OpenTokStream? Stream { get; set; }

    /// <inheritdoc/>
    public override string ToString()
    {
        // Stream is printed through OpenTokStream.ToString, which includes its connection.
        return $@"{base.ToString()} | {nameof(Reason)}: {Reason} | {nameof(Stream)}: {Stream}";
    }
}
