/*
 * Process-wide switch that SignalPacket checks before logging each sent or received packet; on by
 * default.
 */
namespace CyveZo.XPlatform.OpenTok.Signals
{
    public static class OpenTokServiceSettings
    {
        public static bool IsLogingEnabled { get; set; } = true;
    }
}
