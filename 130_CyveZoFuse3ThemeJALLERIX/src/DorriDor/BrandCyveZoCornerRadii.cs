/*
 * Holds the same five radii as the CyveZo class: a single-value 4.0 and four one-sided forms
 * keeping positions 1 and 4, 1 and 2, 2 and 3, or 3 and 4 nonzero.
 */
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse3.Theme.JALLERIX.DorriDor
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
