namespace CyveZo.Fuse3.OpenTok.Models;

/// <summary>
/// A Signal.
/// </summary>
public class OpenTokSignal
{
    /// <summary>
    /// The data to include in the signal.
    /// </summary>
    public string? Data { get; set; }

    /// <summary>
    /// If this client is not connected to the session, set this property to true, and the client will delay attempting to send the signal
    /// until after the client has reconnected. The default is false (the client does not attempt to send the signal if the client is not connected).
    /// </summary>
    public bool RetryAfterReconnect { get; set; }

    /// <summary>
    /// The type of signal. You can use the signal type in the event handler for the signal event.
    /// Note: The type string cannot exceed 128 characters in length Only alphanumeric characters or the dash (-) character are allowed.
    /// </summary>
    public string? Type { get; set; }

    /// <inheritdoc/>
    public override string ToString()
    {
        // The Type label has no colon, unlike the other fields.
        return $@"{nameof(Data)}: {Data} | {nameof(RetryAfterReconnect)}: {RetryAfterReconnect} | {nameof(Type)} {Type}";
    }
}
