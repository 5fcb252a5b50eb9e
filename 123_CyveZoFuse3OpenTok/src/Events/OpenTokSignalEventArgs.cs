using CyveZo.Fuse3.OpenTok.Models;

namespace CyveZo.Fuse3.OpenTok.Events;

/// <summary>
/// Contains information about a Signal.
/// </summary>
public class OpenTokSignalEventArgs : EventArgs
{
    /// <summary>
    /// The data that is signaled.
    /// </summary>
    public string? Data { get; set; }

    /// <summary>
    /// Represents the client that sent the signal.
    /// </summary>
    public OpenTokConnection? From { get; set; }

    /// <summary>
    /// The type string of the signal, if specified (or undefined).
    /// </summary>
    public string? Type { get; set; }

    /// <inheritdoc/>
    public override string ToString()
    {
        // From is printed through OpenTokConnection.ToString. Null values are printed as empty
        // text.
        return $@"{nameof(Type)}: {Type} | {nameof(Data)}: {Data} | {nameof(From)}: {From}";
    }
}
