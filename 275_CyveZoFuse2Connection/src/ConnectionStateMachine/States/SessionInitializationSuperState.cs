/*
 * Decides how a connecting hearing-instrument fitting is initialized, by choosing between an
 * initial fit, a read from the instrument, a load from the session, a session update, a
 * fitting-type change, completing a technology-level change or device setup. On initialization it
 * starts connection-loss monitoring and stores derived side parameters (read side, same product as
 * session, same model with a different serial) in the shared context parameters. On activation it
 * caches two request flags and runs the active transition. The transition conditions read those
 * parameters and the connection, session and CROS/BiCROS handlers. Several conditions also write
 * parameters, such as NewActiveProductSide and InitializeFittingFromSessionSide, which later
 * conditions or the target states can read.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Logging.Interfaces;

namespace CyveZo.Fuse2.Connection.ConnectionStateMachine.States;

[Milestone(70)]
public class SessionInitializationSuperState : FuseState<IConnectionContext>
{
    /// <summary>
    /// Handlers supplied once by the constructor; the transition conditions query them to compare
    /// the connected devices with the session.
    /// </summary>
    private IFittingAPIConnectionHandler _ConnectionHandler;

    private IFittingAPISessionPropertiesHandler _SessionHandler;

    private IFittingAPIConnectionValidation _ConnectionValidator;

    private IFittingAPITransferSettingsHandler _TransferSettingHandler;

    private IFittingAPIHostHandler _HostHandler;

    private IFittingAPICrosBiCrosHandler _CrosBiCrosHandler;

    /// <summary>
    /// Cached from context parameters on each activation, so every condition in one pass sees the
    /// same values.
    /// </summary>
    private bool _IsFittingTypeChangeRequested;

    private bool _IsTechnologyLevelChangedFromFitting;


    public SessionInitializationSuperState(IConnectionContext context, ICyveZoLogger logger,
        IFittingAPIConnectionHandler connectionHandler,
        IFittingAPISessionPropertiesHandler sessionHandler,
        IFittingAPIConnectionValidation connectionValidator,
        IFittingAPITransferSettingsHandler transferSettingHandler,
        IFittingAPIHostHandler hostHandler,
        IFittingAPICrosBiCrosHandler crosBiCrosHandler)
        : base(context, logger)
    {
        _ConnectionHandler = connectionHandler;
        _SessionHandler = sessionHandler;
        _ConnectionValidator = connectionValidator;
        _TransferSettingHandler = transferSettingHandler;
        _HostHandler = hostHandler;
        _CrosBiCrosHandler = crosBiCrosHandler;
    }

    public override Task Initialize()
    {
        // Monitoring starts before any side parameters are derived.
        Context.StartMonitoringConnectionLoss();
        // Computed once here and passed to both helpers, so ReadSide and SameProductAsSessionSide
        // rest on the same product comparison.
        var sameDetectedProductsAsideSessionSide = GetSameDetectedProductsAsSessionSide();
        // Runs before SetExistingHIParameters; it needs only the comparison result, not the
        // parameters that call adds.
        InitializeReadSideForReadOnConnect(sameDetectedProductsAsideSessionSide);
        SetExistingHIParameters(sameDetectedProductsAsideSessionSide);
        return base.Initialize();
    }

    /// <summary>
    /// Each transition is keyed by its number in the sorted set; the last one always holds and
    /// leads to device setup.
    /// </summary>
    protected override SortedSet<Transition> BuildTransitions() =>
    [
        new(0)
        {
            // This condition can add NewActiveProductSide, which
            // ShouldInitializeFittingFromSession then excludes from the sides it loads from the
            // session.
            Condition = ShouldInitializeFittingFromDefaults,
            State = typeof(InitialFitState),
            ShouldReEvaluationCondition = false,
            TrailLog = "Reset to initial fit"
        },
        new(1)
        {
            Condition = ShouldInitializeFittingFromHI,
            State = typeof(ReadHearingInstrumentState),
            ShouldReEvaluationCondition = false,
            TrailLog = "Read From HI"
        },
        new(2)
        {
            Condition = ShouldInitializeFittingFromSession,
            State = typeof(InitializeFittingFromSessionState),
            ShouldReEvaluationCondition = false,
            TrailLog = "Read from session"
        },
        new(3)
        {
            Condition = ShouldSessionUpdateFromDevice,
            State = typeof(SessionUpdateFromDeviceState),
            ShouldReEvaluationCondition = false,
            TrailLog = "Update session with connected device info"
        },
        new(4)
        {
            Condition = IsChangeFittingRequestedAndChanged,
            State = typeof(ChangeFittingTypeRequestedState),
            ShouldReEvaluationCondition = false,
            TrailLog = "Change Fitting Type requested from menu"
        },
        new(5)
        {
            Condition = ShouldCompleteTechnologyLevelChangeFromFitting,
            State = typeof(FittingSuperState),
            TrailLog = "Connection Completed"
        },
        new (6)
        {
            Condition = Transition.Always,
            State = typeof(DeviceSetupSuperState),
            TrailLog = "Session Initialized"
        }
    ];

    protected override Task HandleStateActivation()
    {
        // A missing parameter counts as no request.
        _IsFittingTypeChangeRequested = Context.Parameters["IsChangeFittingTypeRequested"]?.GetValueAs<bool>() ?? false;
        // Checks Has before reading, so an absent key yields false.
        _IsTechnologyLevelChangedFromFitting = Context.Parameters != null &&
                                               Context.Parameters.Has("TechnologyLevelChangedFromFitting") &&
                                               Context.Parameters["TechnologyLevelChangedFromFitting"].GetValueAs<bool>();
        return PerformCurrentActiveTransition();
    }

    /// <summary>
    /// Returns true when some detected side is neither read from the instrument, taken from the
    /// session, nor a session-matching product, or was marked for initial fit, and records that
    /// side as NewActiveProductSide.
    /// </summary>
    private bool ShouldInitializeFittingFromDefaults()
    {
        if (_IsTechnologyLevelChangedFromFitting)
        {
            return false;
        }
        var detectedSide = _ConnectionHandler.DetectedSide;
        var readSide = Context.Parameters["ReadSide"]?.GetValueAs<EarSide>() ?? EarSide.None;
        var useSessionSide = Context.Parameters["UseSessionSide"]?.GetValueAs<EarSide>() ?? EarSide.None;
        var newActiveProductSide = Context.Parameters["NewActiveProductSide"]?.GetValueAs<EarSide>() ?? EarSide.None;
        var initialFitSide = Context.Parameters["InitialFitSide"]?.GetValueAs<EarSide>() ?? EarSide.None;
        var simulateSide = Context.Parameters["SimulateSide"]?.GetValueAs<EarSide>() ?? EarSide.None;
        initialFitSide.Exclude(newActiveProductSide);
        // Example: detected Left and Right, ReadSide Left, nothing else set, gives Right; with no
        // fitting-type change requested the condition is true and NewActiveProductSide becomes
        // Right.
        var initializeFittingSide = detectedSide
            .ReturnExcluding(readSide, useSessionSide, GetSameDetectedProductsAsSessionSide())
            .ReturnIncluding(initialFitSide);
        // Simulated sides are added only where neither the session nor the host already holds a
        // product for that ear.
        var sessionSideOrHostProductSide = _SessionHandler.GetSessionOrHostProductSide();
        if (simulateSide.ContainsSide(EarSide.Left) && !sessionSideOrHostProductSide.ContainsSide(EarSide.Left))
        {
            initializeFittingSide.Include(EarSide.Left);

        }
        if (simulateSide.ContainsSide(EarSide.Right) && !sessionSideOrHostProductSide.ContainsSide(EarSide.Right))
        {
            initializeFittingSide.Include(EarSide.Right);
        }
        var isInitialized = initializeFittingSide != EarSide.None && !_IsFittingTypeChangeRequested;
        if (isInitialized)
        {
            Context.Parameters.Add("NewActiveProductSide", initializeFittingSide);
        }
        return isInitialized;
    }

    /// <summary>
    /// True when a read side is set and no fitting-type change was requested; for CROS fittings a
    /// single read side must not be the transmitter side.
    /// </summary>
    private bool ShouldInitializeFittingFromHI()
    {
        if (_IsTechnologyLevelChangedFromFitting)
        {
            return false;
        }
        var readSide = Context.Parameters["ReadSide"]?.GetValueAs<EarSide>() ?? EarSide.None;
        var fittingType = Context.Parameters["FittingType"]?.GetValueAs<FittingTypes>() ?? default(FittingTypes);

        // Example: fitting type CROS and ReadSide Left; if Left is the Tx side the result is
        // false, while a binaural read side is always accepted.
        return readSide != EarSide.None &&
               ! _IsFittingTypeChangeRequested &&
               (fittingType != FittingTypes.CROS || readSide.IsBinaural() || (readSide.IsMonaural() && ! _CrosBiCrosHandler.IsTxSide(readSide)));
    }


    /// <summary>
    /// Collects the sides to load from the session and stores them as
    /// InitializeFittingFromSessionSide before deciding, so the parameter is written even when a
    /// technology-level change forces true.
    /// </summary>
    private bool ShouldInitializeFittingFromSession()
    {
        var newActiveProductSide = Context.Parameters["NewActiveProductSide"]?.GetValueAs<EarSide>() ?? EarSide.None;
        var readSide = Context.Parameters["ReadSide"]?.GetValueAs<EarSide>() ?? EarSide.None;
        var useSessionSide = Context.Parameters["UseSessionSide"]?.GetValueAs<EarSide>() ?? EarSide.None;
        var simulateSide = Context.Parameters["SimulateSide"]?.GetValueAs<EarSide>() ?? EarSide.None;

        var detectedSide = _ConnectionHandler.DetectedSide;
        var activeProduct = _SessionHandler.GetActiveProductSide();
        // Starts from the detected side, adds the simulated side only when the session has an
        // active product, removes that active product side, adds the UseSessionSide value, then
        // removes sides set for a new product or for reading.
        var initializeFromSessionSide = EarSide.None
            .ReturnIncluding(detectedSide)
            .ReturnIncludingIf(() => _SessionHandler.GetActiveProductSide() != EarSide.None, simulateSide)
            .ReturnExcluding(activeProduct)
            .ReturnIncluding(useSessionSide)
            .ReturnExcluding(newActiveProductSide, readSide);

        // The mirror of the defaults rule: a simulated side is added here only where the session
        // or host already has a product.
        var sessionSideOrHostProductSide = _SessionHandler.GetSessionOrHostProductSide();
        if (simulateSide.ContainsSide(EarSide.Left) && sessionSideOrHostProductSide.ContainsSide(EarSide.Left))
        {
            initializeFromSessionSide.Include(EarSide.Left);
        }
        if (simulateSide.ContainsSide(EarSide.Right) && sessionSideOrHostProductSide.ContainsSide(EarSide.Right))
        {
            initializeFromSessionSide.Include(EarSide.Right);
        }

        if (initializeFromSessionSide != EarSide.None)
        {
            Context.Parameters.Add("InitializeFittingFromSessionSide", initializeFromSessionSide);
        }

        if (_IsTechnologyLevelChangedFromFitting)
        {
            return true;
        }

        return initializeFromSessionSide != EarSide.None && !_IsFittingTypeChangeRequested;
    }

    /// <summary>
    /// Reached only when the earlier conditions fail; any connected side leads to a session update
    /// unless a fitting-type change was requested.
    /// </summary>
    private bool ShouldSessionUpdateFromDevice() => _ConnectionHandler.ConnectedSide != EarSide.None && !_IsFittingTypeChangeRequested;

    /// <summary>
    /// True when a change was requested or a device was added to the session, and either the
    /// fitting type or the CROS transmitter side differs from the session.
    /// </summary>
    private bool IsChangeFittingRequestedAndChanged()
    {
        if (_IsTechnologyLevelChangedFromFitting)
        {
            return false;
        }
        var fittingTypeChanged = false;
        var txSideChanged = false;


        // Without a FittingType parameter both change flags stay false, so this transition cannot
        // be taken.
        if (Context.Parameters.Has("FittingType"))
        {
            var fittingType = Context.Parameters["FittingType"].GetValueAs<FittingTypes>();
            fittingTypeChanged = _SessionHandler.FittingType != fittingType;
            var activeTxSide = Context.Parameters["CrosTxSide"].GetValueAs<EarSide>();
            txSideChanged = _CrosBiCrosHandler.TxSide != activeTxSide;
        }

        return (_IsFittingTypeChangeRequested || _ConnectionValidator.DeviceAddedToSession()) && (fittingTypeChanged | txSideChanged);
    }

    /// <summary>
    /// Leads straight to the fitting state when the technology level was changed from within the
    /// fitting.
    /// </summary>
    private bool ShouldCompleteTechnologyLevelChangeFromFitting() => _IsTechnologyLevelChangedFromFitting;

    /// <summary>
    /// Builds the set of ears whose connected product has the same ProductID as the session product
    /// on that ear.
    /// </summary>
    private EarSide GetSameDetectedProductsAsSessionSide()
    {
        var result = EarSide.None;
        var leftProduct = Context.Parameters["LeftProduct"]?.GetValueAs<IProduct>();
        var rightProduct = Context.Parameters["RightProduct"]?.GetValueAs<IProduct>();
        if (AreSameProductModels(leftProduct, _SessionHandler.GetProduct(EarSide.Left)))
        {
            result.Include(EarSide.Left);
        }
        if (AreSameProductModels(rightProduct, _SessionHandler.GetProduct(EarSide.Right)))
        {
            result.Include(EarSide.Right);
        }
        return result;
    }

    /// <summary>
    /// Adds the parameters only for ears that matched the session product; with no match neither
    /// key is written.
    /// </summary>
    private void SetExistingHIParameters(EarSide sameProductAsSessionSide)
    {
        if (sameProductAsSessionSide != EarSide.None)
        {
            Context.Parameters.Add("SameProductAsSessionSide", sameProductAsSessionSide);
            var sameModelDifferentSNAndNotFreshSide = GetDifferentSNAndNotFreshDeviceSide(sameProductAsSessionSide);
            if (sameModelDifferentSNAndNotFreshSide != EarSide.None)
            {
                Context.Parameters.Add("SameModelDifferentSNAndNotFreshSide", sameModelDifferentSNAndNotFreshSide);
            }
        }
    }

    /// <summary>
    /// With ReadOnConnect enabled and no connected product matching the session, the connect side
    /// is added to ReadSide; sides that already have a session or host product are then removed.
    /// </summary>
    private void InitializeReadSideForReadOnConnect(EarSide sameProductAsSessionSide)
    {
        var readSide = Context.Parameters["ReadSide"]?.GetValueAs<EarSide>() ?? EarSide.None;
        var connectSide = Context.Parameters["ConnectSide"]?.GetValueAs<EarSide>() ?? EarSide.None;

        readSide.IncludeIf(() => sameProductAsSessionSide == EarSide.None && _SessionHandler.ReadOnConnect, connectSide);
        readSide.Exclude(_SessionHandler.GetSessionOrHostProductSide());

        if (readSide != EarSide.None)
        {
            CyveZoLogger.Instance.Log($"Setting read side to: {readSide} due to read onConnect", Category.Information);
            // The parameter is written only when a side remains, so an empty result leaves any
            // earlier value in place.
            Context.Parameters.Add("ReadSide", readSide);
        }
    }

    /// <summary>
    /// Only checks ears already known to match the session product model, comparing serial numbers
    /// per ear.
    /// </summary>
    private EarSide GetDifferentSNAndNotFreshDeviceSide(EarSide sameProductAsSessionSide)
    {
        var result = EarSide.None;

        if (sameProductAsSessionSide.ContainsSide(EarSide.Left))
        {
            var leftDeviceInformation = Context.Parameters["LeftDeviceInformation"]?.GetValueAs<IDeviceInformation>();
            if (IsDifferentSNAndNotFresh(leftDeviceInformation, _SessionHandler.GetSerialNumber(EarSide.Left)))
            {
                result.Include(EarSide.Left);
            }
        }
        if (sameProductAsSessionSide.ContainsSide(EarSide.Right))
        {
            var rightDeviceInformation = Context.Parameters["RightDeviceInformation"]?.GetValueAs<IDeviceInformation>();
            if (IsDifferentSNAndNotFresh(rightDeviceInformation, _SessionHandler.GetSerialNumber(EarSide.Right)))
            {
                result.Include(EarSide.Right);
            }
        }
        return result;
    }
    private bool IsDifferentSNAndNotFresh(IDeviceInformation deviceInformation, string serialNumber)
    {
        // An empty or missing serial number on either side never counts as different.
        if (String.IsNullOrEmpty(deviceInformation?.SerialNumber) || String.IsNullOrEmpty(serialNumber))
        {
            return false;
        }
        // A DateModified of DateTimeOffset.MinValue marks the device as fresh; for example serials
        // A1 and B2 with a set DateModified give true, while the same serials with MinValue give
        // false.
        return deviceInformation.SerialNumber != serialNumber && deviceInformation.DateModified != DateTimeOffset.MinValue;
    }

    /// <summary>
    /// Either product missing means the models are not treated as the same.
    /// </summary>
    private bool AreSameProductModels(IProduct firstProduct, IProduct secondProduct)
    {
        var result = false;

        if ((firstProduct != null) && (secondProduct != null))
        {
            result = firstProduct.ProductID == secondProduct.ProductID;
        }

        return result;
    }
}
