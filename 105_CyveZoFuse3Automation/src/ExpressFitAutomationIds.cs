/*
 * Builds ExpressFit ids under the MainAutomationIds path, so each value is
 * "NavigationAutomationIds.MainAutomationIds.<field name>". For example, Save gives
 * "NavigationAutomationIds.MainAutomationIds.Save".
 */
using System.Runtime.CompilerServices;
using static CyveZo.Fuse3.Automation.NavigationAutomationIds;

namespace CyveZo.Fuse3.Automation;

public static class ExpressFitAutomationIds
{
    /// <summary>
    /// The ExpressFitAutomationIds name is not part of the id. A field here with the same name as a
    /// top-level MainAutomationIds field would therefore produce the same string.
    /// </summary>
    private static string ConstructAutomationId([CallerMemberName] string id = "") => NavigationAutomationIds.ConstructAutomationId(id, nameof(MainAutomationIds));

    // Primary Actions
    public static readonly string Connect = ConstructAutomationId();
    public static readonly string Insitu = ConstructAutomationId();
    public static readonly string Reconfiguration = ConstructAutomationId();
    public static readonly string PhysicalProperties = ConstructAutomationId();
    public static readonly string InitialFit = ConstructAutomationId();
    public static readonly string Calibrate = ConstructAutomationId();
    public static readonly string Save = ConstructAutomationId();
}
