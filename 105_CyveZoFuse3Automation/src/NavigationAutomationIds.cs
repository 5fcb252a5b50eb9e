/*
 * Roots mode ids under the "NavigationAutomationIds" prefix. For example, Main becomes
 * "NavigationAutomationIds.Main".
 */
namespace CyveZo.Fuse3.Automation;

public static class NavigationAutomationIds
{
    /// <summary>
    /// Parent ids go between the prefix and the member name: ("X", "A", "B") gives
    /// "NavigationAutomationIds.A.B.X", and blank parents are dropped.
    /// </summary>
    internal static string ConstructAutomationId([System.Runtime.CompilerServices.CallerMemberName] string id = "", params string[] parentIds)
        => Automation.ConstructAutomationId(nameof(NavigationAutomationIds), id, parentIds);

    // Modes
    public static readonly string StandAlone = ConstructAutomationId();
    public static readonly string Main = ConstructAutomationId();
    public static readonly string ExpressFit = ConstructAutomationId();
    public static readonly string Theming = ConstructAutomationId();
    public static readonly string Sandbox = ConstructAutomationId();
    public static readonly string AutoREM = ConstructAutomationId();
}
