/*
 * Provides five fixed corner-radius values for Alreza controls: a uniform one and four that round
 * only one side.
 */
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse3.Theme.JALLERIX.Alreza;

/// <summary>
/// Corner radii for the Alreza edition, 4.0 for every rounded corner.
/// </summary>
public static class BrandCyveZoCornerRadii
{
    public static readonly CyveZoCornerRadius ControlCyveZoCornerRadius = new CyveZoCornerRadius(4.0);
    /// <summary>
    /// The four-value radii round exactly the side their names give if read clockwise from the top
    /// left. Nothing derives them from ControlCyveZoCornerRadius, so each 4.0 must be edited on its
    /// own.
    /// </summary>
    public static readonly CyveZoCornerRadius ControlLeftCyveZoCornerRadius = new CyveZoCornerRadius(4.0, 0.0, 0.0, 4.0);
    public static readonly CyveZoCornerRadius ControlTopCyveZoCornerRadius = new CyveZoCornerRadius(4.0, 4.0, 0.0, 0.0);
    public static readonly CyveZoCornerRadius ControlRightCyveZoCornerRadius = new CyveZoCornerRadius(0.0, 4.0, 4.0, 0.0);
    public static readonly CyveZoCornerRadius ControlBottomCyveZoCornerRadius = new CyveZoCornerRadius(0.0, 0.0, 4.0, 4.0);
}
