/*
 * Two border thicknesses, 1.0 and 2.0, each built once from a single value at type initialization.
 */
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse3.Theme.JALLERIX.CyveZo
{
	public static class BrandCyveZoThicknesses
	{
		public static readonly CyveZoThickness SmallBorderCyveZoThickness = new CyveZoThickness(1.0);
		public static readonly CyveZoThickness LargeBorderCyveZoThickness = new CyveZoThickness(2.0);
	}
}
