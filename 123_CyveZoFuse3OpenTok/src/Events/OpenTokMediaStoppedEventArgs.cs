namespace CyveZo.Fuse3.OpenTok.Events;

/// <summary>
/// Raised when a media track stops. Track is left untyped as object.
/// </summary>
public class OpenTokMediaStoppedEventArgs : OpenTokEventArgs
{
    /// <summary>
    /// The MediaStreamTrack that stopped.
    /// </summary>
    public object? Track { get; set; }

    /// <inheritdoc/>
    public override string ToString()
    {
        // Track is printed through object.ToString.
        return $@"{base.ToString()} | {nameof(Track)}: {Track}";
    }
}
