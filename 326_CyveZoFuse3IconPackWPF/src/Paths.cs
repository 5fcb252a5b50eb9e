namespace CyveZo.Fuse3.IconPack.WPF
{
    /// <summary>
    /// The path data of the icons, one public static string field per icon named after its
    /// Geometries property with "Path" in place of "Geometry" (AccessoryOnePath for
    /// AccessoryOneGeometry). IconPackWPF.Initialize parses each field into its geometry; an icon
    /// with no field here keeps no geometry. The program ships no icon path data yet.
    /// </summary>
    public static class Paths
    {
    }
}
