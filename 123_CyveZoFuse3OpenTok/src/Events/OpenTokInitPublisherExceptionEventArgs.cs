using CyveZo.Fuse3.OpenTok.Common;

namespace CyveZo.Fuse3.OpenTok.Events;

/// <summary>
/// Publisher initialisation failure. The typed Name hides the inherited string Name.
/// </summary>
public class OpenTokInitPublisherExceptionEventArgs : OpenTokExceptionEventArgs
{
    /// <summary>
    /// The name of the exception/error thrown.
    /// </summary>
    public OpenTokInitPublisherExceptionName? Name { get; set; }

    /// <inheritdoc/>
    public override string ToString()
    {
        // Both the hidden string Name and this typed Name are printed.
        return $@"{base.ToString()} | {nameof(Name)}: {Name}";
    }
}
