using CyveZo.Fuse3.OpenTok.Models;
using CyveZo.Fuse3.OpenTok.Common;

namespace CyveZo.Fuse3.OpenTok.Events;

/// <summary>
/// Raised when a stream property changes. The old and new values are object because their type
/// depends on ChangedProperty, for example a bool for hasAudio and hasVideo.
/// </summary>
public class OpenTokStreamPropertyChangedEventArgs : OpenTokEventArgs
{
    /// <summary>
    /// The changed property.
    /// </summary>
    public OpenTokStreamProperty? ChangedProperty { get; set; }

    /// <summary>
    /// The value for the property after the change, such as a Boolean value (for changes to the hasAudio and hasVideo properties).
    /// </summary>
    public object? NewValue { get; set; }

    /// <summary>
    /// The value for the property before the change, such as a Boolean value (for changes to the hasAudio and hasVideo properties).
    /// </summary>
    public object? OldValue { get; set; }

    /// <summary>
    /// The Stream object that has changed.
    /// </summary>
    public OpenTokStream? Stream { get; set; }

    /// <inheritdoc/>
    public override string ToString()
    {
        // Only the first segment has a " | " separator. The later values are joined with no
        // separator.
        return $@"{base.ToString()} | {nameof(ChangedProperty)}: {ChangedProperty}{nameof(NewValue)}: {NewValue}{nameof(OldValue)}: {OldValue}{nameof(Stream)}: {Stream}";
    }
}
