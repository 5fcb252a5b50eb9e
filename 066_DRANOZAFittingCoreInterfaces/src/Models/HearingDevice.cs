/*
 * Base model of a hearing device. It carries product, serial, state and side data, together with
 * events that derived classes raise through the protected Notify helpers. IsPairedTo, Beep and
 * DisposeAsync are virtual no-op defaults that a subclass can override with real device behaviour.
 */
using CyveZo.XPlatform.Common;
using DRANOZA.Markets.Products;
using CyveZo.XPlatform.HardwareExtensions;

namespace DRANOZA.Fitting.Core.Interfaces.Models;

public class HearingDevice : IDeepCloneable, IAsyncDisposable
{
    /// <summary>
    /// HearingDeviceExtensions treats the Unix epoch here as "not fitted".
    /// </summary>
    public DateTimeOffset DateModified { get; set; }
    public Product Product { get; set; } = null!;
    public string SerialNumber { get; set; } = null!;
    public DeviceState DeviceState { get; set; } = DeviceState.Connectable;
    public bool IsSettingsTransferRequired { get; set; }
    public DetectableReceiverData DetectableReceiverData { get; set; } = null!;
    public EarSide Side { get; set; } = EarSide.None;
    public EarSide FittedSide { get; set; } = EarSide.None;
    /// <summary>
    /// Free-form flag strings. IsFlexDevice looks for "Flex" in this list.
    /// </summary>
    public List<string> Properties { get; set; } = new List<string>();

    /// <summary>
    /// Each Notify helper invokes its event with ?., so raising an event with no subscribers does
    /// nothing.
    /// </summary>
    public event Action<ReceiverStatus> ReceiverStatusChanged = default!;
    public event Action<int> BatteryLevelChanged = default!;
    public event Action<int> SignalStrengthChanged = default!;
    public event Action ButtonPushed = default!;
    public event Action<DeviceState> DeviceStateChanged = default!;

    protected void NotifyReceiverStatusChanged(ReceiverStatus receiverStatus) => ReceiverStatusChanged?.Invoke(receiverStatus);
    protected void NotifyBatteryLevelChanged(int batteryLevel) => BatteryLevelChanged?.Invoke(batteryLevel);
    protected void NotifySignalStrengthChanged(int signalStrength) => SignalStrengthChanged?.Invoke(signalStrength);
    protected void NotifyButtonPushed() => ButtonPushed?.Invoke();
    protected void NotifyDeviceStateChanged(DeviceState deviceState) => DeviceStateChanged?.Invoke(deviceState);

    /// <summary>
    /// The base class never reports a pairing.
    /// </summary>
    public virtual bool IsPairedTo(HearingDevice hearingDevice)
    {
        return false;
    }

    public virtual Task Beep() => Task.CompletedTask;
    public virtual ValueTask DisposeAsync() => ValueTask.CompletedTask;
}
