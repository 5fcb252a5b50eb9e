/*
 * Holds the brand's small and large border thicknesses, 1 and 2 by default, as static properties
 * replaceable by property name or by copying same-named static members from an override type.
 */
using CyveZo.Fuse3.Theme.Extensions;
using System;

namespace CyveZo.Fuse3.Theme
{
    public static class BrandCyveZoThicknesses
    {
        #region Methods

        public static void UpdateBrandCyveZoThicknessByName(string name, CyveZoThickness cyveZoThicknesses)
        {
            cyveZoThicknesses.UpdatePublicOrStaticFieldByName(typeof(BrandCyveZoThicknesses), name);
        }

        /// <summary>
        /// Members of overrideType with no matching property here are skipped.
        /// </summary>
        public static void UpdateBrandCyveZoThicknessesByType(Type overrideType)
        {
            typeof(BrandCyveZoThicknesses).UpdatePublicOrStaticFieldsFromOneTypeToAnother(overrideType);
        }

        #endregion

        #region Properties

        public static CyveZoThickness SmallBorderCyveZoThickness { get; internal set; } = new CyveZoThickness(1);

        public static CyveZoThickness LargeBorderCyveZoThickness { get; internal set; } = new CyveZoThickness(2);

        #endregion
    }
}
