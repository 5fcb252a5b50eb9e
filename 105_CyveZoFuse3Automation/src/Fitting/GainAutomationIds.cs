/*
 * Supplies the ids for the gain screen under FittingAutomationIds, passing "GainAutomationIds" as
 * the single parent, without ToParams. The fields name the adjustment, cell and target-multiplier
 * lists and the mute, link, legend, display-option and MPO controls. The Get methods extend the
 * list base ids with items, either with or without a side.
 */
using System.Runtime.CompilerServices;

namespace CyveZo.Fuse3.Automation.Fitting;

public static class GainAutomationIds
{
    internal static string ConstructAutomationId([CallerMemberName] string id = "")
    {
        return FittingAutomationIds.ConstructAutomationId(id, "GainAutomationIds");
    }

    /// <summary>
    /// Passes null in place of a side, unlike GetCellItemsAutomationIds. That getter takes a side
    /// to match the separate CellItemsRight and CellItemsLeft lists.
    /// </summary>
    public static string GetAdjustmentItemsAutomationIds(params string[] items)
    {
        return Automation.ConstructAutomationId(AdjustmentItemsAutomationIds, null, items);
    }

    public static string GetCellItemsAutomationIds(string side, params string[] items)
    {
        return Automation.ConstructAutomationId(CellItemsAutomationIds, side, items);
    }

    public static string GetTargetMultiplierItemsAutomationIds(params string[] items)
    {
        return Automation.ConstructAutomationId(TargetMultiplierItemsAutomationIds, null, items);
    }

    public static readonly string AdjustmentItems = ConstructAutomationId();

    public static readonly string AdjustmentItemsAutomationIds = ConstructAutomationId();

    public static readonly string CellItemsRight = ConstructAutomationId();

    public static readonly string CellItemsLeft = ConstructAutomationId();

    /// <summary>
    /// This is the base id that GetCellItemsAutomationIds extends. It is a separate field from the
    /// right and left list ids above.
    /// </summary>
    public static readonly string CellItemsAutomationIds = ConstructAutomationId();

    public static readonly string MuteLeftAction = ConstructAutomationId();

    public static readonly string MuteRightAction = ConstructAutomationId();

    public static readonly string DisplayOptionsAction = ConstructAutomationId();

    public static readonly string LegendAction = ConstructAutomationId();

    public static readonly string LinkAction = ConstructAutomationId();

    public static readonly string TargetMultiplierItems = ConstructAutomationId();

    public static readonly string TargetMultiplierItemsAutomationIds = ConstructAutomationId();

    public static readonly string UseInstrumentMPOAction = ConstructAutomationId();
}
