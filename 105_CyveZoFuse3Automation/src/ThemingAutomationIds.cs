/*
 * Builds theming ids under the "NavigationAutomationIds.MainAutomationIds" root. The primary
 * fields add only their own name, and each nested class adds its own name before its fields'
 * names, as in "NavigationAutomationIds.MainAutomationIds.FontAutomationIds.Size".
 */
using System.Runtime.CompilerServices;
using static CyveZo.Fuse3.Automation.NavigationAutomationIds;

namespace CyveZo.Fuse3.Automation;

public static class ThemingAutomationIds
{
    /// <summary>
    /// parentId "" is dropped, so Font becomes "NavigationAutomationIds.MainAutomationIds.Font"
    /// with no ThemingAutomationIds segment.
    /// </summary>
    private static string ConstructAutomationId([CallerMemberName] string id = "", string parentId = "") => NavigationAutomationIds.ConstructAutomationId(id, nameof(MainAutomationIds), parentId);

    // Primary Actions
    public static readonly string Font = ConstructAutomationId(parentId: "");
    public static readonly string Color = ConstructAutomationId(parentId: "");
    public static readonly string Style = ConstructAutomationId(parentId: "");
    public static readonly string Image = ConstructAutomationId(parentId: "");

    public static class FontAutomationIds
    {
        /// <summary>
        /// Calls the outer private method, passing the nested class name as parentId.
        /// </summary>
        private static string ConstructAutomationId([CallerMemberName] string id = "") => ThemingAutomationIds.ConstructAutomationId(id, nameof(FontAutomationIds));

        // Secondary Actions
        public static readonly string Selection = ConstructAutomationId();
        public static readonly string Size = ConstructAutomationId();
    }

    public static class ColorAutomationIds
    {
        /// <summary>
        /// Selection here differs from FontAutomationIds.Selection only by the nested class
        /// segment, "ColorAutomationIds" versus "FontAutomationIds".
        /// </summary>
        private static string ConstructAutomationId([CallerMemberName] string id = "") => ThemingAutomationIds.ConstructAutomationId(id, nameof(ColorAutomationIds));

        // Secondary Actions
        public static readonly string Selection = ConstructAutomationId();
    }

    public static class StyleAutomationIds
    {
        /// <summary>
        /// CornerRadius gives
        /// "NavigationAutomationIds.MainAutomationIds.StyleAutomationIds.CornerRadius".
        /// </summary>
        private static string ConstructAutomationId([CallerMemberName] string id = "") => ThemingAutomationIds.ConstructAutomationId(id, nameof(StyleAutomationIds));

        // Secondary Actions
        public static readonly string CornerRadius = ConstructAutomationId();
    }

    public static class ImageAutomationIds
    {
        /// <summary>
        /// Install here is "NavigationAutomationIds.MainAutomationIds.ImageAutomationIds.Install",
        /// distinct from WebUpdatetAutomationIds.Install by prefix.
        /// </summary>
        private static string ConstructAutomationId([CallerMemberName] string id = "") => ThemingAutomationIds.ConstructAutomationId(id, nameof(ImageAutomationIds));

        // Secondary Actions
        public static readonly string Icon = ConstructAutomationId();
        public static readonly string Install = ConstructAutomationId();
        public static readonly string Brand = ConstructAutomationId();
    }
}
