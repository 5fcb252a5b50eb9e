using CyveZo.Fuse3.OpenTok.Models;

namespace CyveZo.Fuse3.OpenTok.Events;

/// <summary>
/// Raised when the video size changes. Both values are OpenTokResolution, whose Width and Height
/// are nullable.
/// </summary>
public class OpenTokVideoDimensionsChangedEventArgs : OpenTokEventArgs
{
    /// <summary>
    /// The new video dimensions.
    /// </summary>
    public OpenTokResolution NewValue { get; set; }

    /// <summary>
    /// The old video dimensions.
    /// </summary>
    public OpenTokResolution OldValue { get; set; }

    /// <inheritdoc/>
    public override string ToString()
    {
        // The old value is printed before the new one.
        return $@"{base.ToString()} | {nameof(OldValue)}: {OldValue} | {nameof(NewValue)}: {NewValue}";
    }
}
