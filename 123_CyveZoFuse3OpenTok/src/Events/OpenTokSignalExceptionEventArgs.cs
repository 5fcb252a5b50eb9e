using CyveZo.Fuse3.OpenTok.Common;

namespace CyveZo.Fuse3.OpenTok.Events;

/// <summary>
/// Signal failure. The typed Name hides the inherited string Name.
/// </summary>
public class OpenTokSignalExceptionEventArgs : OpenTokExceptionEventArgs
{
    /// <summary>
    /// The name of the exception/error thrown.
    /// </summary>
    public OpenTokSignalExceptionName? Name { get; set; }

    /// <inheritdoc/>
    public override string ToString()
    {
        // Both the base string Name and this typed Name are printed.
        return $@"{base.ToString()} | {nameof(Name)}: {Name}";
    }
}
