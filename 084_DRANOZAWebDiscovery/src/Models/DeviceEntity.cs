/*
 * Wraps a hearing device for discovery, keeping one current error derived from its device state
 * and detectable receiver, and re-raising its button pushes tagged with side and entity. The
 * constructor and UpdateHearingDevice subscribe to the device's three events and then evaluate
 * errors. State changes go straight to the state check, while receiver status changes rerun the
 * receiver checks. Device-state errors win over receiver errors, because the receiver steps never
 * overwrite or clear a non-receiver error. Equality and hashing use only the wrapped device, and
 * DisposeAsync detaches everything before disposing it.
 */
using DRANOZA.Fitting.Core.Interfaces.Models;
using DRANOZA.Markets.Products;
using DRANOZA.Web.CommonComponents;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.HardwareExtensions;

namespace DRANOZA.Web.Discovery.Models;

public class DeviceEntity : IDeviceEntity, IDeepCloneable, IAsyncDisposable
{
    public event Action<EarSide, DeviceEntity>? ButtonPushed;

    public event Action? ErrorStateChanged;

    public DeviceError? Error { get; set; }

    public HearingDevice HearingDevice { get; private set; }

    public Product Product => HearingDevice.Product;

    public EarSide Side => HearingDevice.Side;

    public EarSide FittedSide => HearingDevice.FittedSide;

    public bool IsSelected { get; private set; } = false;

    public bool CanPushToSelect { get; }

    public List<DeviceBadge> Badges { get; } = new();

    public DeviceEntity(HearingDevice hearingDevice, bool usePushToSelect = false)
    {
        HearingDevice = hearingDevice;
        SubscribeToEvents();
        EvaluateErrors();
        CanPushToSelect = usePushToSelect && hearingDevice.Product.SupportsPushToSelect();
        // Badges are built once from the initial product. The predicate includes the Flex display
        // property only for flex devices and every other property unconditionally.
        Badges.AddRange(HearingDevice.Product.GenerateBadges(Side, (product, property) =>
            property switch
            {
                nameof(DeviceBadge.Display.Flex) => hearingDevice?.IsFlexDevice() ?? false,
                _ => true
            }
        ));
    }

    /// <summary>
    /// Unsubscribing before the swap stops the old device from driving this entity. Error is not
    /// reset here, so the re-evaluation starts from the previous error.
    /// </summary>
    public void UpdateHearingDevice(HearingDevice hearingDevice)
    {
        UnsubscribeFromEvents();
        HearingDevice = hearingDevice;
        SubscribeToEvents();
        EvaluateErrors();
    }

    private void SubscribeToEvents()
    {
        HearingDevice.ReceiverStatusChanged += OnReceiverStatusChanged;
        HearingDevice.DeviceStateChanged += EvaluateDeviceStateErrors;
        HearingDevice.ButtonPushed += OnButtonPushed;
    }

    private void EvaluateErrors()
    {
        EvaluateDeviceStateErrors(HearingDevice.DeviceState);

        // evaluate receivers only if no foundational device error (charging...)
        if (Error == null && (HearingDevice?.SupportsDetectableReceiver() ?? false))
        {
            EvaluateReceiverErrors();
        }

        // The state check already raised this event, so subscribers see it twice per evaluation.
        ErrorStateChanged?.Invoke();
    }
    private bool IsBAHAProduct(Product product)
    {
        return false;

    }

    private bool IsBimodalProduct(Product product)
    {
        return product.SupportsDedicatedBimodal();

    }

    private bool IsCallanoProduct(Product product)
    {
        return false;

    }

    private void EvaluateReceiverErrors()
    {
        bool ReceiverChanged()
        {
            return HearingDevice.DetectableReceiverData.IsReceiverChanged() || HearingDevice.DetectableReceiverData.IsSideChanged();
        }
        // The local function above dereferences this data and is only called after this guard.
        if (HearingDevice.DetectableReceiverData == null) return;

        // The checks run in a fixed order, and each later one runs only while Error is null, so
        // the first failing condition sets the error.
        EvaluateReceiverError(ErrorType.ReceiverNotDetected, !HearingDevice.DetectableReceiverData.IsValidReceiverAttached(), "10385", "10420");

        if (Error == null)
        {
            EvaluateReceiverError(ErrorType.IncompatibleReceiver, HearingDevice.DetectableReceiverData.IsAttachedReceiverNotCompatible(),
                "10590", HearingDevice.Product.IsOTCDevice() ? "11279" : "10691");
        }
        if (Error == null)
        {
            // A changed receiver gives a non-fatal error with only a title key.
            EvaluateReceiverError(ErrorType.ReceiverChanged, ReceiverChanged(), "10482", null, false);
        }
    }

    private void EvaluateReceiverError(ErrorType errorType, bool condition, string? titleId = null, string? messageId = null, bool isFatal = true)
    {
        bool isReceiverError = Error?.ErrorType is ErrorType.ReceiverNotDetected or ErrorType.IncompatibleReceiver or ErrorType.ReceiverChanged;
        // An existing error of the same type is kept as is. A false condition clears any receiver
        // error, not only this type. For example, if Error is IncompatibleReceiver and a valid
        // receiver is attached, the not-detected step sets Error to null and the incompatible
        // check then re-tests it.
        if (condition && (Error == null || (isReceiverError && Error.ErrorType != errorType)))
        {
            Error = new DeviceError(errorType, Side, titleId, messageId, isFatal);
        }
        else if (!condition && isReceiverError)
        {
            Error = null;
        }
    }

    private void EvaluateDeviceStateErrors(DeviceState deviceState)
    {
        string GetRebootMessage()
        {
            // Rechargeable products get a different reboot message key.
            return HearingDevice.Product.IsRechargeable() ? "9961" : "9734";

        }

        // These three states replace any current error, including receiver errors. Any other state
        // clears only these three types and leaves a receiver error in place.
        Error = deviceState switch
        {
            DeviceState.Charging => new DeviceError(ErrorType.Charging, Side, null, "9898"),
            DeviceState.BootRequired => new DeviceError(ErrorType.BootRequired, Side, "10642", GetRebootMessage()),
            DeviceState.UnpairingRequired => new DeviceError(ErrorType.UnpairingRequired, Side, "9699", "9700"),
            _ => Error?.ErrorType is ErrorType.Charging or ErrorType.BootRequired or ErrorType.UnpairingRequired ? null : Error,
        };
        ErrorStateChanged?.Invoke();
    }

    private void OnButtonPushed()
    {
        // Pushes are forwarded only from unselected monaural devices.
        if (!IsSelected && Side.IsMonaural())
        {
            ButtonPushed?.Invoke(Side, this);
        }
    }

    private void OnReceiverStatusChanged(ReceiverStatus receiverStatus)
    {
        EvaluateReceiverErrors();
        ErrorStateChanged?.Invoke();
    }

    private void UnsubscribeFromEvents()
    {
        HearingDevice!.ReceiverStatusChanged -= OnReceiverStatusChanged;
        HearingDevice.DeviceStateChanged -= EvaluateDeviceStateErrors;
        HearingDevice.ButtonPushed -= OnButtonPushed;
    }


    public override bool Equals(object? obj)
    {
        // Two entities wrapping equal devices are equal even if their error or selection differs.
        return obj is DeviceEntity entity && HearingDevice.Equals(entity.HearingDevice);
    }
    public static bool operator ==(DeviceEntity? left, DeviceEntity? right)
    {
        // The static object.Equals handles null operands before calling the override.
        return Equals(left, right);
    }

    public static bool operator !=(DeviceEntity? left, DeviceEntity? right)
    {
        return !(left == right);
    }

    public override int GetHashCode()
    {
        return HashCode.Combine(HearingDevice);
    }

    public void SetSelected(bool isSelected)
    {
        IsSelected = isSelected;
    }

    /// <summary>
    /// Listeners are cleared so no handler outlives the entity. The wrapped device is then disposed
    /// as well, so it must not be reused.
    /// </summary>
    public ValueTask DisposeAsync()
    {
        UnsubscribeFromEvents();

        ButtonPushed = null;
        ErrorStateChanged = null;

        return HearingDevice.DisposeAsync();
    }
}
