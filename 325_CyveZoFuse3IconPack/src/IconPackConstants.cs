/*
 * Provides one shared compile-time string constant holding the suffix "Path".
 */
namespace CyveZo.Fuse3.IconPack;

public static class IconPackConstants
{
	public const string PATH_SUFFIX = "Path";
}
