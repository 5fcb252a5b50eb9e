/*
 * Holds the brand name and the assembly that brand images are read from, both replaceable by
 * property name or from an override type.
 */
using CyveZo.Fuse3.Theme.Extensions;
using System;
using System.Reflection;

namespace CyveZo.Fuse3.Theme
{
    public static class BrandStringImages
    {
        #region Methods

        /// <summary>
        /// The font argument is written as-is to the named property; Brand is the only string
        /// property here, and null is ignored.
        /// </summary>
        public static void UpdateBrandStringImagesByName(string name, string font)
        {
            if (font != null)
            {
                font.UpdatePublicOrStaticFieldByName(typeof(BrandStringImages), name);
            }
        }

        public static void UpdateBrandStringImagesByType(Type overrideType)
        {
            typeof(BrandStringImages).UpdatePublicOrStaticFieldsFromOneTypeToAnother(overrideType);
        }

        #endregion

        #region Properties

        public static Assembly Assembly { get; internal set; } = typeof(BrandStringImages).GetTypeInfo().Assembly;
        public static string Brand { get; internal set; } = string.Empty;

        #endregion
    }
}
