/*
 * Checks the devices found for a fitting and sends the flow to the first matching problem state:
 * wireless discovery errors, swapped sides, a missing device, a binaural mismatch, a different
 * device, or a display-on-connect product. If none applies, it goes on to
 * ConnectionHandlingSuperState. Each condition reads products, device information and error
 * records from the shared Context.Parameters. When a condition finds a problem, it writes the
 * affected side or mismatch type back there. The missing-device check can also fill in product and
 * device information for the missing side from the session and host handlers, so later checks that
 * read LeftProduct or RightProduct see those values.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StatemachinePresentation.ViewModels;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse3.Configuration.Interfaces;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Common;
using Transition = CyveZo.Fuse2.StateMachineCore.Transition;
using Task = System.Threading.Tasks.Task;

namespace CyveZo.Fuse2.Connection.ConnectionStateMachine.States;

[Milestone(30)]
public class DeviceEvaluationSuperState : FuseState<IConnectionContext>
{
    private readonly IConfigMan _ConfigMan;
    private readonly IFittingAPIConnectionHandler _ConnectionHandler;
    private readonly IFittingAPIHostHandler _HostHandler;
    private readonly IFittingAPISessionPropertiesHandler _SessionPropertiesHandler;
    private readonly IFittingAPIConnectionValidation _ConnectionValidator;
    /// <summary>
    /// Device errors listed here do not count as wireless device errors, so a discovered item that
    /// reports only one of them does not route the flow to the error state.
    /// </summary>
    private readonly List<DeviceError> _ExemptWirelessErrors;

    public DeviceEvaluationSuperState(IConnectionContext context, ICyveZoLogger logger,
        IFittingAPIConnectionHandler connectionHandler, IFittingAPIHostHandler hostHandler,
        IFittingAPISessionPropertiesHandler sessionPropertiesHandler,
        IFittingAPIConnectionValidation connectionValidator,
        IConfigMan configMan) : base(context, logger)
    {
        _ExemptWirelessErrors = new List<DeviceError>
        {
            DeviceError.NotSupportedEarbudMode,
            DeviceError.RemParameterViolationError,
            DeviceError.RemRunningStoredComputationsError
        };
        _ConnectionHandler = connectionHandler;
        _HostHandler = hostHandler;
        _SessionPropertiesHandler = sessionPropertiesHandler;
        _ConnectionValidator = connectionValidator;
        _ConfigMan = configMan;
    }

    protected override SortedSet<Transition> BuildTransitions()
    {
        return new SortedSet<Transition>
        {
            new(1)
            {
                // The conditions below write results such as DiscoveredItemErrorSide,
                // DeviceMissingSide and DeviceDifferentSide into Context.Parameters while they are
                // evaluated.
                Condition = IsSelectedWirelessDeviceError, State = typeof(SelectedWirelessDeviceErrorState), TrailLog = "Selected Instrument has errors"
            },
            new(2)
            {
                Condition = AreDeviceSidesSwapped, State = typeof(DetectedDevicesSwappedState), TrailLog = "Devices swapped"
            },
            new(3)
            {
                Condition = IsAnyDeviceMissing, State = typeof(DetectedDevicesMissingState), TrailLog = "Device missing"
            },
            new(4)
            {
                Condition = IsBinauralMismatch, State = typeof(BinauralMismatchState), TrailLog = "Binaural Mismatch"
            },
            new(5)
            {
                Condition = IsAnyDeviceDifferent, State = typeof(DetectedDevicesDifferentState), TrailLog = "Device different"
            },
            new(6)
            {
                Condition = IsAnyDetectedDeviceDisplayOnConnect, State = typeof(DeviceOtherMarketWarningState), TrailLog = "Display on connect device detected"
            },
            new(7)
            {
                Condition = Transition.Always, State = typeof(ConnectionHandlingSuperState), TrailLog = "Detected Devices OK"
            }
        };
    }

    protected override async Task HandleStateActivation()
    {
        await PerformCurrentActiveTransition();
    }

    private bool IsSelectedWirelessDeviceError()
    {
        // Builds up one combined side: a left error adds Left, a right error adds Right, and a
        // NoReceiverError adds Both.
        var hasWirelessDeviceError = EarSide.None;
        hasWirelessDeviceError.IncludeIf(() => HasWirelessDeviceError("LeftDiscoveredItemError"), EarSide.Left);
        hasWirelessDeviceError.IncludeIf(() => HasWirelessDeviceError("RightDiscoveredItemError"), EarSide.Right);
        hasWirelessDeviceError.IncludeIf(() => HasWirelessDeviceError("NoReceiverError"), EarSide.Both);
        // The combined side is stored only when at least one error counted, so the error state can
        // tell which side or sides are affected.
        if (hasWirelessDeviceError != EarSide.None) Context.Parameters.Add("DiscoveredItemErrorSide", hasWirelessDeviceError);
        return hasWirelessDeviceError != EarSide.None;
    }

    private bool AreDeviceSidesSwapped()
    {
        // Either lookup can be null when the parameter is absent; the validator receives the null
        // as it is.
        var leftDeviceInformation = Context.Parameters["LeftDeviceInformation"]?.GetValueAs<IDeviceInformation>();
        var rightDeviceInformation = Context.Parameters["RightDeviceInformation"]?.GetValueAs<IDeviceInformation>();
        return _ConnectionValidator.AreDevicesSwapped(leftDeviceInformation, rightDeviceInformation);
    }

    private bool IsAnyDeviceMissing()
    {
        var detectedSide = _ConnectionHandler.DetectedSide;
        // The expected side comes from the session or host product side, and the detected side is
        // passed to ReturnExcluding to get what is still missing.
        var missingSide = _SessionPropertiesHandler.GetSessionOrHostProductSide().ReturnExcluding(detectedSide);

        if (missingSide == EarSide.None)
        {
            // Removing the key when nothing is missing keeps a value stored by an earlier run of
            // this check from being read as current.
            Context.Parameters.Remove("DeviceMissingSide");
        }
        else
        {
            // The side must be stored before the helper runs, because the helper reads
            // DeviceMissingSide back from the parameters to decide which sides to fill in.
            Context.Parameters.Add("DeviceMissingSide", missingSide);
            HandleProductForDeviceMissingSide();
        }

        return missingSide != EarSide.None;
    }

    private bool IsBinauralMismatch()
    {
        var leftProduct = Context.Parameters["LeftProduct"]?.GetValueAs<IProduct>();
        var rightProduct = Context.Parameters["RightProduct"]?.GetValueAs<IProduct>();
        var isBinauralMismatch = false;
        // The binaural check runs only when both products are known; with one or neither there is
        // nothing to pair, and the result stays false.
        if (leftProduct != null && rightProduct != null)
        {
            // The right product is passed first and the left second.
            var canFitBinaural = _ConnectionValidator.CanDevicesBeFitBinaurally(rightProduct, leftProduct);
            isBinauralMismatch = canFitBinaural != CanFitBinaural.OK;
            // Any result other than CanFitBinaural.OK is kept as BinauralMismatchType for the
            // mismatch state.
            if (isBinauralMismatch) Context.Parameters.Add("BinauralMismatchType", canFitBinaural);
        }
        return isBinauralMismatch;
    }

    private bool IsAnyDeviceDifferent()
    {
        var leftProduct = Context.Parameters["LeftProduct"]?.GetValueAs<IProduct>();
        var rightProduct = Context.Parameters["RightProduct"]?.GetValueAs<IProduct>();

        // Here a Has check guards the lookup, and an absent SimulateSide becomes EarSide.None.
        var simulateSide = Context.Parameters.Has("SimulateSide") ? Context.Parameters["SimulateSide"].GetValueAs<EarSide>() : EarSide.None;
        var deviceDifferentSide = _ConnectionValidator.GetDeviceDifferentSide(leftProduct, rightProduct, simulateSide);

        // Unlike the other checks, this one always writes its result, so DeviceDifferentSide can
        // hold EarSide.None after a clean run.
        Context.Parameters.Add("DeviceDifferentSide", deviceDifferentSide);
        return deviceDifferentSide != EarSide.None;
    }

    private bool IsAnyDetectedDeviceDisplayOnConnect()
    {
        var leftProduct = Context.Parameters["LeftProduct"]?.GetValueAs<IProduct>();
        var rightProduct = Context.Parameters["RightProduct"]?.GetValueAs<IProduct>();
        var displayOnConnectSide = GetDisplayOnConnectSideForProducts(leftProduct, rightProduct);

        if (displayOnConnectSide != EarSide.None)
            Context.Parameters.Add("DisplayOnConnectSide", displayOnConnectSide);

        return displayOnConnectSide != EarSide.None;
    }

    private EarSide GetDisplayOnConnectSideForProducts(IProduct leftProduct, IProduct rightProduct)
    {
        var displayOnConnectSide = EarSide.None;
        // Because && binds tighter than ||, a side counts when its product is DisplayOnConnect, or
        // when it is DisplayOnConnectPlus and the configuration does not report it as an already
        // fitted DisplayOnConnectPlus product. Example: a left DisplayOnConnect product and an
        // already fitted right DisplayOnConnectPlus product give EarSide.Left only.
        if (leftProduct != null && leftProduct.DisplayMode == ProductSelectionDisplayMode.DisplayOnConnect
            || leftProduct != null && leftProduct.DisplayMode == ProductSelectionDisplayMode.DisplayOnConnectPlus
            && !_ConfigMan.IsFittedDisplayOnConnectPlusProduct(leftProduct as Product))
        {
            displayOnConnectSide = EarSide.Left;
        }

        if (rightProduct != null && rightProduct.DisplayMode == ProductSelectionDisplayMode.DisplayOnConnect
            || rightProduct != null && rightProduct.DisplayMode == ProductSelectionDisplayMode.DisplayOnConnectPlus
            && !_ConfigMan.IsFittedDisplayOnConnectPlusProduct(rightProduct as Product))
        {
            // Right is added to any Left found above, so two matching products give both sides.
            displayOnConnectSide.Include(EarSide.Right);
        }

        return displayOnConnectSide;
    }

    private bool HasWirelessDeviceError(string deviceErrorParameterName)
    {
        var discoveredItemError = Context.Parameters[deviceErrorParameterName]?.GetValueAs<DiscoveredItemError>();
        // An error counts only when the parameter is present and its DeviceError is not one of the
        // three exempt values.
        return discoveredItemError != null && !_ExemptWirelessErrors.Contains(discoveredItemError.DeviceError);
    }
    
    /// <summary>
    /// The default (both sides) is expanded into Left and Right through the binaural branch.
    /// </summary>
    private void HandleProductForDeviceMissingSide(EarSide side = EarSide.Both)
    {
        // Called without an argument, the default Both goes through the binaural branch;
        // EarSide.None stops at once.
        if (side == EarSide.None) return;
        if (side.IsBinaural())
        {
            HandleProductForDeviceMissingSide(EarSide.Left);
            HandleProductForDeviceMissingSide(EarSide.Right);
            return;
        }

        // Any single side other than Left is treated as Right when choosing the parameter names.
        var deviceInformationValueName = side == EarSide.Left ? "LeftDeviceInformation" : "RightDeviceInformation";
        var productValueName = side == EarSide.Left ? "LeftProduct" : "RightProduct";

        var deviceMissingSide = Context.Parameters["DeviceMissingSide"]?.GetValueAs<EarSide>() ?? EarSide.None;
        // Nothing is done for a side that is not missing, and a product already stored for that
        // side is not replaced.
        if (!deviceMissingSide.ContainsSide(side) || Context.Parameters.Has(productValueName)) return;
        
        var product = _SessionPropertiesHandler.GetProduct(side);
        var connectedDeviceInformation = _ConnectionHandler.GetDeviceInformation(side);
        // Device information from the connection handler is preferred, and the host's fitted
        // device information is used only when the handler returns null.
        var missingDeviceInformation = connectedDeviceInformation ?? _HostHandler.GetFittedDeviceInformation(side);
        // Product and device information are stored together or not at all, so the two parameters
        // for a side stay in step.
        if (product != null && missingDeviceInformation != null)
        {
            Context.Parameters.Add(productValueName, product);
            Context.Parameters.Add(deviceInformationValueName, missingDeviceInformation);
        }
    }
}
