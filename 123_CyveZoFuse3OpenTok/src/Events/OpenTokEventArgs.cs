namespace CyveZo.Fuse3.OpenTok.Events;

/// <summary>
/// Contains information about an event that occurs in the OpenTok library.
/// </summary>
public class OpenTokEventArgs : EventArgs
{
    /// <inheritdoc/>
    public bool? Cancelable { get; set; }

    /// <summary>
    /// A reference to the object triggering the event.
    /// </summary>
    public object? Target { get; set; }

    /// <summary>
    /// The type of event.
    /// </summary>
    public string? Type { get; set; }

    /// <inheritdoc/>
    public override string ToString()
    {
        // Target is printed through its own ToString, which for a plain object gives only the type
        // name.
        return $@"{nameof(Type)}: {Type} | {nameof(Cancelable)}: {Cancelable} | {nameof(Target)}: {Target}";
    }
}
