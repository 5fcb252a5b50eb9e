/*
 * Picks the one status message shown in an instruments layout view model for the selected left and
 * right devices. EvaluateInstrumentsMessage clears its flags and, only when every selected device
 * is assigned and not being unassigned, runs its checks in a fixed order. The first is the
 * binaural product compatibility check. Then, only if every discovered item supports receiver
 * detection, it checks for a same-side receiver, mismatched receiver types and a CROS transmitter
 * side swap. An error check writes its message and sets HasError, which skips the checks after it.
 * If nothing is flagged, the default information message is restored.
 */
using System.Collections.Generic;
using System.Linq;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.Fuse3.Theme;
using CyveZo.XPlatform.Common;
using static CyveZo.Fuse2.StatemachinePresentation.ViewModels.DiscoveredListItem;

namespace CyveZo.Fuse2.StatemachinePresentation.ViewModels;

public sealed class InstrumentsMessageHandler : IInstrumentsMessageHandler
{
    #region Private Fields

    private IStringServiceManager _StringService;
    private IFittingAPIConnectionHandler _ConnectionHandler;
    private IFittingAPIConnectionValidation _ConnectionValidator;
    private IFittingAPISessionPropertiesHandler _SessionHandler;
    private ILayoutViewModel _InstrumentsMessageViewModel;
    /// <summary>
    /// Keyed by EarSide; the checks index it directly by Left and Right, so both entries must exist
    /// once devices are assigned.
    /// </summary>
    private Dictionary<EarSide, ISelectedDeviceViewModel> _SelectedDeviceViewModels;
    private Dictionary<CanFitBinaural, string> _BinauralMismatchTypeStrings;
    /// <summary>
    /// Set only by the receiver-type check and reset on every evaluation, so while a mismatch
    /// warning is shown, the default and push-to-select messages stay suppressed.
    /// </summary>
    private bool _HasWarning = false;

    #endregion

    /// <summary>
    /// Reset at the start of each evaluation and set by the error checks. While it is true,
    /// ShowPushToSelectMessage does not overwrite the message.
    /// </summary>
    public bool HasError { get; private set; }

    public InstrumentsMessageHandler(IFittingAPIConnectionHandler connectionHandler, IFittingAPIConnectionValidation connectionValidator, IStringServiceManager stringService, IFittingAPISessionPropertiesHandler sessionHandler)
    {
        _ConnectionHandler = connectionHandler;
        _ConnectionValidator = connectionValidator;
        _StringService = stringService;
        _SessionHandler = sessionHandler;
        // Built once because the mapping is fixed; every CanFitBinaural result other than OK
        // must have an entry, or the lookup in EvaluateBinauralMismatch throws.
        _BinauralMismatchTypeStrings = GetBinauralMismatchTypeStrings();
    }

    /// <summary>
    /// Must run before evaluation: until then the dictionary is null, so evaluation does nothing,
    /// and messages have no view model to write to.
    /// </summary>
    public void Initialize(ILayoutViewModel instrumentsMessageViewModel,
        Dictionary<EarSide, ISelectedDeviceViewModel> selectedDeviceViewModels)
    {
        _InstrumentsMessageViewModel = instrumentsMessageViewModel;
        _SelectedDeviceViewModels = selectedDeviceViewModels;

        SetInstrumentsMessage(RuntimeStrings.IPhonePairWarning, ProgressStates.Information);
    }

    public void EvaluateInstrumentsMessage()
    {
        HasError = false;
        _HasWarning = false;

        // All() over the pairs is true only if each device is assigned and none is mid-unassign;
        // otherwise no checks run and the default message is shown.
        if (_SelectedDeviceViewModels != null && _SelectedDeviceViewModels.All(x => x.Value.IsAssigned && !x.Value.IsUnAssigning))
        {
            if (!HasError)
                EvaluateBinauralMismatch();
            // The receiver checks read detected receiver data, so they run only when every
            // discovered item is a DetectableReceiverSupportedItem.
            if (!HasError && AllHaveDetectableReceiver())
            {
                if (!HasError)
                    EvaluateSelectionOfSameSideReceiver();
                if (!HasError)
                    EvaluateSelectionOfMismatchedReceivers();
                if (!HasError)
                    EvaluateSideSwapForCrosTransmitters();
            }
        }

        // Also replaces a push-to-select message left from earlier, so a clean evaluation always
        // ends on the default message.
        if (!HasError && !_HasWarning)
            SetInstrumentsMessage(RuntimeStrings.IPhonePairWarning, ProgressStates.Information);
    }

    /// <summary>
    /// Applies only when both products support CROS transmission. It is an error if either side's
    /// discovered item reports WrongSideReceiver. A missing item or error falls through the
    /// null-conditionals and counts as no match.
    /// </summary>
    private void EvaluateSideSwapForCrosTransmitters()
    {
        var leftProduct = GetProductForSide(EarSide.Left);
        var rightProduct = GetProductForSide(EarSide.Right);
        if (leftProduct is not null && rightProduct is not null)
        {
            if (leftProduct.IsCrosTxSupported && rightProduct.IsCrosTxSupported)
            {
                var inputLeft = _SelectedDeviceViewModels[EarSide.Left].DiscoveredItem;
                var inputRight = _SelectedDeviceViewModels[EarSide.Right].DiscoveredItem;
                if (inputLeft?.DiscoveredItemError?.DeviceError == DeviceError.WrongSideReceiver
                    || inputRight?.DiscoveredItemError?.DeviceError == DeviceError.WrongSideReceiver)
                {
                    SetInstrumentsMessage(RuntimeStrings.CROSTransmitterSideChangeWarning, ProgressStates.Error);
                    HasError = true;
                }
            }
        }
    }

    /// <summary>
    /// messageId is a string-service key resolved through GetString. It does nothing while no view
    /// model has been set.
    /// </summary>
    private void SetInstrumentsMessage(string messageId, ProgressStates progressState)
    {
        if (_InstrumentsMessageViewModel is not null)
        {
            _InstrumentsMessageViewModel.Thumbnail.Content = progressState;
            _InstrumentsMessageViewModel.Title.Text = _StringService.GetString(messageId);
            // Bold marks the neutral Information messages, and regular weight marks warnings and
            // errors.
            _InstrumentsMessageViewModel.Title.FontWeight = progressState == ProgressStates.Information ? CyveZo.Fuse3.Bindable.Interfaces.FontWeight.Bold : CyveZo.Fuse3.Bindable.Interfaces.FontWeight.Regular;
        }
    }

    /// <summary>
    /// Skipped unless both products resolve. The validator gets the right product first, then the
    /// left. Any result other than OK picks its message key from the fixed map; for example,
    /// MisMatchWireless shows the MisMatchWireless text as an error.
    /// </summary>
    private void EvaluateBinauralMismatch()
    {
        var leftProduct = GetProductForSide(EarSide.Left);
        var rightProduct = GetProductForSide(EarSide.Right);
        if (leftProduct is not null && rightProduct is not null)
        {
            var incompatibleFittings = _ConnectionValidator.CanDevicesBeFitBinaurally(rightProduct, leftProduct);
            if (incompatibleFittings != CanFitBinaural.OK)
            {
                SetInstrumentsMessage(_BinauralMismatchTypeStrings[incompatibleFittings], ProgressStates.Error);
                HasError = true;
            }
        }
    }

    private void EvaluateSelectionOfMismatchedReceivers()
    {
        var hasError = false;

        var leftReceiver = GetReceiverForSide(EarSide.Left);
        var rightReceiver = GetReceiverForSide(EarSide.Right);
        // Compares types only when both sides report receiver data. If either is missing, no
        // warning is raised.
        if (leftReceiver?.CurrentReceiverData is not null && rightReceiver?.CurrentReceiverData is not null)
        {
            // Sets the warning flag but not HasError, so this is a warning that does not
            // stop the later CROS check.
            _HasWarning = hasError = leftReceiver.CurrentReceiverData.ReceiverType != rightReceiver.CurrentReceiverData.ReceiverType;
        }

        if (hasError)
            SetInstrumentsMessage(RuntimeStrings.ReceiverMismatchWarningMessage, ProgressStates.Warning);
    }

    /// <summary>
    /// Flags an error only when the left receiver's side is monaural and equals the right one's,
    /// meaning both receivers report the same single side. Unlike the type check, this sets
    /// HasError, so the later checks are skipped.
    /// </summary>
    private void EvaluateSelectionOfSameSideReceiver()
    {
        var hasError = false;

        var leftReceiver = GetReceiverForSide(EarSide.Left);
        var rightReceiver = GetReceiverForSide(EarSide.Right);
        if (leftReceiver is not null && rightReceiver is not null)
        {
            HasError = hasError = leftReceiver.CurrentReceiverSide.IsMonaural() && leftReceiver.CurrentReceiverSide == rightReceiver.CurrentReceiverSide;
        }

        if (hasError)
            SetInstrumentsMessage(RuntimeStrings.ReceiverSameSideMessage, ProgressStates.Error);
    }

    /// <summary>
    /// Add throws on a duplicate key, so each CanFitBinaural value appears once. MisMatchAlgo and
    /// MisMatchFamilyGroup resolve to the same string key.
    /// </summary>
    private Dictionary<CanFitBinaural, string> GetBinauralMismatchTypeStrings()
    {
        var ret = new Dictionary<CanFitBinaural, string>();
        ret.Add(CanFitBinaural.MisMatchAccessories, RuntimeStrings.MisMatchAccessories);
        ret.Add(CanFitBinaural.MisMatchAlgo, RuntimeStrings.MisMatchAlgo);
        ret.Add(CanFitBinaural.MisMatchFamilyGroup, RuntimeStrings.MisMatchFamilyGroup);
        ret.Add(CanFitBinaural.MisMatchMFI, RuntimeStrings.MisMatchMFI);
        ret.Add(CanFitBinaural.MisMatchWireless, RuntimeStrings.MisMatchWireless);
        ret.Add(CanFitBinaural.MisMatchCICWireless, RuntimeStrings.MisMatchCICWireless);
        ret.Add(CanFitBinaural.MisMatchReceiverType, RuntimeStrings.IncompatibleReceiverWarning);
        ret.Add(CanFitBinaural.MisMatchCROSTransmitters, RuntimeStrings.CROSTransmitterOnBothSidesWarning);
        ret.Add(CanFitBinaural.MisMatchCROSFittingSupport, RuntimeStrings.CROSMismatchWarning);
        ret.Add(CanFitBinaural.MisMatchDedicatedBimodal, RuntimeStrings.DedicatedBimodalOnBothSidesWarning);

        return ret;
    }

    /// <summary>
    /// A null discovered item fails the type test and makes the result false.
    /// </summary>
    private bool AllHaveDetectableReceiver() => _SelectedDeviceViewModels.Select(x => x.Value.DiscoveredItem)
        .All(x => x is DetectableReceiverSupportedItem);

    /// <summary>
    /// For the connected side, the session's product is used first, falling back to one built from
    /// device information. For the other side it comes from the discovered item, which must then be
    /// non-null.
    /// </summary>
    private IProduct GetProductForSide(EarSide side)
    {
        IProduct ret = null;
        if (side == _ConnectionHandler.ConnectedSide)
            ret = _SessionHandler.GetProduct(_ConnectionHandler.ConnectedSide) ?? _ConnectionHandler.GetProductFromDeviceInformation(side);
        else
            ret = _SelectedDeviceViewModels[side].DiscoveredItem.Product;

        return ret;
    }

    /// <summary>
    /// Same split as GetProductForSide: the connected side asks the connection handler for its
    /// detected receiver, and the other side reads the receiver data from the discovered item's
    /// device information.
    /// </summary>
    private DetectableReceiverData GetReceiverForSide(EarSide side)
    {
        DetectableReceiverData ret = null;
        if (side == _ConnectionHandler.ConnectedSide)
            ret = _ConnectionHandler.GetDetectedReceiver(_ConnectionHandler.ConnectedSide);
        else
            ret = _SelectedDeviceViewModels[side].DiscoveredItem.DeviceInformation.ReceiverData;

        return ret;
    }

    /// <summary>
    /// Keeps an error or warning from the last evaluation visible instead of replacing it.
    /// </summary>
    public void ShowPushToSelectMessage()
    {
        if(!HasError && !_HasWarning)
            SetInstrumentsMessage(RuntimeStrings.PushToSelectWarning, ProgressStates.Information);
    }
    /// <summary>
    /// Ignores HasError and the warning flag, so it replaces whatever message is showing with the
    /// default one.
    /// </summary>
    public void ClearushToSelectMessage()
    {
        SetInstrumentsMessage(RuntimeStrings.IPhonePairWarning, ProgressStates.Information);
    }

    /// <summary>
    /// Values are string-service keys passed to GetString, not display text.
    /// </summary>
    private static class RuntimeStrings
    {
        public const string Ok = "2197";
        public const string ReceiverSameSideDialogTitle = "10446";
        public const string ReceiverSameSideMessage = "10448";
        public const string DifferentPlatformMessage = "10460";
        public const string DifferentPlatformTitle = "10461";
        public const string LinkinghMissingReceiverTitle = "10447";
        public const string LinkingMissingReceiverMessage = "10449";
        public const string ReceiverNotDetectedTitle = "10385";
        public const string ReceiverNotDetectedMessage = "10420";
        public const string IPhonePairWarning = "10643";
        public const string ReceiverMismatchWarningMessage = "10555";

        //BinMismatch
        public const string MisMatchAccessories = "6125";
        public const string MisMatchAlgo = "10460";
        public const string MisMatchFamilyGroup = "10460";
        public const string MisMatchMFI = "7519";
        public const string MisMatchWireless = "3512";
        public const string MisMatchCICWireless = "10326";
        public const string PushToSelectWarning = "10862";
        public const string IncompatibleReceiverWarning = "10902";
        public const string CROSTransmitterOnBothSidesWarning = "11144";
        public const string CROSTransmitterSideChangeWarning = "11153";
        public const string CROSMismatchWarning = "9355";
        public const string DedicatedBimodalOnBothSidesWarning = "11403";
    }
}
