/*
 * Chooses the firmware step of the connection flow. The choice rests on the action returned by
 * EvaluateFirmwareUpdateAction and on flags other states leave in Context.Parameters, such as
 * UpdateFirmware, ConnectionFailed and FirmwareUpdateFailedSide. A condition that holds writes the
 * sides it found into the parameters for the next state. RemoveUnusedParameters clears every key
 * this state reads or writes, plus some reconnection and simulation keys. It runs when the state
 * is constructed and again on activation when FirmwareUpdateRetryRequested is set.
 * FittingSuperState is the target both when evaluation says to continue to fitting and as the
 * Always fallback.
 */
using System.Threading.Tasks;
using CyveZo.Fuse2.UICommon;
using System;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.XPlatform.Common;
using CyveZo.Fuse2.FittingAPI.Interfaces.Support;

namespace CyveZo.Fuse2.Connection.ConnectionStateMachine.States
{
    [Milestone(100)]
    public class FirmwareUpdateSuperState : FuseState<IConnectionContext>
    {
        private readonly IFittingAPISessionPropertiesHandler                    _FittingAPISessionPropertiesHandler;
        /// <summary>
        /// Has the same interface type as _FittingAPIFirmwareUpdateHandler but is injected
        /// separately. This instance supplies the available-update sides in CreateParameters, while
        /// the other one evaluates the update action.
        /// </summary>
        private readonly IFittingAPIFirmwareUpdateHandler                        _FirmwareUpdateHandler;
        private readonly IFittingAPIConnectionHandler                            _ConnectionHandler;
        private readonly IFittingAPIConnectionValidation                        _ConnectionValidator;
        private readonly IFittingAPIFirmwareUpdateHandler                        _FittingAPIFirmwareUpdateHandler;

        public FirmwareUpdateSuperState(IConnectionContext context,
            ICyveZoLogger logger,
            IFittingAPISessionPropertiesHandler fittingAPISessionPropertiesHandler,
            IFittingAPIFirmwareUpdateHandler firmwareUpdateHandler,
            IFittingAPIConnectionHandler connectionHandler,
            IFittingAPIConnectionValidation connectionValidator,
            IFittingAPIFirmwareUpdateHandler fittingAPIFirmwareUpdateHandler)
         :base(context, logger)
        {
            _FittingAPISessionPropertiesHandler         = fittingAPISessionPropertiesHandler;
            _FirmwareUpdateHandler                      = firmwareUpdateHandler;
            _ConnectionHandler                          = connectionHandler;
            _ConnectionValidator                        = connectionValidator;
            _FittingAPIFirmwareUpdateHandler            = fittingAPIFirmwareUpdateHandler;

            // Clearing here keeps firmware keys left by an earlier pass through the flow from
            // feeding this instance's conditions.
            RemoveUnusedParameters();
        }

        protected override System.Collections.Generic.SortedSet<Transition> BuildTransitions()
        {
            return new System.Collections.Generic.SortedSet<Transition>()
            {
                  new Transition(1)
                  {
                      // This condition, IsInDFUModeWithoutUpdate and IsFirmwareUpdateNeeded each
                      // call EvaluateFirmwareUpdateAction and await it separately.
                      AsyncCondition = IsContinueToFittingSession,
                      ShouldReEvaluationCondition = false, 
                      State = typeof(FittingSuperState),
                      TrailLog = "Firmware update skipped due to half connection mode etc."
                  }, 
                  new Transition(2)
                  {
                      AsyncCondition = IsInDFUModeWithoutUpdate,
                      State = typeof(DeviceDFUModeErrorState),
                      TrailLog = "DFU mode without Firmware Update Available"
                  },
                  new Transition(3)
                  {
                      AsyncCondition = IsFirmwareUpdateNeeded,
                      State = typeof(FirmwareUpdateAvailableState),
                      TrailLog = "Firmware Update Needed"
                  }, 
                  new Transition(4)
                  {
                      Condition = IsUpdateFirmwareSelected,
                      State = typeof(FirmwareUpdateState),
                      TrailLog = "Update Firmware Selected"
                  },          
                  new Transition(5)
                  {
                      Condition = IsFirmwareUpdateFailedButConnectionSuccessful,
                      State = typeof(FirmwareUpdateFailedState),
                      TrailLog = "Firmware update failed and reconnection successful"
                  }, 
                  new Transition(6)
                  {
                      Condition = IsReconnectAfterUpdateFailed,
                      State = typeof(FirmwareUpdateReconnectionFailedState),
                      TrailLog = "Reconnection failed"
                  },
                 
                  new Transition(7)
                  {
                      Condition = IsFirmwareUpdateSuccessful,
                      State = typeof(FirmwareUpdateSuccessfulState),
                      TrailLog = "Firmware update successful and reconnection successful"
                  },
                  new Transition(8)
                  {
                      Condition = Transition.Always,
                      State = typeof(FittingSuperState),
                      TrailLog = "Firmware update done"
                  },
            };
        }

        protected override Task HandleStateActivation()
        {
            // This must run before the transition so that, on a retry, the conditions see the
            // reset state and cleared parameters instead of the previous attempt's outcome.
            HandleFirmwareUpdateRetryRequestedParameter();

            return PerformCurrentActiveTransition();
        }
        
        private async Task<bool> IsContinueToFittingSession()
        {
            var result = await _FittingAPIFirmwareUpdateHandler.EvaluateFirmwareUpdateAction();
            return                                                         result == FirmwareUpdateActionResult.ContinueToFitting;
        }

        private async Task<bool> IsFirmwareUpdateNeeded()
        {
            var isFirmwareUpdateNeeded = false;

            var result = await _FittingAPIFirmwareUpdateHandler.EvaluateFirmwareUpdateAction();
            switch (result)
            {
                // ForceUpdate and AllowUpdate are treated alike. Only in these cases are the DFU,
                // available-update and major-update sides written.
                case FirmwareUpdateActionResult.ForceUpdate:
                case FirmwareUpdateActionResult.AllowUpdate:
                    {
                        isFirmwareUpdateNeeded = true;
                        await CreateParameters();
                        break;
                    }
                default:
                    break;
            }

            return isFirmwareUpdateNeeded;
        }

        private async Task CreateParameters()
        {
            // Each of the three sides is written only when it is not EarSide.None, so an absent
            // key means that side was None.
            var side = _ConnectionHandler.GetConnectedDeviceInDFUModeSide();
            if (side != EarSide.None)
            {
                Context.Parameters.Add("DeviceInDFUModeSide", side);
            }

            var updateSide = await _FirmwareUpdateHandler.GetFirmwareUpdateAvailableSide();
            if (updateSide != EarSide.None)
            {
                Context.Parameters.Add("FirmwareUpdateAvailableSide", updateSide);
            }

            var majorUpdateSide = await _FirmwareUpdateHandler.GetMajorFirmwareUpdateAvailableSide();
            if (majorUpdateSide != EarSide.None)
            {
                Context.Parameters.Add("MajorFirmwareUpdateAvailableSide", majorUpdateSide);
            }
        }

        private async Task<bool> IsInDFUModeWithoutUpdate()
        {
            var result = await _FittingAPIFirmwareUpdateHandler.EvaluateFirmwareUpdateAction();
            var isInDFUModeWithoutUpdate = result == FirmwareUpdateActionResult.DFUModeWithoutUpdateError;
            if (isInDFUModeWithoutUpdate)
            {
                // One side is written under three keys: it counts as in DFU mode without an update
                // and as failed. Its ReturnOppositeSide value is marked as having acceptable
                // firmware. Writing FirmwareUpdateFailedSide here also makes
                // IsFirmwareUpdateFailed true.
                var side = await _ConnectionValidator.ConnectedDeviceInDFUModeWithoutFirmwareUpdateAvailableSide();
                Context.Parameters.Add("DeviceInDFUModeWithoutUpdateSide", side);

                Context.Parameters.Add("FirmwareUpdateFailedSide", side);
                Context.Parameters.Add("FirmwareVersionOkSide", side.ReturnOppositeSide());
            }

            return isInDFUModeWithoutUpdate;
        }

        private bool IsUpdateFirmwareSelected()
        {
            return Context.Parameters.Has("UpdateFirmware");
        }

        private bool IsReconnectAfterUpdateFailed()
        {
            return Context.Parameters.Has("ConnectionFailed");
        }

        private bool IsFirmwareUpdateFailed()
        {
            return Context.Parameters.Has("FirmwareUpdateFailedSide");
        }

        /// <summary>
        /// Separates transitions 5 and 6. A failed side without ConnectionFailed leads to the
        /// failed state. When ConnectionFailed is present this is false, and
        /// IsReconnectAfterUpdateFailed selects the reconnection failure whether or not a failed
        /// side exists.
        /// </summary>
        private bool IsFirmwareUpdateFailedButConnectionSuccessful()
        {
            return Context.Parameters.Has("FirmwareUpdateFailedSide") && !Context.Parameters.Has("ConnectionFailed");
        }
        
        private bool IsFirmwareUpdateSuccessful()
        {
            var firmwareUpdateSuccessful = false;

            // FirmwareUpdateAvailableSide is written only by CreateParameters in this state.
            // Success therefore needs an update to have been offered and not skipped through
            // ConnectwithoutUpdatingFirmware.
            var firmwareUpdatePerformed = Context.Parameters.Has("FirmwareUpdateAvailableSide");
            var firmwareUpdateSkipped = Context.Parameters.Has("ConnectwithoutUpdatingFirmware");
            if (firmwareUpdatePerformed && !firmwareUpdateSkipped)
            {
                var reconnectionSuccessful = !Context.Parameters.Has("ConnectionFailed");
                // The non-short-circuit & evaluates both operands and gives the same value as &&.
                // Example: an available side, no skip, no failed side and no ConnectionFailed
                // yield true. Any failed side yields false.
                firmwareUpdateSuccessful = !IsFirmwareUpdateFailed() & reconnectionSuccessful;
            }

            return firmwareUpdateSuccessful;
        }

        private void HandleFirmwareUpdateRetryRequestedParameter()
        {
            if (Context.Parameters.Has("FirmwareUpdateRetryRequested"))
            {
                // ResetState comes from the base class. The retry flag is removed last, so the
                // next activation does not reset again unless the flag is set anew.
                ResetState();
                RemoveUnusedParameters();
                Context.Parameters.Remove("FirmwareUpdateRetryRequested");
            }
        }

        /// <summary>
        /// Removes every key this state adds or tests, along with other firmware and reconnection
        /// keys. Remove is called for each key in turn.
        /// </summary>
        private void RemoveUnusedParameters()
        {
            // "DeviceInDFUModeSide" and "MajorFirmwareUpdateAvailableSide" are in this list,
            // so they do not survive a retry.
            Context.Parameters.Remove("DeviceInDFUModeSide");
            Context.Parameters.Remove("MajorFirmwareUpdateAvailableSide");
            Context.Parameters.Remove("FirmwareUpdateAvailableSide");
            Context.Parameters.Remove("UpdateFirmware");
            Context.Parameters.Remove("ConnectwithoutUpdatingFirmware");
            Context.Parameters.Remove("FirmwareUpdateSimulate");
            Context.Parameters.Remove("LostConnectionSide");
            Context.Parameters.Remove("Reconnect");
            Context.Parameters.Remove("Simulate");
            Context.Parameters.Remove("FirmwareUpdateFailedSide");
            Context.Parameters.Remove("FirmwareUpdateSkipRequested");
            Context.Parameters.Remove("DeviceInDFUModeWithoutUpdateSide");
            Context.Parameters.Remove("FirmwareVersionOkSide");
            Context.Parameters.Remove("ConnectionFailed");
        }
    }
}
