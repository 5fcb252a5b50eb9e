/*
 * Defines TelririaNB corner radii as static fields, each built once. The only nonzero radius is 4.
 */
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse3.Theme.JALLERIX.TelririaNB
{
    /// <summary>
    /// Corner radii for TelririaNB. The values are identical to the other brands.
    /// </summary>
    public static class BrandCyveZoCornerRadii
    {
        public static readonly CyveZoCornerRadius ControlCyveZoCornerRadius = new CyveZoCornerRadius(4);
        /// <summary>
        /// A side variant rounds two neighbouring argument positions with 4 and squares the other
        /// two with 0: 1 and 4 for Left, 1 and 2 for Top, 2 and 3 for Right, 3 and 4 for Bottom.
        /// </summary>
        public static readonly CyveZoCornerRadius ControlLeftCyveZoCornerRadius = new CyveZoCornerRadius(4, 0, 0, 4);
        public static readonly CyveZoCornerRadius ControlTopCyveZoCornerRadius = new CyveZoCornerRadius(4, 4, 0, 0);
        public static readonly CyveZoCornerRadius ControlRightCyveZoCornerRadius = new CyveZoCornerRadius(0, 4, 4, 0);
        public static readonly CyveZoCornerRadius ControlBottomCyveZoCornerRadius = new CyveZoCornerRadius(0, 0, 4, 4);
    }
}
