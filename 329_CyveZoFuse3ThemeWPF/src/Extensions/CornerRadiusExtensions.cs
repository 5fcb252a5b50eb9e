/*
 * Copies each corner of the platform-neutral CyveZoCornerRadius into the same-named corner of a
 * WPF CornerRadius, so theme values can be used by WPF elements.
 */
using System.Windows;
using CyveZo.Fuse3.Theme;

namespace CyveZo.Fuse3.Theme.WPF.Extensions
{
    public static class CornerRadiusExtensions
    {
        public static CornerRadius ConvertToCornerRadius(this CyveZoCornerRadius cyveZoCornerRadius) =>
            new CornerRadius()
            {
                TopLeft = cyveZoCornerRadius.TopLeft,
                TopRight = cyveZoCornerRadius.TopRight,
                BottomRight = cyveZoCornerRadius.BottomRight,
                BottomLeft = cyveZoCornerRadius.BottomLeft
            };
    }
}
