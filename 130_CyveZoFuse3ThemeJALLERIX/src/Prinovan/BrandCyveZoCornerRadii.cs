/*
 * Defines Prinovan corner radii as static fields, each built once, with 4 as the only nonzero
 * value.
 */
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse3.Theme.JALLERIX.Prinovan
{
    /// <summary>
    /// Corner radii for Prinovan. The values are identical in all three brands.
    /// </summary>
    public static class BrandCyveZoCornerRadii
    {
        public static readonly CyveZoCornerRadius ControlCyveZoCornerRadius = new CyveZoCornerRadius(4);
        /// <summary>
        /// Each side variant sets 4 on one adjacent pair of arguments and 0 elsewhere: positions 1
        /// and 4 for Left, 1 and 2 for Top, 2 and 3 for Right, 3 and 4 for Bottom.
        /// </summary>
        public static readonly CyveZoCornerRadius ControlLeftCyveZoCornerRadius = new CyveZoCornerRadius(4, 0, 0, 4);
        public static readonly CyveZoCornerRadius ControlTopCyveZoCornerRadius = new CyveZoCornerRadius(4, 4, 0, 0);
        public static readonly CyveZoCornerRadius ControlRightCyveZoCornerRadius = new CyveZoCornerRadius(0, 4, 4, 0);
        public static readonly CyveZoCornerRadius ControlBottomCyveZoCornerRadius = new CyveZoCornerRadius(0, 0, 4, 4);
    }
}
