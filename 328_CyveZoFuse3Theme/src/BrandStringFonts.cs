/*
 * Holds the brand name, resource assembly and three font strings used by the theme, each
 * replaceable by property name or from an override type.
 */
using CyveZo.Fuse3.Theme.Extensions;
using System;
using System.Reflection;

namespace CyveZo.Fuse3.Theme
{
    public static class BrandStringFonts
    {
        #region Methods

        public static void UpdateBrandStringFontByName(string name, string font)
        {
            // A null font is ignored here, whereas the by-type copy below passes null values
            // through.
            if (font != null)
            {
                font.UpdatePublicOrStaticFieldByName(typeof(BrandStringFonts), name);
            }
        }

        public static void UpdateBrandStringFontsByType(Type overrideType)
        {
            typeof(BrandStringFonts).UpdatePublicOrStaticFieldsFromOneTypeToAnother(overrideType);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Defaults to the assembly declaring this class; only the by-type copy can replace it,
        /// since the by-name method takes a string.
        /// </summary>
        public static Assembly Assembly { get; internal set; } = typeof(BrandStringFonts).GetTypeInfo().Assembly;
        public static string Brand { get; internal set; } = string.Empty;
        public static string RegularFontString { get; internal set; } = "#QuickSand";
        public static string MediumFontString { get; internal set; } = "#QuickSand";
        public static string LightFontString { get; internal set; } = "#QuickSand";

        #endregion


    }
}
