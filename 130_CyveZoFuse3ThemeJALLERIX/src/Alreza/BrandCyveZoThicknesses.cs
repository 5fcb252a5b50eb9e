using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse3.Theme.JALLERIX.Alreza;

/// <summary>
/// Border widths for the Alreza edition: small is 1.0 and large is 2.0, applied on every side.
/// </summary>
public static class BrandCyveZoThicknesses
{
    public static readonly CyveZoThickness SmallBorderCyveZoThickness = new CyveZoThickness(1.0);
    public static readonly CyveZoThickness LargeBorderCyveZoThickness = new CyveZoThickness(2.0);
}
