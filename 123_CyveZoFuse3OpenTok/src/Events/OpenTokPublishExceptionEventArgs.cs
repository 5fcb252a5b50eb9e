using CyveZo.Fuse3.OpenTok.Common;

namespace CyveZo.Fuse3.OpenTok.Events;

/// <summary>
/// Publish failure. The typed Name hides the inherited string Name.
/// </summary>
public class OpenTokPublishExceptionEventArgs : OpenTokExceptionEventArgs
{
    /// <summary>
    /// The name of the exception/error thrown.
    /// </summary>
    public OpenTokPublishExceptionName? Name { get; set; }

    /// <inheritdoc/>
    public override string ToString()
    {
        // Both the base string Name and this typed Name are printed.
        return $@"{base.ToString()} | {nameof(Name)}: {Name}";
    }
}
