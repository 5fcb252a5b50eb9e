/*
 * Defines Telriria corner radii as static fields created once. Every nonzero radius is 4.
 */
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse3.Theme.JALLERIX.Telriria
{
    /// <summary>
    /// Corner radii for Telriria. The values are identical to the other brands.
    /// </summary>
    public static class BrandCyveZoCornerRadii
    {
        public static readonly CyveZoCornerRadius ControlCyveZoCornerRadius = new CyveZoCornerRadius(4);
        /// <summary>
        /// The four side variants place 4 on a pair of neighbouring argument positions and 0 on the
        /// rest: 1 and 4 for Left, 1 and 2 for Top, 2 and 3 for Right, 3 and 4 for Bottom.
        /// </summary>
        public static readonly CyveZoCornerRadius ControlLeftCyveZoCornerRadius = new CyveZoCornerRadius(4, 0, 0, 4);
        public static readonly CyveZoCornerRadius ControlTopCyveZoCornerRadius = new CyveZoCornerRadius(4, 4, 0, 0);
        public static readonly CyveZoCornerRadius ControlRightCyveZoCornerRadius = new CyveZoCornerRadius(0, 4, 4, 0);
        public static readonly CyveZoCornerRadius ControlBottomCyveZoCornerRadius = new CyveZoCornerRadius(0, 0, 4, 4);
    }
}
