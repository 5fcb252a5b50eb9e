using CyveZo.Fuse3.OpenTok.Models;
using CyveZo.Fuse3.OpenTok.Common;

namespace CyveZo.Fuse3.OpenTok.Events;

/// <summary>
/// Contains information about the client's connection when a connectionCreated or connectionDestroyed event occurs.
/// </summary>
public class OpenTokConnectionEventArgs : OpenTokEventArgs
{
    /// <summary>
    /// The connection that represents the client's connection to the session.
    /// </summary>
    public OpenTokConnection? Connection { get; set; }

    /// <summary>
    /// The name of the event that has occurred/been triggered.
    /// </summary>
    public OpenTokEventReason? Reason { get; set; }

    /// <inheritdoc/>
    public override string ToString()
    {
        // Unlike the other event arguments, this leaves out the base Type, Cancelable and Target
        // values.
        return $@"{nameof(Reason)}: {Reason} | {nameof(Connection)}: {Connection}";
    }
}
