/*
 * Supplies the ids for the DFS calibration screen, with this class name as parent under
 * ConnectionAutomationIds. The fields cover the calibrate, stop and mute controls, the info and
 * stopped messages, and the legend. GetCalibrateItemsAutomationIds extends
 * CalibrateItemsAutomationIds with a side and item names so that single entries can be addressed.
 */
using System.Runtime.CompilerServices;

namespace CyveZo.Fuse3.Automation.Connection;
public static class DFSCalibrationAutomationIds
{
    internal static string ConstructAutomationId([CallerMemberName] string id = "")
    {
        return ConnectionAutomationIds.ConstructAutomationId(id, "DFSCalibrationAutomationIds");
    }

    /// <summary>
    /// The side comes first and then any number of items, which may be none. All of them are handed
    /// unchanged to Automation.ConstructAutomationId after the base id.
    /// </summary>
    public static string GetCalibrateItemsAutomationIds(string side, params string[] items)
    {
        return Automation.ConstructAutomationId(CalibrateItemsAutomationIds, side, items);
    }

    /// <summary>
    /// Every field below is set once from its own name through CallerMemberName. Renaming a field
    /// therefore changes the id it yields and breaks any lookup that uses the old value.
    /// </summary>
    public static readonly string CalibrateAction = ConstructAutomationId();
    public static readonly string CalibrateProgress = ConstructAutomationId();
    public static readonly string CalibrateItems = ConstructAutomationId();
    public static readonly string CalibrateItemsAutomationIds = ConstructAutomationId();
    public static readonly string StopCalibrateAction = ConstructAutomationId();
    public static readonly string MuteAfterAction = ConstructAutomationId();
    public static readonly string MuteRightAction = ConstructAutomationId();
    public static readonly string MuteLeftAction = ConstructAutomationId();
    public static readonly string InitialDFSInfoMsg = ConstructAutomationId();
    public static readonly string DFSStoppedMsg = ConstructAutomationId();
    public static readonly string MuteRightSideAction = ConstructAutomationId();
    public static readonly string MuteLeftSideAction = ConstructAutomationId();
    public static readonly string LegendAction = ConstructAutomationId();
}
