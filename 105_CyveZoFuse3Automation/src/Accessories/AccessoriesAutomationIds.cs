/*
 * Supplies automation ids for pairing, unpairing, retrying and cancelling four kinds of accessory:
 * remote control, Bluetooth bridge, streamer and BLE. Each static field receives its own name
 * through CallerMemberName when the class is initialized. The shared builder then combines that
 * name with the class name. GetParameterizedAutomationIds derives ids for per-item elements at run
 * time, using one of these action ids as the base.
 */
using System.Runtime.CompilerServices;

namespace CyveZo.Fuse3.Automation.Accessories;

public static class AccessoriesAutomationIds
{
    public static readonly string PairRemoteControlAction = ConstructAutomationId();
    public static readonly string UnpairRemoteControlAction = ConstructAutomationId();
    public static readonly string RetryRemoteControlAction = ConstructAutomationId();
    public static readonly string CancelRemoteControlAction = ConstructAutomationId();

    public static readonly string PairBluetoothBridgeAction = ConstructAutomationId();
    public static readonly string UnpairBluetoothBridgeAction = ConstructAutomationId();
    public static readonly string RetryBluetoothBridgeAction = ConstructAutomationId();
    public static readonly string CancelBluetoothBridgeAction = ConstructAutomationId();

    public static readonly string PairStreamerAction = ConstructAutomationId();
    public static readonly string UnpairStreamerAction = ConstructAutomationId();
    public static readonly string RetryStreamerAction = ConstructAutomationId();
    public static readonly string CancelStreamerAction = ConstructAutomationId();

    public static readonly string PairBleAction = ConstructAutomationId();
    public static readonly string UnpairBleAction = ConstructAutomationId();
    public static readonly string RetryBleAction = ConstructAutomationId();
    public static readonly string CancelBleAction = ConstructAutomationId();

    public static string GetParameterizedAutomationIds(string action, params string[] items)
    {
        // Unlike the field initializers, this passes the action id as the first argument, null as
        // the member id and the items as parents. For example, PairStreamerAction with items "a"
        // and "b" gives (PairStreamerAction, null, ["a", "b"]).
        return Automation.ConstructAutomationId(action, null, items);
    }

    // ReSharper disable once NullableWarningSuppressionIsUsed
#pragma warning disable CS8625
    internal static string ConstructAutomationId([CallerMemberName] string id = "", params string[] parentIds)
#pragma warning restore CS8625
    {
        return Automation.ConstructAutomationId(nameof(AccessoriesAutomationIds), id, parentIds);
    }
}
