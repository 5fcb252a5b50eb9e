/*
 * Fills the public static Geometry properties of Geometries by parsing path strings from the
 * public static fields of Paths, pairing each property with the field whose name matches once
 * "Geometry" and "Path" are stripped. A field is removed from the working list once matched, so
 * later properties search fewer fields. Initialize is the public entry that runs this fill.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Media;

namespace CyveZo.Fuse3.IconPack.WPF;

public static class IconPackWPF
{
    private static void InitializeIconPack()
    {
        var geometryProps = typeof(Geometries).GetProperties(BindingFlags.Public | BindingFlags.Static);
        var paths = typeof(Paths).GetFields(BindingFlags.Public | BindingFlags.Static)?.ToList();

        if (geometryProps is not null && paths is not null)
        {
            for (int i = 0; i < geometryProps.Length; i++)
            {
                var prop = geometryProps[i];

                if (prop is null)
                    continue;

                // Replace strips every occurrence, not only a suffix: "HomeGeometry" becomes
                // "Home", which pairs with the field "HomePath".
                var propName = prop.Name.Replace("Geometry", string.Empty);

                for (int j = 0; j < paths.Count; j++)
                {
                    var field = paths[j];

                    if (string.IsNullOrEmpty(field?.Name)) continue;

                    var fieldName = field.Name ?? string.Empty;
                    var trimedName = fieldName.Replace("Path", string.Empty);

                    if (propName == trimedName)
                    {
                        try
                        {
                            var parseString = field.GetValue(null)?.ToString();
                            var geometry = Geometry.Parse(parseString);

                            prop.SetValue(null, geometry);
                        }
                        catch { }

                        // Removing during the index loop is harmless because the break follows at
                        // once.
                        paths.Remove(field);

                        break;
                    }
                }
            }
        }
    }

    public static void Initialize() => InitializeIconPack();
}
