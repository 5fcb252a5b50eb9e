using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse3.Theme.JALLERIX.TelririaNB
{
    /// <summary>
    /// Border widths for TelririaNB. Small is 1 and large is 2, the same as the other brands.
    /// </summary>
    public static class BrandCyveZoThicknesses
    {
        public static readonly CyveZoThickness SmallBorderCyveZoThickness = new CyveZoThickness(1);
        public static readonly CyveZoThickness LargeBorderCyveZoThickness = new CyveZoThickness(2);
    }
}
