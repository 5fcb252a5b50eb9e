/*
 * Reflection lookups map an icon type to the static Geometries property named after it plus the
 * suffix, returning null when no property matches or its value is another type.
 */
using System.Reflection;
using System.Windows.Media;

namespace CyveZo.Fuse3.IconPack.WPF;

public static class IconPackWPFExtentions
{
    public static Geometry? GetGeometryBasedOnIconTypes(this IconTypes iconType)
    {
        Geometry? retVal = null;

        // For example, IconTypes.Home looks up "HomeGeometry".
        if (typeof(Geometries).GetProperty($"{iconType}{IconPackWPFConstants.GEOMETRY_SUFFIX}", BindingFlags.Public | BindingFlags.Static) is PropertyInfo prop)
        {
            retVal = prop.GetValue(null) as Geometry;
        }

        return retVal;
    }

    public static GeometryCollection? GetGeometryCollectionBasedOnIconTypes(this IconTypes iconType)
    {
        GeometryCollection? retVal = null;

        // This lookup searches non-public properties, unlike the public search above.
        if (typeof(Geometries).GetProperty($"{iconType}{IconPackWPFConstants.GEOMETRY_SUFFIX}", BindingFlags.NonPublic | BindingFlags.Static) is PropertyInfo prop)
        {
            retVal = prop.GetValue(null) as GeometryCollection;
        }

        return retVal;
    }
}
