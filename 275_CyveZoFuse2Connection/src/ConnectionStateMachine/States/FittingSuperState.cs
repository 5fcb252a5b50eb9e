/*
 * Picks the last setup step before the connection completes: compression selection, satisfy
 * verification or DFS calibration, with ConnectionCompletedState as the Always fallback. On
 * activation it caches the TechnologyLevelChangedFromFitting flag from Context.Parameters. When
 * that flag is true, the first three conditions all return false and only the fallback holds. A
 * condition that holds writes the side it found into the parameters for its target state. The
 * patient's age from the session handler limits compression selection to adults.
 */
using System.Threading.Tasks;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse3.Domain.Interfaces;
using DRANOZA.Fitting.Preferences;
using CyveZo.XPlatform.Common;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.XPlatform.HardwareExtensions;
using CyveZo.Fuse3.Shared.Common;
using System;

namespace CyveZo.Fuse2.Connection.ConnectionStateMachine.States
{
    [Milestone(110)]
    public class FittingSuperState : FuseState<IConnectionContext>
    {
        private IFittingAPISessionPropertiesHandler                    _SessionHandler;
        private IFittingAPIConnectionValidation                        _ConnectionValidator;
        private IFittingAPIConnectionHandler                            _ConnectionHandler;
        private IFittingAPISatisfyHandler                                _SatisfyHandler;
        private IPreferenceService                                        _PreferenceService;
        /// <summary>
        /// Set on each activation and read by the first three transition conditions.
        /// </summary>
        private bool                                                    _IsTechnologyLevelChangedFromFitting;
        
        public FittingSuperState(IConnectionContext context,
            ICyveZoLogger logger,
            IFittingAPIConnectionValidation connectionValidator,
            IFittingAPISatisfyHandler satisfyHandler,
            IPreferenceService preferenceService,
            IFittingAPISessionPropertiesHandler sessionHandler,
            IFittingAPIConnectionHandler connectionHandler)
         :base(context, logger)
        {
            _ConnectionValidator      = connectionValidator;
            _SatisfyHandler = satisfyHandler;
            _SessionHandler = sessionHandler;
            _PreferenceService = preferenceService;
            _ConnectionHandler = connectionHandler;
        }

        protected override System.Collections.Generic.SortedSet<Transition> BuildTransitions()
        {
            return new System.Collections.Generic.SortedSet<Transition>()
            {
                  new Transition(1)
                  {
                      Condition = IsMultipleCompressionModesAvailable,
                      State = typeof(CompressionSelectionState),
                      ShouldReEvaluationCondition = false,
                      TrailLog = "Select compression mode"
                  },
                  new Transition(2)
                  {
                      AsyncCondition = ShouldVerifySatisfy,
                      State = typeof(SatisfyVerificationState),
                      ShouldReEvaluationCondition = false,
                      TrailLog = "Verify satisfy"
                  },
                  new Transition(3)
                  {
                      Condition = ShouldCalibrate,
                      State = typeof(DFSCalibrationState),
                      ShouldReEvaluationCondition = false,
                      TrailLog = "Prompt for DFS calibration"
                  },
                  new Transition(4)
                  {
                      Condition = Transition.Always,
                      State = typeof(ConnectionCompletedState),
                      TrailLog = "Connection Completed"
                  }
            };
        }

        protected override Task HandleStateActivation()
        {
            // A null Parameters or a missing key gives false. The value is read as a bool only
            // when the key is present.
            _IsTechnologyLevelChangedFromFitting = Context.Parameters != null && Context.Parameters.Has("TechnologyLevelChangedFromFitting") && Context.Parameters["TechnologyLevelChangedFromFitting"].GetValueAs<bool>();
            return PerformCurrentActiveTransition();
        }
        
        private bool IsMultipleCompressionModesAvailable()
        {
            if (_IsTechnologyLevelChangedFromFitting)
            {
                return false;
            }
            var selectCompression = false;
            // Compression selection is never offered when InitializeFittingFromSessionSide is
            // present.
            if (!Context.Parameters.Has("InitializeFittingFromSessionSide")) 
            {
                // A missing calibration parameter becomes null through the null-conditional, and
                // that null is passed on to the validator.
                var leftCalibration = Context.Parameters["LeftDeviceCalibration"]?.GetValueAs<IDeviceCalibration>();
                var rightCalibration = Context.Parameters["RightDeviceCalibration"]?.GetValueAs<IDeviceCalibration>();
                var compressionSelectionSide = _ConnectionValidator.GetCompressionSelectionAvailableSide(leftCalibration, rightCalibration);

                selectCompression = compressionSelectionSide != EarSide.None;
                // Both a non-None side and an adult patient are required. Selectable compression
                // for a patient who is not an adult gives false, and CompressionSelectionSide is
                // not written.
                selectCompression = selectCompression && IsPatientAdult();
                if (selectCompression)
                {
                    Context.Parameters.Add("CompressionSelectionSide", compressionSelectionSide);
                }
            }
            return selectCompression;
        }

        private async Task<bool> ShouldVerifySatisfy()
        {
            if (_IsTechnologyLevelChangedFromFitting)
            {
                return false;
            }

            var satisfySide = _SatisfyHandler.GetSatisfyEnabledSide();
            var requestVerification = false;
            
            // With no satisfy-enabled side, no completion check runs and verification is not
            // requested. Otherwise the check runs first, and the decision rests on
            // IsMonauralToBinauralSatisfy afterwards.
            if (satisfySide != EarSide.None)
            {
                await _SatisfyHandler.SatisfyCompletionCheck(satisfySide);
                requestVerification = _SatisfyHandler.IsMonauralToBinauralSatisfy();
            }

            if (requestVerification)
            {
                // SatisfyEnabledSide is written only when verification is requested, for
                // SatisfyVerificationState to read.
                Context.Parameters.Add("SatisfyEnabledSide", satisfySide);
            }

            return requestVerification;
        }

        private bool ShouldCalibrate()
        {
            if (_IsTechnologyLevelChangedFromFitting)
            {
                return false;
            }
            // Calibration is prompted whenever the connection handler reports a connection and the
            // technology level was not changed from fitting.
            return _ConnectionHandler.IsConnected;
        }

        private bool IsReceiverTypeChanged(IDeviceInformation deviceInformation)
        {
            var receiverTypeChanged = false;

            if (deviceInformation != null)
            {
                // Any ConnectedSide other than Left reads the right-side key.
                var initialReceiverParameterName = deviceInformation.ConnectedSide == EarSide.Left ? "LeftInitialReceiverData" : "RightInitialReceiverData";
                ReceiverData currentReceiverData = deviceInformation.ReceiverData?.CurrentReceiverData;
                ReceiverData oldReceiverData = Context.Parameters[initialReceiverParameterName]?.GetValueAs<ReceiverData>();

                if (oldReceiverData != null)
                {
                    // Without stored initial data, the result is false. When the current receiver
                    // data is null, the comparison is against null, so a change is reported unless
                    // the stored type also compares equal to null.
                    receiverTypeChanged = !(oldReceiverData.ReceiverType == currentReceiverData?.ReceiverType);
                }
            }

            return receiverTypeChanged;
        }
        
        private bool IsReceiverPowerLevelChanged(IDeviceInformation deviceInformation)
        {
            var receiverTypeChanged = false;

            if (deviceInformation != null)
            {

                var initialReceiverParameterName = deviceInformation.ConnectedSide == EarSide.Left ? "LeftInitialReceiverData" : "RightInitialReceiverData";
                ReceiverData currentReceiverData = deviceInformation.ReceiverData?.CurrentReceiverData;
                ReceiverData oldReceiverData = Context.Parameters[initialReceiverParameterName]?.GetValueAs<ReceiverData>();

                if (oldReceiverData != null)
                {
                    // Follows the same steps as IsReceiverTypeChanged, but compares PowerLevel
                    // instead of ReceiverType.
                    receiverTypeChanged = !(oldReceiverData.PowerLevel == currentReceiverData?.PowerLevel);
                }
            }

            return receiverTypeChanged;
        }

        private bool IsPatientAdult()
        {
            var patientIsAdult = false;
            IPatient fittedPatient = _SessionHandler?.Patient;

            if (fittedPatient != null)
            {
                // figure out how old the patient is.
                int years = 0;
                Int16 months = 0;
                // The out values for years and months are discarded. A null result from the age
                // calculation counts as adult through GetValueOrDefault(true), while a missing
                // patient counts as not adult.
                patientIsAdult = fittedPatient.GetPatientAgeInYearsAndMonths(out years, out months).GetValueOrDefault(true);
            }

            return patientIsAdult;
        }
    }
}
