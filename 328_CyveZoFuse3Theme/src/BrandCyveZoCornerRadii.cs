/*
 * Holds the brand's control corner radii as static properties that other code reads, and lets them
 * be replaced at runtime: one at a time by property name, or all at once from an override type
 * whose static members share the property names.
 */
using CyveZo.Fuse3.Theme.Extensions;
using System;

namespace CyveZo.Fuse3.Theme
{
    public static class BrandCyveZoCornerRadii
    {
        #region Methods

        /// <summary>
        /// The name is the property name, such as ControlTopCyveZoCornerRadius; an unknown name
        /// leaves every radius unchanged.
        /// </summary>
        public static void UpdateBrandCyveZoCornerRadiusByName(string name, CyveZoCornerRadius cyveZoCornerRadius)
        {
            cyveZoCornerRadius.UpdatePublicOrStaticFieldByName(typeof(BrandCyveZoCornerRadii), name);
        }

        public static void UpdateBrandCyveZoCornerRadiiByType(Type overrideType)
        {
            typeof(BrandCyveZoCornerRadii).UpdatePublicOrStaticFieldsFromOneTypeToAnother(overrideType);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Radii are listed in the order the CyveZoCornerRadius constructor takes them; the
        /// one-argument form applies 4 to every corner.
        /// </summary>
        public static CyveZoCornerRadius ControlCyveZoCornerRadius { get; internal set; } = new CyveZoCornerRadius(4);

        /// <summary>
        /// Only the first and fourth radii are nonzero; Top, Right and Bottom use positions
        /// one-two, two-three and three-four.
        /// </summary>
        public static CyveZoCornerRadius ControlLeftCyveZoCornerRadius { get; internal set; } = new CyveZoCornerRadius(4, 0, 0, 4);

        public static CyveZoCornerRadius ControlTopCyveZoCornerRadius { get; internal set; } = new CyveZoCornerRadius(4, 4, 0, 0);

        public static CyveZoCornerRadius ControlRightCyveZoCornerRadius { get; internal set; } = new CyveZoCornerRadius(0, 4, 4, 0);

        public static CyveZoCornerRadius ControlBottomCyveZoCornerRadius { get; internal set; } = new CyveZoCornerRadius(0, 0, 4, 4);

        #endregion
    }
}
