/*
 * Module path constants plus the import identifier.
 */
namespace DRANOZA.Web.CommonComponents;
public static class JS
{
    public const string Import = "import";
    /// <summary>
    /// Paths point into this library's static web assets under _content, relative to the app base.
    /// </summary>
    public const string ComponentsJs = "./_content/DRANOZA.Web.CommonComponents/js/components.js";
    public const string AudiogramJs = "./_content/DRANOZA.Web.CommonComponents/js/charts/audiogramchart.js";
    public const string OpenTokJs = "./_content/DRANOZA.Web.CommonComponents/js/apis/opentok.js";
}
