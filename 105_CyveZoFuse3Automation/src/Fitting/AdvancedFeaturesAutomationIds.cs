/*
 * Supplies the ids for the advanced features screen under FittingAutomationIds. Its
 * ConstructAutomationId uses ToParams to put this class name in front of any parentIds. Its own
 * fields therefore get ["AdvancedFeaturesAutomationIds"] as parents, and nested classes keep their
 * own name after it. The three Get methods extend the feature item, range and action base ids with
 * a side and items.
 */
using System.Runtime.CompilerServices;
using CyveZo.Fuse3.Automation.Extensions;

namespace CyveZo.Fuse3.Automation.Fitting;

public static class AdvancedFeaturesAutomationIds
{
    internal static string ConstructAutomationId([CallerMemberName] string id = "", params string[] parentIds)
    {
        // For example, NoiseTrackerAutomationIds passes "NoiseTrackerAutomationIds". That becomes
        // ["AdvancedFeaturesAutomationIds", "NoiseTrackerAutomationIds"] before it reaches
        // FittingAutomationIds.ConstructAutomationId.
        return FittingAutomationIds.ConstructAutomationId(id, parentIds.ToParams(typeof(AdvancedFeaturesAutomationIds)));
    }

    /// <summary>
    /// Each getter reads a base field below and adds the side and items. No default side is
    /// applied.
    /// </summary>
    public static string GetFeatureItemsAutomationIds(string side, params string[] items)
    {
        return Automation.ConstructAutomationId(FeatureItemsAutomationIds, side, items);
    }

    public static string GetFeatureRangeAutomationIds(string side, params string[] items)
    {
        return Automation.ConstructAutomationId(FeatureRangeAutomationIds, side, items);
    }

    public static string GetFeatureActionAutomationIds(string side, params string[] items)
    {
        return Automation.ConstructAutomationId(FeatureActionAutomationIds, side, items);
    }

    public static readonly string NoiseTrackerRightAction = ConstructAutomationId();
    public static readonly string NoiseTrackerLeftAction = ConstructAutomationId();
    public static readonly string FeatureDemoAction = ConstructAutomationId();
    public static readonly string RFUAction = ConstructAutomationId();
    public static readonly string FeatureItems = ConstructAutomationId();
    public static readonly string FeatureItemsAutomationIds = ConstructAutomationId();
    public static readonly string FeatureRange = ConstructAutomationId();
    public static readonly string FeatureRangeAutomationIds = ConstructAutomationId();
    public static readonly string FeatureAction = ConstructAutomationId();
    public static readonly string FeatureActionAutomationIds = ConstructAutomationId();
    public static readonly string CalibrateAction = ConstructAutomationId();
    public static readonly string SaveAction = ConstructAutomationId();
}
