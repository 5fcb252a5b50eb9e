namespace CyveZo.Fuse3.OpenTok.Models;

/// <summary>
/// Screen-sharing source kinds. The fields are non-nullable, so an absent field reads as false.
/// </summary>
public class OpenTokSupportedSources
{
    /// <summary>
    /// Whether the client can share a tab (such as a Chrome browser tab) in window screensharing.
    /// </summary>
    public bool Browser { get; set; }

    /// <summary>
    /// Whether the client can share a specific application in screensharing.
    /// </summary>
    public bool Application { get; set; }

    /// <summary>
    /// Whether the client can share an entire screen in screensharing.
    /// </summary>
    public bool Screen { get; set; }

    /// <summary>
    /// Whether the client can share a window in screensharing.
    /// </summary>
    public bool Window { get; set; }

    /// <inheritdoc/>
    public override string ToString()
    {
        // Prints Screen first, then Application, Window and Browser.
        return $@"{nameof(Screen)}: {Screen} | {nameof(Application)}: {Application} | {nameof(Window)}: {Window} | {nameof(Browser)}: {Browser}";
    }
}
