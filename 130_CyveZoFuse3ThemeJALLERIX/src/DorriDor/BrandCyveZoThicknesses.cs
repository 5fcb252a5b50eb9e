/*
 * Holds the same two border thicknesses, 1.0 and 2.0, as the other brand namespaces.
 */
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse3.Theme.JALLERIX.DorriDor
{
	public static class BrandCyveZoThicknesses
	{
		public static readonly CyveZoThickness SmallBorderCyveZoThickness = new CyveZoThickness(1.0);
		public static readonly CyveZoThickness LargeBorderCyveZoThickness = new CyveZoThickness(2.0);
	}
}
