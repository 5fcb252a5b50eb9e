/*
 * Provides the AutoFit scope for automation ids by passing the class name and the caller's member
 * name to the shared builder.
 */
using System.Runtime.CompilerServices;

namespace CyveZo.Fuse3.Automation.AutoFit;

public static class AutoFitAutomationIds
{
    // ReSharper disable once NullableWarningSuppressionIsUsed
#pragma warning disable CS8625
    internal static string ConstructAutomationId([CallerMemberName] string id = "", params string[] parentIds)
#pragma warning restore CS8625
    {
        return Automation.ConstructAutomationId(nameof(AutoFitAutomationIds), id, parentIds);
    }
}
