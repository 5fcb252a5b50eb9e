using CyveZo.Fuse3.OpenTok.Common;

namespace CyveZo.Fuse3.OpenTok.Events;

/// <summary>
/// Represents an exception that occurred when attempting to get stats in an OpenTok client.
/// </summary>
public class OpenTokGetStatsExceptionEventArgs : OpenTokExceptionEventArgs
{
    /// <summary>
    /// The name of the exception/error thrown.
    /// </summary>
    public OpenTokGetStatsExceptionName? Name { get; set; }

    /// <inheritdoc/>
    public override string ToString()
    {
        // Appends the typed Name after the base string Name, so both can appear.
        return $@"{base.ToString()} | {nameof(Name)}: {Name}";
    }
}
