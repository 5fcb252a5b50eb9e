/*
 * Five fixed 4.0 radii: the single-value form passes 4.0 once, and each four-value form keeps two
 * positions nonzero, 1 and 4 for Left, 1 and 2 for Top, 2 and 3 for Right, 3 and 4 for Bottom.
 */
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse3.Theme.JALLERIX.CyveZo
{
	public static class BrandCyveZoCornerRadii
	{
		public static readonly CyveZoCornerRadius ControlCyveZoCornerRadius = new CyveZoCornerRadius(4.0);
		public static readonly CyveZoCornerRadius ControlLeftCyveZoCornerRadius = new CyveZoCornerRadius(4.0, 0.0, 0.0, 4.0);
		public static readonly CyveZoCornerRadius ControlTopCyveZoCornerRadius = new CyveZoCornerRadius(4.0, 4.0, 0.0, 0.0);
		public static readonly CyveZoCornerRadius ControlRightCyveZoCornerRadius = new CyveZoCornerRadius(0.0, 4.0, 4.0, 0.0);
		public static readonly CyveZoCornerRadius ControlBottomCyveZoCornerRadius = new CyveZoCornerRadius(0.0, 0.0, 4.0, 4.0);
	}
}
