/*
 * Holds string.Format templates that write C# source files: each outer template wraps a static
 * class, and its {0} slot takes the field lines built from the matching per-item template. Doubled
 * braces in the outer templates become single braces after formatting. The per-item templates use
 * single-brace slots for the field's type, name and value.
 */
namespace CyveZo.Fuse2.Theming.Common
{
    public static class CSharpTemplateConstants
    {
        public const string BRAND_CYVEZO_FONTS_TEMPLATE_FORMAT = @"#region Using Directives
using System.Reflection;
#endregion

namespace CyveZo.Fuse3.JALLERIX.Theme
{{
    /// <summary> </summary>
    public static class BrandStringFonts
    {{
        #region Fields
        /// <summary> </summary>
        public static readonly Assembly Assembly = typeof(BrandStringFonts).GetTypeInfo().Assembly;

        {0}
        #endregion
    }}
}}";

        /// <summary>
        /// Slot 0 is the field type, 1 its name and 2 its value, written inside a string literal;
        /// each doubled quote in the verbatim string gives one quote.
        /// </summary>
        public const string BRAND_CYVEZO_FONT_TEMPLATE_FORMAT = @"      /// <summary> </summary>
        public static readonly {0} {1} = ""{2}"";";

        public const string BRAND_CYVEZO_COLORS_TEMPLATE_FORMAT = @"#region Using Directives
using CyveZo.Fuse3.Theme;
#endregion

namespace CyveZo.Fuse3.JALLERIX.Theme
{{
    /// <summary> </summary>
    public static class BrandCyveZoColors
    {{
        #region Fields
        {0}
        #endregion
    }}
}}";

        public const string BRAND_CYVEZO_COLOR_TEMPLATE_FORMAT = @"      /// <summary> </summary>
        public static readonly {0} {1} = new {0}(""{2}"");";

        public const string BRAND_CYVEZO_CORNER_RADII_TEMPLATE_FORMAT = @"#region Using Directives
using CyveZo.Fuse3.Theme;
#endregion

namespace CyveZo.Fuse3.JALLERIX.Theme
{{
    /// <summary> </summary>
    public static class BrandCyveZoCornerRadii
    {{
        #region Fields
        {0}
        #endregion
    }}
}}";

        /// <summary>
        /// Slots 2 to 5 are joined with comma-space into one quoted constructor argument, e.g.
        /// values 4, 4, 0, 0 give new {0}("4, 4, 0, 0").
        /// </summary>
        public const string BRAND_CYVEZO_CORNER_RADIUS_TEMPLATE_FORMAT = @"      /// <summary> </summary>
        public static readonly {0} {1} = new {0}(""{2}, {3}, {4}, {5}"");";
    }
}
