namespace CyveZo.Fuse3.OpenTok.Events;

/// <summary>
/// Base type for the error event arguments. Derived classes hide Name with a typed enum, and the
/// inherited string Name still exists next to it.
/// </summary>
public class OpenTokExceptionEventArgs : OpenTokEventArgs
{
    /// <summary>
    /// The descriptive message, if any, about the exception/error.
    /// </summary>
    public string? Message { get; set; }

    /// <summary>
    /// The name of the exception/error thrown.
    /// </summary>
    public string? Name { get; set; }

    /// <summary>
    /// The title of the exception/error thrown.
    /// </summary>
    public string? Title { get; set; }

    /// <inheritdoc/>
    public override string ToString()
    {
        // Includes the base event fields first, so derived ToString calls print both sets.
        return $@"{base.ToString()} | {nameof(Title)}: {Title} | {nameof(Name)}: {Name} | {nameof(Message)}: {Message}";
    }
}
