namespace CyveZo.Fuse3.OpenTok.Models;

/// <summary>
/// Check the screensharing capability of the client.
/// </summary>
public class OpenTokScreenSharingCapabilityResponse
{
    /// <summary>
    /// Non-nullable, so it is false whenever the field is absent from the JSON.
    /// </summary>
    public bool Supported { get; set; }
    /// <summary>
    /// Null when the response does not include the sources.
    /// </summary>
    public OpenTokSupportedSources? SupportedSources { get; set; }

    /// <inheritdoc/>
    public override string ToString()
    {
        // Prints Supported first, then the nested sources.
        return $@"{nameof(Supported)}: {Supported} | {nameof(SupportedSources)}: {SupportedSources}";
    }
}
