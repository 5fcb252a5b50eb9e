using System.Windows.Media;
using CyveZo.Fuse3.Theme;

namespace CyveZo.Fuse3.Theme.WPF.Extensions;

/// <summary>
/// Bridges the platform-neutral CyveZoColor to the WPF media Color.
/// </summary>
public static class ColorExtensions
{
   /// <summary>
   /// Copies all four channels, alpha included, so a palette transparency carries over unchanged.
   /// </summary>
   public static Color ConvertToColor(this CyveZoColor cyveZoColor) =>
       new Color()
       {
           A = cyveZoColor.Alpha,
           R = cyveZoColor.Red,
           G = cyveZoColor.Green,
           B = cyveZoColor.Blue
       };

}
