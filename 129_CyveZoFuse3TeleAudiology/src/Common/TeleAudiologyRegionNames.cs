/*
 * Supplies one region name constant whose text equals its member name.
 */
namespace CyveZo.Fuse3.TeleAudiology.Common;

public static class TeleAudiologyRegionNames
{
    public const string TeleAudiologyContentRegion = nameof(TeleAudiologyContentRegion);
}
