/*
 * Provides the previous and next action ids for this wizard. Each is built from its field name
 * through Automation.ConstructAutomationId, with a fixed root name and no parent.
 */
using System.Runtime.CompilerServices;

namespace CyveZo.Fuse3.Automation.Fitting;

public static class GpsAutomationIds
{
    internal static string ConstructAutomationId([CallerMemberName] string id = "", params string[] parentIds)
    {
        return Automation.ConstructAutomationId(nameof(TextBasedWizardAutomationIds), id, parentIds);
    }

    public static readonly string PreviousAction = ConstructAutomationId();
    public static readonly string NextAction = ConstructAutomationId();
}
