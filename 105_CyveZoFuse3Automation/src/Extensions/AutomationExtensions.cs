/*
 * Provides ToParams, which puts a type's name in front of a parent-id array, so a nested id class
 * can add itself to the chain before forwarding.
 */
namespace CyveZo.Fuse3.Automation.Extensions;

internal static class AutomationExtensions
{
    internal static string[] ToParams(this string[]? parentIds, Type type)
    {
        var typeName = type?.Name;
        // A null array becomes an empty list, and a null or blank type name adds nothing. For
        // example, ["X"] with AdvancedFeaturesAutomationIds gives
        // ["AdvancedFeaturesAutomationIds", "X"], and null gives
        // ["AdvancedFeaturesAutomationIds"].
        var parentIdList = parentIds?.ToList() ?? new();

        if (!string.IsNullOrWhiteSpace(typeName))
        {
            if (parentIdList.Count == 0)
            {
                parentIdList.Add(typeName);
            }
            else
            {
                parentIdList.Insert(0, typeName);
            }
        }

        return parentIdList.ToArray();
    }
}
