/*
 * Copies the four sides of the platform-neutral CyveZoThickness into the same-named sides of a WPF
 * Thickness.
 */
using System.Windows;
using CyveZo.Fuse3.Theme;

namespace CyveZo.Fuse3.Theme.WPF.Extensions

{
    public static class ThicknessExtensions
    {
        public static Thickness ConvertToThickness(this CyveZoThickness cyveZoThickness) =>
            new Thickness()
            {
                Left = cyveZoThickness.Left,
                Top = cyveZoThickness.Top,
                Right = cyveZoThickness.Right,
                Bottom = cyveZoThickness.Bottom
            };
   }
}
