using CyveZo.Fuse3.OpenTok.Common;

namespace CyveZo.Fuse3.OpenTok.Events;

/// <summary>
/// Connect failure arguments. Name hides the string Name of the base class with a typed enum, so
/// each one is set separately.
/// </summary>
public class OpenTokConnectExceptionEventArgs : OpenTokExceptionEventArgs
{
    /// <summary>
    /// The name of the exception/error thrown.
    /// </summary>
    public OpenTokConnectExceptionName? Name { get; set; }

    /// <inheritdoc/>
    public override string ToString()
    {
        // The base text includes the inherited string Name. This adds the typed Name beside it.
        return $@"{base.ToString()} | {nameof(Name)}: {Name}";
    }
}
