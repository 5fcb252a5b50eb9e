/*
 * Chooses where device setup goes next in the connection state machine by checking an ordered list
 * of conditions against the shared context parameters. Each condition method reads products,
 * device information and calibrations that earlier states stored in Context.Parameters. Several
 * conditions also write a side parameter such as "ReconfigureSelectionSide", "ReconfigureSide",
 * "PhysicalPropertiesSide" or "GainAdjustmentPropertiesSide" for the target state to read. The
 * gain adjustment check reads the side that the reconfiguration selection check stores. When no
 * earlier condition holds, control falls through to connected instrument validation.
 */
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.HardwareExtensions;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CyveZo.Fuse2.Connection.ConnectionStateMachine.States
{
    [Milestone(80)]
    public class DeviceSetupSuperState : FuseState<IConnectionContext>
    {
        /// <summary>
        /// Used only to ask which connected device is in DFU mode and whether any connected device
        /// is a Flex device.
        /// </summary>
        private readonly IFittingAPIConnectionHandler _ConnectionHandler;
        /// <summary>
        /// Its CanModifySession flag gates every selection step; when it is false, no selection
        /// side is computed or stored.
        /// </summary>
        private readonly IFittingAPISessionPropertiesHandler _SessionPropertiesHandler;
        /// <summary>
        /// Works out which ear sides need reconfiguration or physical property setup from the
        /// products, and reports database to device mismatches.
        /// </summary>
        private IFittingAPIConnectionValidation _ConnectionValidator;
        private IFittingAPITransferSettingsHandler _TransferSettingHandler;

        public DeviceSetupSuperState(IConnectionContext context, ICyveZoLogger logger, IFittingAPIConnectionHandler connectionHandler, IFittingAPISessionPropertiesHandler sessionPropertiesHandler, IFittingAPIConnectionValidation connectionValidator, IFittingAPITransferSettingsHandler transferSettingHandler)
            : base(context, logger)
        {
            _ConnectionHandler = connectionHandler;
            _SessionPropertiesHandler = sessionPropertiesHandler;
            _ConnectionValidator = connectionValidator;
            _TransferSettingHandler = transferSettingHandler;
        }

        /// <summary>
        /// Transitions go into a SortedSet, so their order comes from the Transition comparison and
        /// not from the order of the Add calls. If two transitions compare equal, the set keeps
        /// only the first one added.
        /// </summary>
        protected override SortedSet<Transition> BuildTransitions()
        {
            SortedSet<Transition> transitions = new SortedSet<Transition>();
            transitions.Add(new Transition(1)
            {
                Condition = IsDeviceConfigurationSelectionRequired,
                State = typeof(ReconfigureSelectionState),
                ShouldReEvaluationCondition = false,
                TrailLog = "Reconfiguration needed"

            });

            transitions.Add(new Transition(2)
            {
                Condition = ShouldReconfigureDevices,
                State = typeof(ReconfigureState),
                ShouldReEvaluationCondition = false,
                TrailLog = "Reconfiguration Performed"
            });

            transitions.Add(new Transition(3)
            {
                Condition = IsReconfigurationFailed,
                State = typeof(ReconfigurationFailedState),
                ShouldReEvaluationCondition = false,
                TrailLog = "Reconfiguration failed"
            });

            transitions.Add(new Transition(4)
            {
                Condition = IsPhysicalPropertiesSelectionRequired,
                State = typeof(PhysicalPropertiesState),
                ShouldReEvaluationCondition = false,
                TrailLog = "Physical Properties Selection"
            });

            transitions.Add(new Transition(5)
            {
                Condition = IsGainAdjustmentPropertiesSelectionRequired,
                State = typeof(GainAdjustmentPropertiesState),
                ShouldReEvaluationCondition = false,
                TrailLog = "Gain Adjustment Properties Selection"
            });

            // Fallback with a condition that is always true, so setup can always move on when no
            // selection, reconfiguration or failure step applies.
            transitions.Add(new Transition(6)
            {
                Condition = Transition.Always,
                State = typeof(ConnectedInstrumentsValidationSuperState),
                TrailLog = "Client Data Evaluation SuperState"
            });

            
            return transitions;
        }

        /// <summary>
        /// Activation only runs the transition currently picked from the set built above.
        /// </summary>
        protected override Task HandleStateActivation()
        {
            return PerformCurrentActiveTransition();
        }

        /// <summary>
        /// The selection side is stored even on a reconnect ("Reconnect" present), but the method
        /// then returns false, so the stored side is left for the gain adjustment check.
        /// </summary>
        private bool IsDeviceConfigurationSelectionRequired()
        {
            EarSide side = EarSide.None;
            bool callingFromHearingXplore = Context.Parameters.Has("Reconnect");

            if (_SessionPropertiesHandler.CanModifySession)
            {
                var leftProduct = Context.Parameters["LeftProduct"]?.GetValueAs<Fuse3.DomainSupport.Interfaces.IProduct>();
                var rightProduct = Context.Parameters["RightProduct"]?.GetValueAs<Fuse3.DomainSupport.Interfaces.IProduct>();
                // Products whose receiver can be detected skip manual configuration selection
                // here; their changes are handled in ConfigurationChangedForSide instead.
                bool isDetectableReceiverSupported = rightProduct?.IsDetectableReceiverSupported == true || leftProduct?.IsDetectableReceiverSupported == true;
                if (!isDetectableReceiverSupported)
                {
                    var simulatingRequestSide = Context.Parameters["SimulateSide"]?.GetValueAs<EarSide>() ?? EarSide.None;
                    var requestConnectSide = Context.Parameters["ConnectSide"]?.GetValueAs<EarSide>() ?? EarSide.None;
                    // The side that needs reconfiguring is narrowed by ReturnExcluding with the
                    // side being simulated and with the side opposite the requested connect side;
                    // a missing parameter counts as EarSide.None.
                    side = ReconfigureRequiredSide().ReturnExcluding(simulatingRequestSide, requestConnectSide.ReturnOppositeSide());

                    if (side != EarSide.None)
                    {
                        Context.Parameters.Add("ReconfigureSelectionSide", side);
                    }
                }
            }

            return !callingFromHearingXplore && side != EarSide.None;
        }

        /// <summary>
        /// Both products may be null when not present in the parameters; the validator receives
        /// them as they are.
        /// </summary>
        private EarSide ReconfigureRequiredSide()
        {
            var leftProduct = Context.Parameters["LeftProduct"]?.GetValueAs<Fuse3.DomainSupport.Interfaces.IProduct>();
            var rightProduct = Context.Parameters["RightProduct"]?.GetValueAs<Fuse3.DomainSupport.Interfaces.IProduct>();

            return _ConnectionValidator.GetShouldReconfigureSide(leftProduct, rightProduct);
        }
        
        /// <summary>
        /// Each ear is tested on its own and added to the combined side. For example, a change on
        /// the left only stores Left as "ReconfigureSide" and makes this transition fire.
        /// </summary>
        private bool ShouldReconfigureDevices()
        {
           EarSide side = EarSide.None;
           side.IncludeIf(() => { return ConfigurationChangedForSide(EarSide.Left); }, EarSide.Left);
           side.IncludeIf(() => { return ConfigurationChangedForSide(EarSide.Right); }, EarSide.Right);
            bool shouldReconfigure = side != EarSide.None;
            if (shouldReconfigure)
            {
                Context.Parameters.Add("ReconfigureSide", side);
            }
           
            return shouldReconfigure;
        }

        /// <summary>
        /// Builds the Left or Right parameter keys from the side. Any side other than Left falls
        /// back to the Right keys.
        /// </summary>
        private bool ConfigurationChangedForSide(EarSide side)
        {
            bool configurationChanged = false;
            string productSideKey = side == EarSide.Left ? "LeftProduct" : "RightProduct";
            string deviceCalibrationSideKey = side == EarSide.Left ? "LeftDeviceCalibration" : "RightDeviceCalibration";
            string deviceInformationSideKey = side == EarSide.Left ? "LeftDeviceInformation" : "RightDeviceInformation";
            string deviceSessionCalibrationSideKey = side == EarSide.Left ? "LeftDeviceSessionCalibration" : "RightDeviceSessionCalibration";

            var productSide = Context.Parameters[productSideKey]?.GetValueAs<Fuse3.DomainSupport.Interfaces.IProduct>();
            var deviceInformationSide = Context.Parameters[deviceInformationSideKey]?.GetValueAs<Fuse3.Shared.Common.IDeviceInformation>();
            var deviceCalibrationSide = Context.Parameters[deviceCalibrationSideKey]?.GetValueAs<Fuse3.DomainSupport.Interfaces.IDeviceCalibration>();
            var deviceSessionCalibrationSide = Context.Parameters[deviceSessionCalibrationSideKey]?.GetValueAs<Fuse3.DomainSupport.Interfaces.IDeviceCalibration>();
            // The session side only counts when "UseSessionSide" exists and names exactly this
            // side.
            bool isComingFromSessionSide = Context.Parameters.Has("UseSessionSide") && Context.Parameters["UseSessionSide"].GetValueAs<EarSide>() == side;
            
            if (productSide?.IsDetectableReceiverSupported == true)
            {
                var receiverChangedSide = Context.Parameters["ReceiverChangedSide"].GetValueAs<EarSide>();
                bool receiverChanged = receiverChangedSide.ContainsSide(side);
                var connectedSide = _ConnectionHandler.GetConnectedDeviceInDFUModeSide();
                // A device on this side that is in DFU mode is never treated as changed, even if
                // its receiver was reported as changed.
                if (connectedSide.ContainsSide(side))
                {
                    configurationChanged = false;
                }
                else
                {
                    // For detectable receivers, a change is either a reported receiver change or,
                    // on the session side, a different receiver power level or type than the
                    // initial receiver data.
                    configurationChanged = (
                        isComingFromSessionSide
                        && (IsReceiverPowerLevelChanged(deviceInformationSide) || IsReceiverTypeChanged(deviceInformationSide)))
                        || receiverChanged;
                }
            }
            else if (productSide != null)
            {
                if (deviceCalibrationSide != null && deviceInformationSide != null)
                {
                    // Without detectable receivers, a change means the product's or the device's
                    // current configuration differs from the stored calibration. For example,
                    // product A, calibration A and device B count as changed. On the session side,
                    // a session calibration whose configuration differs from the calibration also
                    // counts. Nothing counts as changed when the calibration or device information
                    // is missing.
                    configurationChanged = productSide.CurrentDeviceConfig != deviceCalibrationSide.DeviceConfig
                        || deviceInformationSide.CurrentConfiguration != deviceCalibrationSide.DeviceConfig || (isComingFromSessionSide && deviceSessionCalibrationSide != null && (!(deviceSessionCalibrationSide.DeviceConfig == deviceCalibrationSide.DeviceConfig)));
                }
            }

            return configurationChanged;
        }

        /// <summary>
        /// Compares the type of the device's current receiver with the initial receiver data stored
        /// for the device's own connected side.
        /// </summary>
        private bool IsReceiverTypeChanged(Fuse3.Shared.Common.IDeviceInformation deviceInformation)
        {
            bool isReceiverTypeChanged = false;
            if (deviceInformation != null)
            {
                string initialReceiverDataKey = deviceInformation.ConnectedSide == EarSide.Left ? "LeftInitialReceiverData" : "RightInitialReceiverData";
                var receiverDataOnSession = deviceInformation.ReceiverData?.CurrentReceiverData;
                var initialReceiverDataOnSession = Context.Parameters[initialReceiverDataKey]?.GetValueAs<ReceiverData>();
                // With no initial data the result stays false. If initial data exists but the
                // device reports no current receiver data, the null-conditional gives null, so the
                // types count as different.
                if(initialReceiverDataOnSession != null)
                    isReceiverTypeChanged = initialReceiverDataOnSession.ReceiverType != receiverDataOnSession?.ReceiverType;
            }
            return isReceiverTypeChanged;
        }

        /// <summary>
        /// Same lookup as IsReceiverTypeChanged, but compares PowerLevel. A missing current
        /// receiver again counts as a change once initial data exists.
        /// </summary>
        private bool IsReceiverPowerLevelChanged(Fuse3.Shared.Common.IDeviceInformation deviceInformation)
        {
            bool isReceiverPowerLevelChanged = false;
            if (deviceInformation != null)
            {
                string initialReceiverDataKey = deviceInformation.ConnectedSide == EarSide.Left ? "LeftInitialReceiverData" : "RightInitialReceiverData";
                var receiverDataOnSession = deviceInformation.ReceiverData?.CurrentReceiverData;
                var initialReceiverDataOnSession = Context.Parameters[initialReceiverDataKey]?.GetValueAs<ReceiverData>();
                if (initialReceiverDataOnSession != null)
                    isReceiverPowerLevelChanged = initialReceiverDataOnSession.PowerLevel != receiverDataOnSession?.PowerLevel;
            }
            return isReceiverPowerLevelChanged;
        }

        /// <summary>
        /// Only the presence of the flag matters; its value is never read.
        /// </summary>
        private bool IsReconfigurationFailed()
        {
            return Context.Parameters.Has("ReconfigurationFailed");
        }

        /// <summary>
        /// If a physical properties side is already stored, the only check is whether properties
        /// were already captured for either ear.
        /// </summary>
        private bool IsPhysicalPropertiesSelectionRequired()
        {
            var side = Context.Parameters["PhysicalPropertiesSide"].GetValueAs<EarSide>();
            bool propertiesAlreadyAdded = false;
            if (side.IsNoEars())
            {
                if (_SessionPropertiesHandler.CanModifySession)
                {
                    side = PhysicalPropertiesSelectionRequiredSide();

                    //When coming from module selection side might require for physical properties selection based on FU changes.
                    var newActiveProductSide = Context.Parameters["NewActiveProductSide"].GetValueAs<EarSide>();
                    var technologyUpgradeSide = Context.Parameters["TechnologyLevelUpgradeSide"]?.GetValueAs<EarSide>() ?? EarSide.None;
                    EarSide physicalPropertyRequestSide = _ConnectionValidator.GetDatabaseToHiMismatchSide();
                    var connectSide = Context.Parameters["ConnectSide"]?.GetValueAs<EarSide>() ?? EarSide.None;
                    var isChangeFittingTypeRequested = Context.Parameters["IsChangeFittingTypeRequested"]?.GetValueAs<bool>() ?? false;
                    var FittingTypeChangedInSession = Context.Parameters["FittingTypeChangedInSession"]?.GetValueAs<bool>() ?? false;
                    // Both the request and the in-session change must be true for the fitting type
                    // to count as changed; any missing flag counts as false.
                    EarSide fittingTypeChanged = isChangeFittingTypeRequested && FittingTypeChangedInSession ? EarSide.Both : EarSide.None;
                    // When a Flex device is connected and the new active product side covers the
                    // technology upgrade side, the upgrade side is added to the request and the
                    // connect side filter is skipped.
                    if (_ConnectionHandler.IsAnyConnectedFlexDevice() && newActiveProductSide.ContainsSide(technologyUpgradeSide))
                    {
                        physicalPropertyRequestSide.Include(technologyUpgradeSide);
                        side = fittingTypeChanged == EarSide.None ? side.ReturnIncluding(physicalPropertyRequestSide) : EarSide.Both;
                    }
                    else
                    {
                        // Otherwise the required side and the mismatch side are combined, and the
                        // side opposite the requested connect side is then removed. A fitting type
                        // change overrides both branches with Both.
                        side = fittingTypeChanged == EarSide.None ? side.ReturnIncluding(physicalPropertyRequestSide).ReturnExcluding(connectSide.ReturnOppositeSide()) : EarSide.Both;
                    }

                    if (side != EarSide.None)
                    {
                        Context.Parameters.Add("PhysicalPropertiesSide", side);
                    }
                }
            }
            else
            {
                propertiesAlreadyAdded = Context.Parameters.HasAnyOfTheseParameters("LeftPhysicalProperties", "RightPhysicalProperties");
            }

			// On the compute path propertiesAlreadyAdded stays false, so any side other than None
			// returns true.
			return !propertiesAlreadyAdded && side != EarSide.None;
        }

        /// <summary>
        /// The validator decides from the two products, either of which may be null.
        /// </summary>
        private EarSide PhysicalPropertiesSelectionRequiredSide()
        {
            var leftProduct = Context.Parameters["LeftProduct"]?.GetValueAs<Fuse3.DomainSupport.Interfaces.IProduct>();
            var rightProduct = Context.Parameters["RightProduct"]?.GetValueAs<Fuse3.DomainSupport.Interfaces.IProduct>();

            return _ConnectionValidator.GetShouldSetupPhysicalPropertiesSide(leftProduct, rightProduct);
        }

        /// <summary>
        /// Runs only when a reconfiguration selection side was stored earlier and the session can
        /// be modified.
        /// </summary>
        private bool IsGainAdjustmentPropertiesSelectionRequired()
        {
            bool shouldShowGainAdjustment = false;
            bool callingFromHearingXplore = Context.Parameters.Has("Reconnect");
            EarSide side = Context.Parameters["ReconfigureSelectionSide"]?.GetValueAs<EarSide>() ?? EarSide.None;

            if (_SessionPropertiesHandler.CanModifySession && side != EarSide.None)
            {
                var leftProduct = Context.Parameters["LeftProduct"]?.GetValueAs<Fuse3.DomainSupport.Interfaces.IProduct>();
                var rightProduct = Context.Parameters["RightProduct"]?.GetValueAs<Fuse3.DomainSupport.Interfaces.IProduct>();
                // Reconnects never show gain adjustment. Otherwise either product needs a
                // non-empty MaxGainList.
                shouldShowGainAdjustment = !callingFromHearingXplore && ((leftProduct?.MaxGainList != null && leftProduct?.MaxGainList?.Count > 0) || (rightProduct?.MaxGainList != null && rightProduct?.MaxGainList?.Count > 0));

                if (shouldShowGainAdjustment)
                {
                    // The side is stored before IsFirstFitOrFittingTypeChanged runs, so it can
                    // remain in the parameters even when this method returns false.
                    Context.Parameters.Add("GainAdjustmentPropertiesSide", side);
                }
            }

            return shouldShowGainAdjustment && IsFirstFitOrFittingTypeChanged();
        }

        /// <summary>
        /// With no fitting type change request present, the result is CanModifySession. When the
        /// request is present, the result depends only on whether the fitting type actually changed
        /// in the session, defaulting to false.
        /// </summary>
        private bool IsFirstFitOrFittingTypeChanged()
        {
            bool shouldShowGainAdjustment = _SessionPropertiesHandler.CanModifySession;

            if (shouldShowGainAdjustment && Context.Parameters.Has("IsChangeFittingTypeRequested"))
            {
                shouldShowGainAdjustment = Context.Parameters["FittingTypeChangedInSession"]?.GetValueAs<bool>() ?? false;
            }

            return shouldShowGainAdjustment;
        }
    }
}
