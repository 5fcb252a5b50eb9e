/*
 * Supplies the ids for the physical properties screen under ConnectionAutomationIds, with this
 * class name as parent. It covers vent, tube, dome size, band quantity, max gain and max output
 * choices. Each choice has right and left list ids plus a base id. Six Get methods extend those
 * base ids with a side and item names, so a single entry of a list can be addressed.
 */
using System.Runtime.CompilerServices;

namespace CyveZo.Fuse3.Automation.Connection;
public static class PhysicalPropertiesAutomationIds
{
    internal static string ConstructAutomationId([CallerMemberName] string id = "")
    {
        return ConnectionAutomationIds.ConstructAutomationId(id, "PhysicalPropertiesAutomationIds");
    }

    /// <summary>
    /// Every Get method here follows one pattern: it passes its group's base id, the side and the
    /// items to Automation.ConstructAutomationId. For example, GetVentItemsAutomationIds(side, a,
    /// b) sends VentItemsAutomationIds, side and [a, b].
    /// </summary>
    public static string GetBandQuantityItemsAutomationIds(string side, params string[] items)
    {
        return Automation.ConstructAutomationId(BandQuantityItemsAutomationIds, side, items);
    }

    public static string GetMaxGainItemsAutomationIds(string side, params string[] items)
    {
        return Automation.ConstructAutomationId(MaxGainItemsAutomationIds, side, items);
    }

    public static string GetMaxOutputItemsAutomationIds(string side, params string[] items)
    {
        return Automation.ConstructAutomationId(MaxOutputItemsAutomationIds, side, items);
    }

    public static string GetVentItemsAutomationIds(string side, params string[] items)
    {
        return Automation.ConstructAutomationId(VentItemsAutomationIds, side, items);
    }

    public static string GetTubeItemsAutomationIds(string side, params string[] items)
    {
        return Automation.ConstructAutomationId(TubeItemsAutomationIds, side, items);
    }

    /// <summary>
    /// Extends DomeSizeItemsAutomationIds, the dome size group's base id, with the side and items.
    /// </summary>
    public static string GetDomeSideItemsAutomationIds(string side, params string[] items)
    {
        return Automation.ConstructAutomationId(DomeSizeItemsAutomationIds, side, items);
    }

    /// <summary>
    /// Fields come in groups of three: a right id, a left id, and the base id that the matching Get
    /// method extends. All of them are derived from their names, so the groups must keep these
    /// exact field names.
    /// </summary>
    public static readonly string RightVentItems = ConstructAutomationId();
    public static readonly string LeftVentItems = ConstructAutomationId();
    public static readonly string VentItemsAutomationIds = ConstructAutomationId();

    public static readonly string RightTubeItems = ConstructAutomationId();
    public static readonly string LeftTubeItems = ConstructAutomationId();
    public static readonly string TubeItemsAutomationIds = ConstructAutomationId();

    public static readonly string RightDomeSizeItems = ConstructAutomationId();
    public static readonly string LeftDomeSizeItems = ConstructAutomationId();
    public static readonly string DomeSizeItemsAutomationIds = ConstructAutomationId();

    public static readonly string RightBandQuantityItems = ConstructAutomationId();
    public static readonly string LeftBandQuantityItems = ConstructAutomationId();
    public static readonly string BandQuantityItemsAutomationIds = ConstructAutomationId();

    public static readonly string RightMaxGainItems = ConstructAutomationId();
    public static readonly string LeftMaxGainItems = ConstructAutomationId();
    public static readonly string MaxGainItemsAutomationIds = ConstructAutomationId();

    public static readonly string RightMaxOutputItems = ConstructAutomationId();
    public static readonly string LeftMaxOutputItems = ConstructAutomationId();
    public static readonly string MaxOutputItemsAutomationIds = ConstructAutomationId();
}
