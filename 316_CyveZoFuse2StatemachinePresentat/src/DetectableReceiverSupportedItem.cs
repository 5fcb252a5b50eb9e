/*
 * Extends a discovered-device view model with receiver handling. It reads the receiver data
 * carried by the device information, offers the receiver's side as one selectable option, and
 * reports receiver problems as one warning or error, shown both on the item and in a receiver
 * progress-state view model. Initialization and each receiver status change follow the same order:
 * rebuild the product if the device configuration changed, re-read the receiver data (which resets
 * the progress state), then re-run the error checks. Every error goes through SetCurrentError,
 * which feeds both the base item error and SetReceiverProgressState. The progress state holds one
 * active warning type, so a different warning can replace it only after it is cleared.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using DRANOZA.Fitting.Preferences;
using Prism.Commands;
using Prism.Events;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.Dispatch.Interfaces;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.Fuse3.Theme;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.HardwareExtensions;

namespace CyveZo.Fuse2.StatemachinePresentation.ViewModels;

public class DetectableReceiverSupportedItem : DiscoveredItem
{
    /// <summary>
    /// String identifiers registered with AddStrings and resolved through GetString; the values are
    /// lookup keys, not display text.
    /// </summary>
    private static class RuntimeStrings
    {
        public const string BothEars = "7568";
        public const string AssignRight = "10818";
        public const string AssignLeft = "10817";
        public const string ReceiverSideInfoToolTip = "10357";
        public const string ReceiverNotDetectedMessage = "10420";
        public const string ReceiverNotDetectedTitle = "10385";
        public const string ReceiverChanged = "10482";
        public const string RecalibrationRecommendedMessage = "10474";
        public const string ReceiverMismatchWarningMessage = "10555";
        public const string ReceiverMismatchWarningTitle = "10556";
        public const string ReceiverDetected = "10421";
        public const string NonCompatiblePPorFFforReceiverMessage = "10691";
        public const string ReceiverEnsure = "10419";
        public const string ReceiverVerify = "10420";
        public const string Standard = "3390";
        public const string UnknownInstrument = "4034";
        public const string IncompatibleReceiver = "10590";
        public const string DeviceFirmwareNotCompatibleForReceiverMessage = "10743";
        public const string IncompatibleReceiverForOTCMessage = "11279";
    }

    /// <summary>
    /// Subscribe to know when the receiver status is actualized.
    /// </summary>
    public Action<DetectableReceiverSupportedItem> ReceiverStatusChangedAction { get; set; } = null;

    /// <summary>
    /// Returns the reciever information on the fill.
    /// </summary>
    public ProgressStates ReceiverSideInfo
    {
        // Always reports Information, whatever the receiver state is.
        get
        {
            return ProgressStates.Information;
        }
    }

    /// <summary>
    /// The View Model for the Reciever Progress State.
    /// </summary>
    public IBindableContentControlViewModel<ReceiverProgressState> ReceiverProgressState { get; private set; }

    /// <summary>
    /// The Device Information Receiver Information.
    /// </summary>
    public DetectableReceiverData ReceiverData
    {
        get
        {
            // Null when no device information is set or it carries no receiver data. Several
            // methods below dereference ReceiverData directly and expect it to exist.
            return DeviceInformation?.ReceiverData;
        }
    }

    /// <summary>
    /// the receiver status read from the device, will be null if no receiver is attached.
    /// </summary>
    public ReceiverData HardwareReceiverData => ReceiverData?.CurrentReceiverData;

    /// <summary>
    /// Constructor for the Discovered Item View Model.
    /// </summary>
    public DetectableReceiverSupportedItem(IStringServiceManager stringService,
        IFittingAPIConnectionHandler connectionHandler,
        IFittingAPISessionPropertiesHandler sessionHandler,
        IStatemachinePresentationFactory statemachinePresentationFactory,
        IPresentationFactory presentationFactory,
        IEventAggregator eventAggregator,
        IPreferenceService preferenceService)
            : base(stringService, connectionHandler, sessionHandler, statemachinePresentationFactory, eventAggregator, preferenceService)
    {
        // Must exist before InitializeAsync or SetDeviceInformation start an evaluation, because
        // every error path reads and writes its Content and ToolTip.
        ReceiverProgressState = PresentationFactory.CreateBindableContentControlViewModel(new ReceiverProgressState(presentationFactory), false);
        ReceiverProgressState.Content.IsThumbnailSizeRestrictedToTitle = true;
    }

    /// <inheritdoc/>
    public override async Task InitializeAsync()
    {
        await base.InitializeAsync();
        // Registered after base initialization so that GetString can resolve these IDs during the
        // evaluation that follows.
        AddStrings(typeof(RuntimeStrings));

        // Receiver data is read first because it sets Side and resets the progress state that the
        // error checks then build on.
        EvaluateReceiverData();
        await EvaluateErrors();
    }

    /// <inheritdoc/>
    public override void SetDeviceInformation(IDeviceInformation deviceInformation)
    {
        // Computed before the base call replaces DeviceInformation, because it compares the old
        // receiver status with the new one. It is false on the first assignment, so no change is
        // replayed then.
        var receiverStatusChanged = DeviceInformation != null && DeviceInformation.ReceiverData?.ReceiverStatus != deviceInformation?.ReceiverData?.ReceiverStatus;

        base.SetDeviceInformation(deviceInformation);
        // Falls back to EarSide.None when the new information or its receiver data is null.
        FittedSide = deviceInformation?.ReceiverData?.InitialReceiverSide ?? EarSide.None;

        if (deviceInformation != null)
        {
            deviceInformation.ReceiverStatusChanged += OnReceiverStatusChanged;
            if (receiverStatusChanged)
            {
                // Runs the same re-evaluation a raised event would, because the status differs
                // between the old and new information.
                OnReceiverStatusChanged();
            }
        }
        
    }

    /// <inheritdoc/>
    protected override void UnsubscribeFromDeviceInformationEvents()
    {
        base.UnsubscribeFromDeviceInformationEvents();
        // Dereferences DeviceInformation without a null check, so device information must already
        // be set.
        DeviceInformation.ReceiverStatusChanged -= OnReceiverStatusChanged;
    }

    public override void SetSide(EarSide side)
    {
        // Disable swap side functionallity for now.
    }

    public override void UseOriginalSide()
    {
        // Disable swap side functionallity for now.
    }

    public void IndicateReceiverTypeMismatch()
    {
        // A non-compatible receiver error has priority, so the mismatch warning is not set while
        // that error is current.
        if (!IsCurrentError(DeviceError.NonCompatibleReceiver))
        {
            SetCurrentError(deviceError: DeviceError.ReceiverTypeMismatch, titleId: RuntimeStrings.ReceiverMismatchWarningTitle, toolTipId: RuntimeStrings.ReceiverMismatchWarningMessage, progress: ProgressStates.Warning, isCritical: true);
        }
    }

    public void ClearReceiverTypeMismatch()
    {
        // Through the override below, the progress state is reset only when it is showing the
        // mismatch.
        ClearError(DeviceError.ReceiverTypeMismatch);
    }

    private void OnReceiverStatusChanged()
    {
        // Each step starts only after the previous one finishes. Receiver data is therefore read
        // against the updated product, errors are checked against fresh receiver data, and the
        // callback sees the final state. The first two steps run on the UI thread at background
        // priority.
        RunOnUIThread(UpdateProduct, DispatcherPriority.Background).Await(() =>
        {
            RunOnUIThread(EvaluateReceiverData, DispatcherPriority.Background).Await(() =>
            {
                EvaluateErrors().Await(() =>
                {
                    RunOnUIThread(() =>
                    {
                        // Subscribers get this item only after every evaluation step has
                        // completed.
                        ReceiverStatusChangedAction?.Invoke(this);
                    }).Await();
                });
            });
        });
    }

    protected override void SetupSideOptions()
    {
        // The list is rebuilt from scratch, so it holds at most one option: the receiver's current
        // side.
        SideOptions.Clear();
        var currentSide = DeviceInformation.ReceiverData?.CurrentReceiverSide ?? EarSide.None;
        if (currentSide != EarSide.None)
        {
            // The command can run only while the connected side does not already include the
            // receiver's side. For example, current side Left with a ConnectedSide that contains
            // Left disables it.
            ICommand disabledCmd = new DelegateCommand<EarSide?>(OnSideSelected, x => { return !ConnectionHandler.ConnectedSide.ContainsSide(currentSide); });
            // The label comes from GetSideName, which reads Side rather than currentSide;
            // EvaluateReceiverData sets Side to the same value before calling this.
            var button = PresentationFactory.CreateBindableButtonViewModel(disabledCmd, currentSide, GetSideName(), currentSide);
            SideOptions.AddItems(new IBindableButtonViewModel<ObjectName>[] { button });
        }
    }

    protected override void ClearError(DeviceError deviceError)
    {
        base.ClearError(deviceError);
        if (IsCurrentError(deviceError) || deviceError == DeviceError.Any)
        {
            // Passing the current warning type satisfies the guard in SetReceiverProgressState,
            // and ProgressStates.None hides the state and resets its warning type to None. With
            // DeviceError.Any, whatever warning is shown gets cleared.
            SetReceiverProgressState(null, null, ProgressStates.None, ReceiverProgressState.Content.WarningType);
        }
    }

    protected override bool IsCurrentError(DeviceError deviceError)
    {
        // An error counts as current if the base item holds it or the receiver progress state
        // shows it.
        return base.IsCurrentError(deviceError) || ReceiverProgressState.Content.WarningType == deviceError;
    }

    protected override bool DeviceStateSupportsPushToSelect()
    {
        // Push-to-select is offered only while a valid receiver is attached.
        return DeviceInformation.ReceiverData.IsValidReceiverAttached();
    }

    protected override async Task CheckErrors()
    {
        await base.CheckErrors();

        // Receiver checks
        EvaluateReceiverNotDetectedError();
        // The wrong-side and changed checks look at the current error left by earlier evaluations.
        // The non-compatible check runs last and clears everything else first, so its error
        // overrides any warning set above.
        EavluateReceiverConnectedWrongSideError();
        EvaluateReceiverChangedError();
        EvaluateNonCompatibleReceiverError();
    }

    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
        // Also detached here, besides UnsubscribeFromDeviceInformationEvents; removing a handler
        // that is not attached does nothing to a C# event.
        DeviceInformation.ReceiverStatusChanged -= OnReceiverStatusChanged;
        ReceiverStatusChangedAction = null;
    }

    private void UpdateProduct()
    {
        // The product is rebuilt only when the device configuration changed, so status events
        // without a configuration change leave it untouched.
        if (Product != null && DeviceInformation != null
            && Product.CurrentDeviceConfig != DeviceInformation.CurrentConfiguration)
        {
            bool isPhonePairedNotConnectable = DeviceInformation.IsPhonePairedNotConnectible ? true : false;
            Product = ConnectionHandler.GetProductFromDeviceInformation(DeviceInformation, isPhonePairedNotConnectable);
            // A new product can bring different device images, so the hearing-instrument view is
            // refreshed.
            RefreshHearingInstrumentViewModel();
        }
    }

    private void RefreshHearingInstrumentViewModel()
    {
        // Images are chosen by Side; when Product or its image paths are null, the view model
        // keeps its current content.
        var deviceImagePaths = Product?.GetDeviceImagePaths(Side);
        if (deviceImagePaths != null)
        {
            HearingInstrumentViewModel?.SetHearingInstrumentViewModel(deviceImagePaths, null, null, Side, false);
        }
    }

    private void EvaluateReceiverData()
    {
        // Side follows the receiver's current side, or None when there is no receiver data.
        Side = DeviceInformation.ReceiverData?.CurrentReceiverSide ?? EarSide.None;
        var isTa = SessionHandler.IsTAInSession;
        // Side options are rebuilt only when IsTAInSession is false.
        if (isTa == false)
        {
            SetupSideOptions();
        }

        DetectableReceiverViewModel.SetReceiverData(DeviceInformation.ReceiverData.CurrentReceiverData);
        // With ProgressStates.None the state stays hidden and its warning type becomes None.
        // Because of the guard, this reset takes effect only when no warning is active; an active
        // warning remains shown.
        SetReceiverProgressState(null, RuntimeStrings.ReceiverDetected, ProgressStates.None, DeviceError.None);
    }

    private ObjectName GetSideName()
    {
        // Any side other than Left, None included, gets the assign-right label.
        return Side == EarSide.Left ? GetString(RuntimeStrings.AssignLeft) : GetString(RuntimeStrings.AssignRight);
    }

    private void EavluateReceiverConnectedWrongSideError()
    {
        if (DeviceInformation.ReceiverData.IsSideChanged())
        {
            if (!IsCurrentError(DeviceError.NonCompatibleReceiver))
            {
                // Non-critical warning whose tooltip recommends recalibration.
                SetCurrentError(deviceError: DeviceError.WrongSideReceiver, titleId: RuntimeStrings.ReceiverChanged, toolTipId: RuntimeStrings.RecalibrationRecommendedMessage, progress: ProgressStates.Warning, isCritical: false);
            }
            else
            {
                // We should not show both "Non compatible" and "wrong side" errors
                ClearError(DeviceError.WrongSideReceiver);
            }
        }
        else
        {
            if (IsCurrentError(DeviceError.WrongSideReceiver))
            {
                ClearError(DeviceError.WrongSideReceiver);
            }
        }
    }

    private void EvaluateReceiverNotDetectedError()
    {
        // Raised when no valid receiver is attached, unless the device firmware is the cause; that
        // case is left to the non-compatible check.
        if (!DeviceInformation.ReceiverData.IsValidReceiverAttached() && !IsDeviceNotCompatibleForReceiver())
        {
            // Clear all other errors first
            ClearError(DeviceError.Any);
            // useTooltipAsMainTitle makes the message the item's main string, while the progress
            // state still uses the title.
            SetCurrentError(deviceError: DeviceError.ReceiverNotDetected, titleId: RuntimeStrings.ReceiverNotDetectedTitle, toolTipId: RuntimeStrings.ReceiverNotDetectedMessage, progress: ProgressStates.Error, isCritical: true, useTooltipAsMainTitle: true);
        }
        else if (IsCurrentError(DeviceError.ReceiverNotDetected) || IsDeviceNotCompatibleForReceiver())
        {
            // Also cleared when the firmware is the cause, so only the non-compatible error is
            // reported for it.
            ClearError(DeviceError.ReceiverNotDetected);
        }
    }

    private bool IsDeviceNotCompatibleForReceiver()
    {
        // Null receiver data or a null status yields null, which GetValueOrDefault treats as
        // false.
        bool? isReceiverAttached = DeviceInformation.ReceiverData?.ReceiverStatus?.IsReceiverAttached;
        // True only when a receiver is attached, its CRC is invalid and its ROM version is
        // unsupported. For example, attached with a valid CRC and an unsupported ROM gives false.
        return isReceiverAttached.GetValueOrDefault() && !DeviceInformation.ReceiverData.ReceiverStatus.IsCRCValid
            && !DeviceInformation.ReceiverData.ReceiverStatus.IsRomVersionSupported;
    }

    private void EvaluateReceiverChangedError()
    {
        var receiverData = DeviceInformation.ReceiverData;
        // Applies only when the side is unchanged; a side change is reported by the wrong-side
        // check instead.
        if (!receiverData.IsSideChanged() && receiverData.IsReceiverChanged())
        {
            // Suppressed while the receiver type mismatch warning is current.
            if (!IsCurrentError(DeviceError.ReceiverTypeMismatch))
            {
                SetCurrentError(deviceError: DeviceError.ReceiverChanged, titleId: RuntimeStrings.ReceiverChanged, toolTipId: RuntimeStrings.RecalibrationRecommendedMessage, progress: ProgressStates.Warning, isCritical: false);
            }
        }

        else if (IsCurrentError(DeviceError.ReceiverChanged))
        {
            ClearError(DeviceError.ReceiverChanged);
        }
    }

    private void EvaluateNonCompatibleReceiverError()
    {
        if (!HasCompatibleReceiver())
        {
            // Clear all other errors first
            ClearError(DeviceError.Any);
            // The message ID is passed as the title and no tooltip is given, so SetCurrentError
            // reuses it as the tooltip. The progress state shows the IncompatibleReceiver title in
            // its place.
            SetCurrentError(deviceError: DeviceError.NonCompatibleReceiver, titleId: GetDeviceNotCompatibleMessage(), toolTipId: null, progress: ProgressStates.Error, isCritical: true);
        }
        else if (IsCurrentError(DeviceError.NonCompatibleReceiver))
        {
            ClearError(DeviceError.NonCompatibleReceiver);
        }
    }

    public string GetDeviceNotCompatibleMessage()
    {
        // This is the default. It is kept when the device is neither incompatible for the
        // receiver nor an OTC device.
        string message = RuntimeStrings.NonCompatiblePPorFFforReceiverMessage;

        // The firmware case is checked first, so an OTC device with incompatible firmware gets the
        // firmware message.
        if (IsDeviceNotCompatibleForReceiver())
        {
            message = RuntimeStrings.DeviceFirmwareNotCompatibleForReceiverMessage;
        }
        else if (Product?.IsOTCDevice() ?? false)
        {
            message = RuntimeStrings.IncompatibleReceiverForOTCMessage;
        }
        return message;
    }

    public string GetDeviceNotCompatiblTitle()
    {
        return RuntimeStrings.IncompatibleReceiver;
    }

    public bool HasCompatibleReceiver()
    {
        var compatible = true;
        // Only an attached, valid receiver is checked against the product; with no product it
        // counts as compatible.
        if (DeviceInformation.ReceiverData.IsValidReceiverAttached())
        {
            ReceiverType receiverType = DeviceInformation.ReceiverData.CurrentReceiverData.ReceiverType;

            if (Product != null)
            {
                if (Product.IsOTCDevice())
                {
                    // An OTC device is compatible only if one of the product's power level entries
                    // matches the current device configuration. The cast expects Product to be a
                    // SimpleProduct.
                    compatible = ((SimpleProduct)(Product as Product)).DevicePowerLevels.Any(dc => dc.DeviceConfig == DeviceInformation.CurrentConfiguration);
                }
                else if(receiverType == ReceiverType.MaRIE)
                {
                    compatible = Product.IsMaRIEReceiverSupported;
                }
                else if (receiverType == ReceiverType.MIE && DeviceInformation.ReceiverData.CurrentReceiverData.PowerLevel == PowerLevel.Low)
                {
                    // A low-power MIE receiver is compatible only when IsCrosTxSupported is false;
                    // other receiver types and power levels stay compatible.
                    compatible = !Product.IsCrosTxSupported;
                }
            }
        }
        else
        {
            // Without a valid receiver, the result is incompatible only when the firmware is the
            // cause.
            compatible = !IsDeviceNotCompatibleForReceiver();
        }
        return compatible;
    }

    private void SetCurrentError(DeviceError deviceError, string titleId, string toolTipId, ProgressStates progress, bool isCritical, bool useTooltipAsMainTitle = false)
    {
        var stringId = useTooltipAsMainTitle ? toolTipId : titleId;
        SetDiscoveredItemError(deviceError, stringId, isCritical, toolTipId, progress);
        // Without a tooltip ID, the title ID doubles as the tooltip.
        SetReceiverProgressState(titleId, toolTipId ?? titleId, progress, deviceError);
    }

    private void SetReceiverProgressState(string titleId, string toolTipId, ProgressStates progress, DeviceError warningType)
    {
        // Updates only when the state shows the same warning type or none. For example, while
        // WrongSideReceiver is shown, a ReceiverChanged update is ignored until the first warning
        // is cleared.
        if (ReceiverProgressState.Content.WarningType == warningType || ReceiverProgressState.Content.WarningType == DeviceError.None)
        {
            if(warningType == DeviceError.NonCompatibleReceiver)
            {
                // For a non-compatible receiver, a fixed title replaces the given ID, which then
                // serves only as the tooltip.
                ReceiverProgressState.Content.Title.Text = !string.IsNullOrEmpty(titleId) ? GetString(RuntimeStrings.IncompatibleReceiver) : null;
            }
            else
            {
                ReceiverProgressState.Content.Title.Text = !string.IsNullOrEmpty(titleId) ? GetString(titleId) : null;
            }
            ReceiverProgressState.Content.Title.FontSize = FontSize.FontSizeSecondaryLarge;
            ReceiverProgressState.ToolTip = !string.IsNullOrEmpty(toolTipId) ? GetString(toolTipId) : null;
            ReceiverProgressState.IsVisible = progress != ProgressStates.None;
            ReceiverProgressState.Content.Thumbnail.Content = progress;
            // Hiding the state (ProgressStates.None) also frees it for any warning type.
            ReceiverProgressState.Content.WarningType = progress != ProgressStates.None ? warningType : DeviceError.None;
            // The hearing-instrument view receives the same progress and the resolved tooltip
            // text.
            HearingInstrumentViewModel.SetReceiverStatusProperties(progress, ReceiverProgressState.ToolTip);
            RefreshHearingInstrumentViewModel();
        }
    }
}
