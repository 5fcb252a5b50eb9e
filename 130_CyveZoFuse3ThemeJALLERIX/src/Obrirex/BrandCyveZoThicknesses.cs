using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse3.Theme.JALLERIX.Obrirex;

/// <summary>
/// Border widths for Obrirex: 1.0 for small and 2.0 for large, applied on every side.
/// </summary>
public static class BrandCyveZoThicknesses
{
    public static readonly CyveZoThickness SmallBorderCyveZoThickness = new CyveZoThickness(1.0);
    public static readonly CyveZoThickness LargeBorderCyveZoThickness = new CyveZoThickness(2.0);
}
