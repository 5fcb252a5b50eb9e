using CyveZo.Fuse3.OpenTok.Common;

namespace CyveZo.Fuse3.OpenTok.Events;

/// <summary>
/// Subscribe failure. The typed Name hides the inherited string Name.
/// </summary>
public class OpenTokSubscribeExceptionEventArgs : OpenTokExceptionEventArgs
{
    /// <summary>
    /// The name of the exception/error thrown.
    /// </summary>
    public OpenTokSubscribeExceptionName? Name { get; set; }

    /// <inheritdoc/>
    public override string ToString()
    {
        // Both the base string Name and this typed Name are printed.
        return $@"{base.ToString()} | {nameof(Name)}: {Name}";
    }
}
