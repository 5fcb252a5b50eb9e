using CyveZo.Fuse3.OpenTok.Common;

namespace CyveZo.Fuse3.OpenTok.Events;

/// <summary>
/// Raised when video is enabled or disabled. The typed Reason tells which side made the change.
/// </summary>
public class OpenTokVideoEnabledChangedEventArgs : OpenTokEventArgs
{
    /// <summary>
    /// The reason for the change ("publishVideo" or "subscribeVideo").
    /// </summary>
    public OpenTokEventReason? Reason { get; set; }

    /// <inheritdoc/>
    public override string ToString()
    {
        // Appends Reason to the base fields.
        return $@"{base.ToString()} | {nameof(Reason)}: {Reason}";
    }
}
