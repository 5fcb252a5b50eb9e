/*
 * Holds the suffix linking icon type names to Geometries property names.
 */
namespace CyveZo.Fuse3.IconPack.WPF;

public static class IconPackWPFConstants
{
    public const string GEOMETRY_SUFFIX = "Geometry";
}
