/*
 * Holds one shared, settable logging switch that starts as enabled.
 */
namespace CyveZo.Fuse3.OpenTok.CefSharp;

public static class OpenTokSettings
{
    public static bool IsLogingEnabled { get; set; } = true;
}
