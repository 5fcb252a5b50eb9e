using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse3.Theme.JALLERIX.GartaVan;

/// <summary>
/// Corner radii for the GartaVan edition. The values are identical to the other editions, with
/// corners in clockwise order from the top left.
/// </summary>
public static class BrandCyveZoCornerRadii
{
    public static readonly CyveZoCornerRadius ControlCyveZoCornerRadius = new CyveZoCornerRadius(4.0);
    public static readonly CyveZoCornerRadius ControlLeftCyveZoCornerRadius = new CyveZoCornerRadius(4.0, 0.0, 0.0, 4.0);
    public static readonly CyveZoCornerRadius ControlTopCyveZoCornerRadius = new CyveZoCornerRadius(4.0, 4.0, 0.0, 0.0);
    public static readonly CyveZoCornerRadius ControlRightCyveZoCornerRadius = new CyveZoCornerRadius(0.0, 4.0, 4.0, 0.0);
    public static readonly CyveZoCornerRadius ControlBottomCyveZoCornerRadius = new CyveZoCornerRadius(0.0, 0.0, 4.0, 4.0);
}
