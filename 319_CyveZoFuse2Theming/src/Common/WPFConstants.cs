/*
 * WPF and XAML names used to build or read resource markup and URIs: namespace URIs and prefixes,
 * element and attribute names, corner and side names, and format and regex strings built from
 * them.
 */
namespace CyveZo.Fuse2.Theming.Common
{
    public static class WPFConstants
    {
        #region Constants
        public const string PRESENTATION_NAMESPACE = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";

        public const string XAML_NAMESPACE = "http://schemas.microsoft.com/winfx/2006/xaml";

        /// <summary>
        /// Maps the system prefix to the mscorlib System namespace, so elements such as
        /// system:Double can be declared.
        /// </summary>
        public const string SYSTEM_NAMESPACE = "clr-namespace:System;assembly=mscorlib";

        public const string X_PREFIX = "x";

        public const string SYSTEM_PREFIX = "system";

        public const string RESOURCE_DICTIONARY = "ResourceDictionary";

        public const string COLOR = "Color";

        public const string BRUSH = "Brush";

        public const string SOLID_COLOR_BRUSH = "SolidColorBrush";

        public const string CORNER_RADIUS = "CornerRadius";

        public const string DOUBLE = "Double";

        public const string FONT_FAMILY = "FontFamily";

        public const string KEY = "Key";

        public const string STATIC_RESOURCE = "StaticResource";

        public const string DYNAMIC_RESOURCE = "DynamicResource";

        public const string PACK_URI = "pack://application:,,,/";

        public const string COMPONENT = ";Component/";

        public const string TOP_LEFT = "TopLeft";

        public const string TOP_RIGHT = "TopRight";

        public const string BOTTOM_RIGHT = "BottomRight";

        public const string BOTTOM_LEFT = "BottomLeft";

        public const string LEFT = "Left";

        public const string TOP = "Top";

        public const string RIGHT = "Right";

        public const string BOTTOM = "Bottom";
        #endregion

        #region Formats
        public static readonly string AbsolutePackUriFormat = PACK_URI + "{0}" + COMPONENT + "{1}";

        /// <summary>
        /// Relative form with a folder slot, e.g. /Asm;Component/Images/Logo.
        /// </summary>
        public static readonly string AbsoluteUriWithPathFormat = "/{0}" + COMPONENT + "{1}/{2}";

        /// <summary>
        /// After string.Format, {{ and }} become single braces, so key X gives {StaticResource X}.
        /// </summary>
        public static readonly string StaticResourceFormat = @"{{" + STATIC_RESOURCE + @" {0}}}";

        public static readonly string DynamicResourceFormat = @"{{" + DYNAMIC_RESOURCE + @" {0}}}";

        /// <summary>
        /// A regex, not a format, so braces stay single; the lazy (.*?) captures the key up to the
        /// first closing brace, so {StaticResource X} yields X in group 1.
        /// </summary>
        public static readonly string StaticResourceRegex = @"{" + STATIC_RESOURCE + @" (.*?)}";

        public static readonly string DynamicResourceRegexPattern = @"{" + DYNAMIC_RESOURCE + @" (.*?)}";

        /// <summary>
        /// Comma-separated with no spaces, unlike the corner radius template, which uses
        /// comma-space.
        /// </summary>
        public static readonly string ThicknessFormat = "{0},{1},{2},{3}";
        #endregion
    }
}
