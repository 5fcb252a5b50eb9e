/*
 * Builds Sandbox ids under the same "NavigationAutomationIds.MainAutomationIds" root as
 * MainAutomationIds. Each nested class adds its own name as a segment before its fields' names.
 */
using System.Runtime.CompilerServices;
using static CyveZo.Fuse3.Automation.NavigationAutomationIds;

namespace CyveZo.Fuse3.Automation;

public static class SandboxAutomationIds
{
    /// <summary>
    /// Panels becomes "NavigationAutomationIds.MainAutomationIds.Panels"; the blank parentId is
    /// dropped.
    /// </summary>
    private static string ConstructAutomationId([CallerMemberName] string id = "", string parentId = "") => NavigationAutomationIds.ConstructAutomationId(id, nameof(MainAutomationIds), parentId);

    // Primary Actions
    public static readonly string Panels = ConstructAutomationId(parentId: "");
    public static readonly string Charts = ConstructAutomationId(parentId: "");

    public static class PanelsAutomationIds
    {
        /// <summary>
        /// MaterialGrid becomes
        /// "NavigationAutomationIds.MainAutomationIds.PanelsAutomationIds.MaterialGrid".
        /// </summary>
        private static string ConstructAutomationId([CallerMemberName] string id = "") => SandboxAutomationIds.ConstructAutomationId(id, nameof(PanelsAutomationIds));

        // Secondary Actions
        public static readonly string MaterialGrid = ConstructAutomationId();
    }

    public static class ChartsAutomationIds
    {
        /// <summary>
        /// Audiogram gets ChartsAutomationIds as an extra segment, which keeps it apart from
        /// AudiogramAutomationIds ids elsewhere.
        /// </summary>
        private static string ConstructAutomationId([CallerMemberName] string id = "") => SandboxAutomationIds.ConstructAutomationId(id, nameof(ChartsAutomationIds));

        // Secondary Actions
        public static readonly string Audiogram = ConstructAutomationId();
    }
}
