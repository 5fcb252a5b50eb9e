using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse3.Theme.JALLERIX.Prinovan
{
    /// <summary>
    /// Border widths for Prinovan. Small is 1 and large is 2.
    /// </summary>
    public static class BrandCyveZoThicknesses
    {
        public static readonly CyveZoThickness SmallBorderCyveZoThickness = new CyveZoThickness(1);
        public static readonly CyveZoThickness LargeBorderCyveZoThickness = new CyveZoThickness(2);
    }
}
