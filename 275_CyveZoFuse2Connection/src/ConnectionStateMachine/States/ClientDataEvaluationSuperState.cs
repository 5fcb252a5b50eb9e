/*
 * Decides which state follows once client data has been gathered: audiogram mismatch, invalid
 * audiogram, fitting-data mismatch, or the PIN code super state when nothing is wrong.
 * HandleStateActivation first caches whether a fitting-type change was requested, then runs the
 * transitions, whose condition methods read and also write Context.Parameters. When a check finds
 * a problem, it records the affected ear side under a named parameter for the next state to use.
 * The handlers passed to the constructor supply connection, session, read and validation data. The
 * CROS helpers work out a fitting type and a transmitter side from the left and right products and
 * the host's session information, and store them as parameters.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using CyveZo.Fuse2.FittingAPI.Interfaces;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Logging.Interfaces;

namespace CyveZo.Fuse2.Connection.ConnectionStateMachine.States
{
    /// <summary>
    /// Milestone value attached to this state for the state machine core.
    /// </summary>
    [Milestone(50)]
    public class ClientDataEvaluationSuperState : FuseState<IConnectionContext>
    {
        /// <summary>
        /// Passed to the validator as the least number of audiogram points a side must have before
        /// it counts as valid.
        /// </summary>
        private const int MinimumPoints = 2;

        private IFittingAPIConnectionHandler _ConnectionHandler;
        private IFittingAPIHostHandler _HostHandler;
        private IFittingAPISessionPropertiesHandler _SessionHandler;
        private IFittingAPIDeviceReadHandler _ReadHandler;
        private IFittingAPIConnectionValidation _ConnectionValidator;
        private IFittingAPICrosBiCrosHandler _CrosBiCrosHandler;
        /// <summary>
        /// Set on each activation from the IsChangeFittingTypeRequested parameter; when true, both
        /// audiogram checks return false without consulting the validator.
        /// </summary>
        private bool _IsFittingTypeChangeRequested;

        public ClientDataEvaluationSuperState(IConnectionContext context, ICyveZoLogger logger,
            IFittingAPIConnectionHandler connectionHandler, 
            IFittingAPISessionPropertiesHandler sessionPropertiesHandler,
            IFittingAPIConnectionValidation connectionValidator,
            IFittingAPIHostHandler hostHandler,
            IFittingAPIDeviceReadHandler readHandler, 
            IFittingAPICrosBiCrosHandler crosHandler) : base(context, logger)
        {
            _ConnectionHandler = connectionHandler;
            _SessionHandler = sessionPropertiesHandler;
            _ConnectionValidator = connectionValidator;
            _HostHandler = hostHandler;
            _ReadHandler = readHandler;
            _CrosBiCrosHandler = crosHandler;
        }

        /// <summary>
        /// The four transitions are numbered 1 to 4. The first three conditions write parameters as
        /// a side effect when they match; the fourth uses Transition.Always and leads to
        /// PinCodeSuperState.
        /// </summary>
        protected override SortedSet<Transition> BuildTransitions()
        {
            SortedSet<Transition> transitions = new SortedSet<Transition>();

            transitions.Add(new Transition(1)
            {
                Condition = IsAudiogramMismatched,
                State = typeof(AudiogramMismatchState),
                ShouldReEvaluationCondition = false,
                TrailLog = "Audiogram mismatch"
            });

            transitions.Add(new Transition(2)
            {
                Condition = IsAudiogramInvalid,
                State = typeof(InvalidAudiogramState),
                ShouldReEvaluationCondition = false,
                TrailLog = "Audiogram missing minimum points"
            });

            transitions.Add(new Transition(3)
            {
                Condition = IsFittingDataMismatched,
                State = typeof(FittingDataMismatchState),
                ShouldReEvaluationCondition = false,
                TrailLog = "Fitting Data mismatch between session and HI"
            });

            transitions.Add(new Transition(4)
            {
                Condition = Transition.Always,
                State = typeof(PinCodeSuperState),
                TrailLog = "Data Ok"
            });

            return transitions;
        }

        protected override Task HandleStateActivation()
        {
            // A missing parameter yields null through the null-conditional, so the flag falls back
            // to false; it must be set before PerformCurrentActiveTransition evaluates the
            // conditions that read it.
            _IsFittingTypeChangeRequested = Context.Parameters["IsChangeFittingTypeRequested"]?.GetValueAs<bool>() ?? false;
            return PerformCurrentActiveTransition();
        }

        private bool IsAudiogramMismatched()
        {
            bool isAudiogramMismatch = false;
            if (!_IsFittingTypeChangeRequested)
            {
                EarSide connectSide = Context.Parameters["ConnectSide"]?.GetValueAs<EarSide>() ?? EarSide.None;
                // Sides already reported as connected, with the side being connected in this pass
                // excluded.
                EarSide connectedSide = _ConnectionHandler.ConnectedSide.ReturnExcluding(connectSide);
                EarSide initialFitSide = Context.Parameters["InitialFitSide"]?.GetValueAs<EarSide>() ?? EarSide.None;

                // The validator's mismatch side, with both the connected side and the initial fit
                // side excluded, so those sides never cause an audiogram mismatch here.
                EarSide audiogramMismatchSide = _ConnectionValidator.AudiogramMismatch().ReturnExcluding(connectedSide, initialFitSide);
                isAudiogramMismatch = audiogramMismatchSide != EarSide.None;

                // The side is stored only when something remains, so AudiogramMismatchState can
                // read which ear is affected.
                if (audiogramMismatchSide != EarSide.None)
                {
                    Context.Parameters.Add("AudiogramMismatchSide", audiogramMismatchSide);
                }
            }

            return isAudiogramMismatch;
        }

        private bool IsAudiogramInvalid()
        {
            EarSide audiogramInvalidSide = EarSide.None;
            if (!_IsFittingTypeChangeRequested)
            {
                audiogramInvalidSide = _ConnectionValidator.GetMissingAudiogramMinimumPointsSide(MinimumPoints);
                // A side with no detected product parameter is excluded, so an ear with no device
                // cannot make the audiogram invalid.
                audiogramInvalidSide.ExcludeIf(() => !Context.Parameters.HasValue("LeftProduct"), EarSide.Left);
                audiogramInvalidSide.ExcludeIf(() => !Context.Parameters.HasValue("RightProduct"), EarSide.Right);

                if (audiogramInvalidSide != EarSide.None)
                {
                    Context.Parameters.Add("InvalidAudiogramSide", audiogramInvalidSide);
                }
            }

            return audiogramInvalidSide != EarSide.None;
        }

        private bool IsFittingDataMismatched()
        {
            // The LiveAssist TSG check runs first; when it matches, it has already stored
            // FittingDataMismatchSide, and the guard below skips all remaining work.
            bool isMismatch = IsLiveAssistTSGMismatched();

            //If there is a fitting data mismatch we want to change database mode to proceed with a fresh fitting
            //Parameters added below determine how and on what side(s) the user may fit. If the required parameters exist
            //(set by a subsequent state) we should not change mode again  
            if (!isMismatch && !Context.Parameters.HasAnyOfTheseParameters("ReadSide", "UseSessionSide", "InitialFitSide", "IsChangeFittingTypeRequested"))
            {
                EarSide databaseToHiMismatchSide = _ConnectionValidator.GetDatabaseToHiMismatchSide();
                EarSide techLevelSide = Context.Parameters["TechnologyLevelUpgradeSide"]?.GetValueAs<EarSide>() ?? EarSide.None; //mismatch caused by technology level on flex devices
                EarSide useConnectedSide = Context.Parameters["UseConnectedSide"]?.GetValueAs<EarSide>() ?? EarSide.None; //mismatch needs an explicit reset
                EarSide connectSide = Context.Parameters["ConnectSide"]?.GetValueAs<EarSide>() ?? EarSide.None;

                // UseConnectedSide is included and the side opposite to connectSide is excluded.
                // The technology-level side is included only after that exclusion, so it is kept
                // even when it is the opposite side.
                EarSide fittingDataMismatchSide = databaseToHiMismatchSide.ReturnIncluding(useConnectedSide)
                                                                          .ReturnExcluding(connectSide.ReturnOppositeSide());
                fittingDataMismatchSide = fittingDataMismatchSide.ReturnIncluding(techLevelSide);

                EarSide simulatedSide = Context.Parameters["SimulateSide"]?.GetValueAs<EarSide>() ?? EarSide.None; //mismatch on SIM will be cleared by reconnect
                // Monaural CROS applies only when the connected side is monaural, its devices are
                // CROS-enabled for connectSide, and the case is not one side connected with the
                // other simulated.
                bool usingMonauralCros = (_ConnectionHandler.ConnectedSide.IsMonaural()
                                            && _ConnectionValidator.ConnectedDevicesCrosEnabled(connectSide))
                                            && !IsOneSideConnectedOneSideSimulated(connectSide, simulatedSide);
                if (usingMonauralCros)
                {
                    Context.Parameters.Add("UsingMonauralCrosDevice", usingMonauralCros);
                    // Under monaural CROS, the connecting side is included in the mismatch side.
                    fittingDataMismatchSide.Include(connectSide);
                }

                if (fittingDataMismatchSide != EarSide.None)
                {
                    // Any SimulateSide parameter rules out a read, whatever its value.
                    bool isReadRequired = _ReadHandler.CanReadAnyOfTheseSides(fittingDataMismatchSide) && !Context.Parameters.Has("SimulateSide");

                    // With a flex device connected, the flex-specific check replaces the result;
                    // because it runs only when the result is already true, it can only keep it or
                    // turn it off.
                    if (isReadRequired && _ConnectionHandler.IsAnyConnectedFlexDevice())
                    {
                        isReadRequired = _ReadHandler.CanReadAnyOfTheseFlexSides(fittingDataMismatchSide);
                    }

                    // A session is needed with only one side when the mismatch overlaps a side
                    // that holds a session product (see GetUseSessionSide).
                    bool isSessionWithOneSideRequired = fittingDataMismatchSide.ReturnIntersecting(GetUseSessionSide()) != EarSide.None;

                    // With no read, no session overlap and no monaural CROS, the side is stored as
                    // InitialFitSide instead and isMismatch ends false, so the next transition
                    // (PIN code) is taken. Any of those three reasons stores it as
                    // FittingDataMismatchSide.
                    string parameterToUse = isReadRequired || isSessionWithOneSideRequired || usingMonauralCros ? "FittingDataMismatchSide" : "InitialFitSide";
                    Context.Parameters.Add(parameterToUse, fittingDataMismatchSide);

                    // When the session reads on connect and a read is the only reason, the side is
                    // still recorded but no mismatch is reported.
                    if (_SessionHandler.ReadOnConnect && isReadRequired && !isSessionWithOneSideRequired && !usingMonauralCros)
                    {
                        isMismatch = false;
                    }
                    else
                    {
                        isMismatch = isReadRequired || isSessionWithOneSideRequired || usingMonauralCros;
                    }
                }
            }

            return isMismatch;
        }

        /// <summary>
        /// Returns true if the session handler says so. Otherwise both sides must be single and
        /// differ: connecting Left while simulating Right gives true, while Left and Left gives
        /// false.
        /// </summary>
        private bool IsOneSideConnectedOneSideSimulated(EarSide connectingSide, EarSide useSimulatedSide)
        {
            if (_SessionHandler.IsOneSideConnectedOneSideSimulated())
            { 
                return true; 
            }
            return connectingSide.IsMonaural() && useSimulatedSide.IsMonaural() && connectingSide != useSimulatedSide;
        }

        /// <summary>
        /// Returns false at once when a ReadSide other than None is set. When no change was
        /// requested and both products are present, it stores FittingType and either
        /// InitialCrosTxSide or CrosTxSide.
        /// </summary>
        private async Task<bool> ShouldChangeFittingTypeAsync()
        {
            if(Context.Parameters.Has("ReadSide") && Context.Parameters["ReadSide"].GetValueAs<EarSide>() != EarSide.None)
                return false;

            bool shouldChangeFittingType = _IsFittingTypeChangeRequested;
            if (!_IsFittingTypeChangeRequested)
            {
                IProduct leftProduct = Context.Parameters.Has("LeftProduct") ? Context.Parameters["LeftProduct"].Value as IProduct : null;
                IProduct rightProduct = Context.Parameters.Has("RightProduct") ? Context.Parameters["RightProduct"].Value as IProduct : null;

                if (leftProduct != null && rightProduct != null)
                {
                    bool leftP1Device = false, rightP1Device = false;

                    // The P1 flags are taken from IsCrosTxSupported only when both products
                    // support CROS/BiCROS; otherwise both stay false, no change is reported, and
                    // the transmitter side is stored as CrosTxSide.
                    bool bothDevicesCrosEnabled = leftProduct.IsCrosBiCrosSupported && rightProduct.IsCrosBiCrosSupported;
                    if (bothDevicesCrosEnabled)
                    {
                        leftP1Device = leftProduct.IsCrosTxSupported;
                        rightP1Device = rightProduct.IsCrosTxSupported;
                    }
                    var fittingType = await GetFittingTypeAsync(leftProduct, rightProduct);
                    Context.Parameters.Add("FittingType", fittingType);

                    // The transmitter side is computed either way; the only difference is which
                    // parameter name receives it.
                    var initialTxSide = await GetInitialCrosTxSideAsync(leftP1Device && rightP1Device, leftProduct, rightProduct);
                    shouldChangeFittingType = leftP1Device || rightP1Device;
                    if (shouldChangeFittingType)
                        Context.Parameters.Add("InitialCrosTxSide", initialTxSide);
                    else
                        Context.Parameters.Add("CrosTxSide", initialTxSide);
                }
            }

            return shouldChangeFittingType; 
        }

        private async Task<EarSide> GetInitialCrosTxSideAsync(bool bothAreP1Devices, IProduct leftProduct, IProduct rightProduct)
        {
            var initialTxSide = EarSide.None;
            // HasFittingData is awaited, so the host's answer is asynchronous.
            var hasFittingData = await _HostHandler.HasFittingData;
            var isReconnect = Context.Parameters.Has("Reconnect");

            // On reconnect with two P1 devices, the transmitter side is taken from the CrosTxSide
            // parameter already stored in the context.
            if (isReconnect && bothAreP1Devices)
            {
                initialTxSide = Context.Parameters["CrosTxSide"].GetValueAs<EarSide>();
            }
            else
            {
                // Session information is compared only when the host has fitting data and both
                // session sides carry a product.
                if (hasFittingData && (_HostHandler.LeftSessionInformation?.Product != null && _HostHandler.RightSessionInformation?.Product != null))
                {
                    EarSide sessionTxSide = EarSide.None;

                    // Left is checked first, so if both session sides are transmitters, Left is
                    // taken.
                    if (_HostHandler.LeftSessionInformation?.CrosBiCrosMode == CrosBiCrosModes.Transmitter)
                        sessionTxSide = EarSide.Left;
                    else if (_HostHandler.RightSessionInformation?.CrosBiCrosMode == CrosBiCrosModes.Transmitter)
                        sessionTxSide = EarSide.Right;

                    var productTxSide = _CrosBiCrosHandler.DetermineTxSide(rightProduct, leftProduct);
                    // The product on the side the CROS handler picked; null when that side is
                    // neither Right nor Left.
                    var txProduct = productTxSide == EarSide.Right ? rightProduct : productTxSide == EarSide.Left ? leftProduct : (IProduct)null;
                    initialTxSide = GetInitialCrosTxSide(bothAreP1Devices, sessionTxSide, productTxSide, txProduct);
                }
                else 
                {
                    // With no usable session, two P1 devices defer to the validator. Otherwise the
                    // first side whose product supports a transmitter wins, Left before Right, and
                    // None is returned if neither does.
                    if (bothAreP1Devices)
                    {
                        initialTxSide = GetTxSideForPP1Devices();
                    }
                    else if (leftProduct.IsCrosTxSupported)
                    {
                        initialTxSide = EarSide.Left;
                    }
                    else if (rightProduct.IsCrosTxSupported)
                    {
                        initialTxSide = EarSide.Right;
                    }
                }
            }
            return initialTxSide;
        }

        private EarSide GetTxSideForPP1Devices()
        {
            var validTxSide = _ConnectionValidator.GetValidTxSide();
            // A single valid side is returned as is; any other result, such as Both, becomes Both.
            return validTxSide.IsMonaural() ? validTxSide : EarSide.Both;
        }

        /// <summary>
        /// When session and product agree, that side wins. Otherwise an available transmitter
        /// product decides; with two P1 devices the session side is used, or Both. Example: session
        /// Right, product Left, left product supports Tx → Left.
        /// </summary>
        private EarSide GetInitialCrosTxSide(bool bothAreP1Devices, EarSide sessionTxSide, EarSide productTxSide, IProduct txProduct)
        {
            var initialTxSide = EarSide.None;

            // With no product side and not two P1 devices, there is nothing to choose from. With
            // two P1 devices and both inputs None, the equality test below returns None.
            if (productTxSide == EarSide.None && !bothAreP1Devices)
                return initialTxSide;

            if (sessionTxSide == productTxSide)
            {
                initialTxSide = sessionTxSide;
            }
            else if (txProduct != null)
            {
                initialTxSide = txProduct.IsCrosTxSupported ? productTxSide : EarSide.None;
            }
            else if (bothAreP1Devices)
            {
                initialTxSide = sessionTxSide != EarSide.None ? sessionTxSide : EarSide.Both;
            }
            else
            {
                initialTxSide = EarSide.None;
            }
            return initialTxSide;
        }

        private async Task<FittingTypes> GetFittingTypeAsync(IProduct leftProduct, IProduct rightProduct)
        {
            // Bilateral unless one of the CROS branches below applies.
            var fittingType = FittingTypes.Bilateral;

            var hasFittingData = await _HostHandler.HasFittingData;
            var isLeftP1Device = leftProduct.IsCrosTxSupported;
            var isRightP1Device = rightProduct.IsCrosTxSupported;

            if (hasFittingData)
            {
                if (isLeftP1Device || isRightP1Device)
                {
                    // True when either side has a detected product but no product in its session
                    // information, meaning the session does not cover that device.
                    var hasProduct = (_HostHandler.LeftSessionInformation?.Product == null && leftProduct != null) || 
                                     (_HostHandler.RightSessionInformation?.Product == null && rightProduct != null);

                    // Two P1 devices that both already have session products keep the fitting type
                    // stored in the left session information; if hasProduct is true they stay
                    // Bilateral.
                    if (isLeftP1Device && isRightP1Device && !hasProduct)
                    {
                        fittingType = _HostHandler.LeftSessionInformation.FittingType;
                    }
                    else if (isLeftP1Device ^ isRightP1Device) // isLeftP1Device XOR isRightP1Device
                    {
                        fittingType = FittingTypes.CROS;
                    }
                }
            }
            else
            {
                // Without fitting data, two P1 devices count as CROS only if the validator reports
                // both the left and right connected devices as CROS-enabled.
                if (AreBothPP1CrosDevices(isLeftP1Device, isRightP1Device))
                {
                    fittingType = FittingTypes.CROS;
                }
                else if (isLeftP1Device ^ isRightP1Device) // isLeftP1Device XOR isRightP1Device
                {
                    fittingType = FittingTypes.CROS;
                }
            }

            // For CROS, the validator's transmitter side is also stored as InitialCrosTxSide, but
            // only when it is a single side.
            if (fittingType == FittingTypes.CROS)
            {
                AddInitialCrosTxSideParameter();
            }

            return fittingType;
        }

        private void AddInitialCrosTxSideParameter()
        {
            EarSide txSide = _ConnectionValidator.GetValidTxSide();
            if (txSide.IsMonaural())
            {
                Context.Parameters.Add("InitialCrosTxSide", txSide);
            }
        }

        private bool AreBothPP1CrosDevices(bool isLeftP1Device, bool isRightP1Device)
        {
            return (isLeftP1Device && isRightP1Device) && _ConnectionValidator.ConnectedDevicesCrosEnabled(EarSide.Left)
                        && _ConnectionValidator.ConnectedDevicesCrosEnabled(EarSide.Right);
        }

        /// <summary>
        /// Includes each ear whose session product is not null; None when neither has one.
        /// </summary>
        private EarSide GetUseSessionSide()
        {
            EarSide sideToUse = EarSide.None;

            if (_SessionHandler.GetProduct(EarSide.Left) != null)
            {
                sideToUse.Include(EarSide.Left);
            }
            if (_SessionHandler.GetProduct(EarSide.Right) != null)
            {
                sideToUse.Include(EarSide.Right);
            }

            return sideToUse;
        }

        /// <summary>
        /// When a session or saved CROS exists, this returns false if the side has no product
        /// parameter. Otherwise the product must support a transmitter when the side is the
        /// session's transmitter side, and BiCROS support when it is not. Without such a session,
        /// it requires both products to agree on transmitter support, and returns true if either
        /// product is missing.
        /// </summary>
        private bool CheckValidCrosSession(EarSide side)
        {
            bool checkValidCrosSession = true;

            if (_ConnectionValidator.HasSessionOrSavedCROS())
            {
                checkValidCrosSession = false;

                string productParameter = side == EarSide.Right ? "RightProduct" : "LeftProduct";
                if (Context.Parameters.Has(productParameter) && Context.Parameters[productParameter].Value is IProduct connectedProduct)
                {
                    bool isSameCrosSide = _SessionHandler.GetCrosTxSide() == side;
                    checkValidCrosSession = (!isSameCrosSide && connectedProduct.IsCrosBiCrosSupported)
                        || (isSameCrosSide && connectedProduct.IsCrosTxSupported);
                }
            }
            else if (Context.Parameters.Has("RightProduct") && Context.Parameters.Has("LeftProduct")
                     && Context.Parameters["RightProduct"].Value is IProduct rightProduct 
                     && Context.Parameters["LeftProduct"].Value is IProduct leftProduct)
            {
                checkValidCrosSession = rightProduct.IsCrosTxSupported == leftProduct.IsCrosTxSupported;
            }

            return checkValidCrosSession;
        }

        private bool IsLiveAssistTSGMismatched()
        {
            bool isTSGMismatch = false;
            // Only a TSG read-only device with a dirty session is checked, and it counts as a
            // mismatch only when a LiveAssistanceSide other than None is set.
            bool isTSGDevice = Context.Parameters["IsReadOnlyForTSGDevice"]?.GetValueAs<bool>() ?? false;
            if (isTSGDevice && _SessionHandler.IsSessionDirty()) 
            {
                EarSide liveAssistSide = Context.Parameters["LiveAssistanceSide"]?.GetValueAs<EarSide>() ?? EarSide.None;
                if (liveAssistSide != EarSide.None)
                {
                    Context.Parameters.Add("FittingDataMismatchSide", liveAssistSide);
                    isTSGMismatch = true;
                }
            }

            return isTSGMismatch;
        }

        /// <summary>
        /// Of the connected sides that the validator reports as fresh, keeps each one whose
        /// detected model matches its session model.
        /// </summary>
        private EarSide GetFreshSideOfSameModelAsSession()
        {
            EarSide freshSide = EarSide.None;
            EarSide connectedDeviceSidesWithFreshConfiguration = _ConnectionValidator.GetFreshInstrumentSide(true);

            if (connectedDeviceSidesWithFreshConfiguration.ContainsSide(EarSide.Left) 
                && IsSameModelInSessionAsDetected(EarSide.Left, "LeftProduct"))
            {
                freshSide.Include(EarSide.Left);
            }
            if (connectedDeviceSidesWithFreshConfiguration.ContainsSide(EarSide.Right) 
                && IsSameModelInSessionAsDetected(EarSide.Right, "RightProduct"))
            {
                freshSide.Include(EarSide.Right);
            }

            return freshSide;
        }

        private bool IsSameModelInSessionAsDetected(EarSide side, string detectedProductParameter)
        {
            bool isSameModelInSessionAsDetected = false;
            IProduct detectedProduct = Context.Parameters[detectedProductParameter]?.GetValueAs<IProduct>();
            IProduct sessionProduct = _SessionHandler.GetProduct(side);

            if (detectedProduct != null && sessionProduct != null)
            {
                // Both model names must be non-empty and equal; two null or empty names never
                // count as a match.
                isSameModelInSessionAsDetected = !string.IsNullOrEmpty(detectedProduct.ModelName) 
                    && !string.IsNullOrEmpty(sessionProduct.ModelName) 
                    && detectedProduct.ModelName == sessionProduct.ModelName;

                // For products that support a detectable receiver, the current device
                // configuration must also be equal.
                if (detectedProduct.IsDetectableReceiverSupported)
                {
                    isSameModelInSessionAsDetected = isSameModelInSessionAsDetected && detectedProduct.CurrentDeviceConfig == sessionProduct.CurrentDeviceConfig;
                }
            }

            return isSameModelInSessionAsDetected;
        }
    }
}
