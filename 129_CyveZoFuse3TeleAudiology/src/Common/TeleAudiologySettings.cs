/*
 * Holds one process-wide logging switch in a static field that starts as true and can be changed
 * by any caller.
 */
namespace CyveZo.Fuse3.TeleAudiology.Common;

public static class TeleAudiologySettings
{
    private static bool m_IsLogingEnabled = true;

    public static bool IsLogingEnabled { get => m_IsLogingEnabled; set => m_IsLogingEnabled = value; }
}
