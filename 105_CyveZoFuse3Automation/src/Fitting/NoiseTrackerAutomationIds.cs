/*
 * Defines the ids for the noise tracker panel two levels below fitting. Its ConstructAutomationId
 * passes its class name to AdvancedFeaturesAutomationIds, which puts its own name in front. That
 * gives the parent chain ["AdvancedFeaturesAutomationIds", "NoiseTrackerAutomationIds"] under
 * FittingAutomationIds. The Get methods extend the preset and classifier range base ids with a
 * side and items.
 */
using System.Runtime.CompilerServices;

namespace CyveZo.Fuse3.Automation.Fitting;

public static class NoiseTrackerAutomationIds
{
    internal static string ConstructAutomationId([CallerMemberName] string id = "")
    {
        return AdvancedFeaturesAutomationIds.ConstructAutomationId(id, "NoiseTrackerAutomationIds");
    }

    public static string GetPresetItemsAutomationIds(string side, params string[] items)
    {
        return Automation.ConstructAutomationId(PresetItemsAutomationIds, side, items);
    }

    public static string GetClassifierRangeAutomationIds(string side, params string[] items)
    {
        return Automation.ConstructAutomationId(ClassifierRangeAutomationIds, side, items);
    }

    public static readonly string PresetItems = ConstructAutomationId();
    public static readonly string PresetItemsAutomationIds = ConstructAutomationId();
    public static readonly string ClassifierRangeAutomationIds = ConstructAutomationId();
    public static readonly string LinkAction = ConstructAutomationId();
    public static readonly string SaveAction = ConstructAutomationId();
    public static readonly string CloseAction = ConstructAutomationId();
    public static readonly string ResetAction = ConstructAutomationId();
}
