/*
 * Picks which firmware-update screen comes next by checking half-connection mode, the sides
 * reported by the fitting API handlers and the flags kept in the shared Context.Parameters
 * collection. Two of the transition conditions write side values into Context.Parameters while
 * they run, and the other conditions only read keys, so this state passes its findings to the view
 * states through that collection. HIFirmwareUpdateState, HIFirmwareUpdateSuccessfulState and
 * HIFirmwareUpdateReconnectionFailedState each return here through an Always transition. Keys left
 * from an earlier attempt are cleared at construction, and again on activation when a retry is
 * requested.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.HIFirmwareUpdate.Common;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Logging.Interfaces;
using Prism.Regions;
using CyveZo.XPlatform.Common;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;

namespace CyveZo.Fuse2.HIFirmwareUpdate.States
{
    [Milestone(200)]
    public class HIFirmwareUpdateSuperState : FuseState<IHIFirmwareUpdateContext>
    {
        /// <summary>
        /// Supplies the sides for which a firmware update and a major firmware update are
        /// available.
        /// </summary>
        private readonly IFittingAPIFirmwareUpdateHandler _FirmwareUpdateHandler;

        /// <summary>
        /// Reports which connected side is in DFU mode; it is read before the update check.
        /// </summary>
        private readonly IFittingAPIConnectionHandler _ConnectionHandler;
        /// <summary>
        /// Reports the side that is in DFU mode with no firmware update available for it.
        /// </summary>
        private readonly IFittingAPIConnectionValidation _ConnectionValidator;
        /// <summary>
        /// Null-checked where it is used; a null handler counts as half-connection mode.
        /// </summary>
        private readonly IFittingAPISessionPropertiesHandler _FittingAPISessionPropertiesHandler;

        /// <summary>
        /// Initializes a new instance of the <see cref="HIFirmwareUpdateSuperState" /> class.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="logger">The logger.</param>
        public HIFirmwareUpdateSuperState(IHIFirmwareUpdateContext context, ICyveZoLogger logger, IFittingAPIFirmwareUpdateHandler firmwareUpdateHandler,
            IFittingAPIConnectionHandler connectionHandler,
             IFittingAPIConnectionValidation connectionValidator,
             IFittingAPISessionPropertiesHandler fittingAPISessionPropertiesHandler) : base(context, logger)
        {
            _FirmwareUpdateHandler = firmwareUpdateHandler;
            _ConnectionHandler = connectionHandler;
            _ConnectionValidator = connectionValidator;
            _FittingAPISessionPropertiesHandler = fittingAPISessionPropertiesHandler;
            // Clears twelve flag and side keys from the shared Context.Parameters, so the
            // conditions in this state do not react to values left by a previous run.
            RemoveUnusedParameters();
        }

        protected override SortedSet<Transition> BuildTransitions()
        {

            // Conditions 2 and 3 are asynchronous and add keys to Context.Parameters as a side
            // effect whenever they run; conditions 4 to 7 only test whether keys are present and
            // never read their values.
            var result = new SortedSet<Transition>
            {
                new Transition(1)
                {
                    // Reads no parameter; when the session handler is null, IsHalfConnectionMode
                    // returns true, so this condition holds.
                    Condition = IsHalfConnectionMode,
                    State = typeof(HIFirmwareUpdateHalfConnectionState),
                    TrailLog = "Firmware update skipped due to half connection mode"
                },
                new Transition(2)
                {
                    AsyncCondition = IsFirmwareUpdateUpdateAvailable,
                    State = typeof(HIFirmwareUpdateAvailableState),
                    TrailLog = "Firmware Update Available"
                },
                 new Transition(3)
                {
                    AsyncCondition = IsInDFUModeWithoutUpdate,
                    State = typeof(DeviceDFUModeErrorState),
                    TrailLog = "DFU mode without Firmware Update Available"
                },
                new Transition(4)
                {
                    Condition = IsUpdateFirmwareSelected,
                    State = typeof(HIFirmwareUpdateState),
                    TrailLog = "Update Firmware Selected"
                },
                    new Transition(5)
                {
                    Condition = IsFirmwareUpdateFailedButConnectionSuccessful,
                    State = typeof(HIFirmwareUpdateFailedState),
                                TrailLog = "Firmware update failed and reconnection successful"
                },
                    new Transition(6)
                {
                    Condition = IsReconnectAfterUpdateFailed,
                    State = typeof(HIFirmwareUpdateReconnectionFailedState),
                                TrailLog = "Reconnection failed"
                },
                new Transition(7)
                {
                    Condition = IsFirmwareUpdateSuccessful,
                    State = typeof(HIFirmwareUpdateSuccessfulState),
                                TrailLog = "Firmware update successful and reconnection successful"
                }
            };

            return result;
        }

        protected override Task HandleStateActivation()
        {
            // Runs before the transition so that, on a retry, the flags from the failed attempt
            // are gone before any condition reads them.
            HandleFirmwareUpdateRetryRequestedParameter();
            return base.PerformCurrentActiveTransition();
        }

        private bool IsHalfConnectionMode()
        {
            // True when one side is connected and the other is simulated; the ?? true makes a null
            // handler count as half connection as well.
            return _FittingAPISessionPropertiesHandler?.IsOneSideConnectedOneSideSimulated() ?? true;
        }

        private async Task<bool> IsFirmwareUpdateUpdateAvailable()
        {
            // The DFU side is recorded even when no update turns out to be available, because the
            // return value reflects only the normal update check.
            var deviceInDFUMode = _ConnectionHandler.GetConnectedDeviceInDFUModeSide();
            var checkDeviceInDFUMode = deviceInDFUMode != EarSide.None;
            if (checkDeviceInDFUMode)
            {
                Context.Parameters.Add(HIFirmwareUpdateParameter.DeviceInDFUModeSide, deviceInDFUMode);
            }
            var firmwareUpdateAvailableSide = await _FirmwareUpdateHandler.GetFirmwareUpdateAvailableSide();
            bool isFirmwareUpdateAvailable = firmwareUpdateAvailableSide != EarSide.None;
            if (isFirmwareUpdateAvailable)
            {
                Context.Parameters.Add(HIFirmwareUpdateParameter.FirmwareUpdateAvailableSide, firmwareUpdateAvailableSide);
            }
            // The major update side is stored next to the normal one but does not change the
            // result; for example, Left for the normal side and None for the major side returns
            // true with only FirmwareUpdateAvailableSide added by these two checks.
            var majorFirmwareUpdateAvailableSide = await _FirmwareUpdateHandler.GetMajorFirmwareUpdateAvailableSide();
            bool isMajorFirmwareUpdateAvailable = majorFirmwareUpdateAvailableSide != EarSide.None;
            if (isMajorFirmwareUpdateAvailable)
            {
                Context.Parameters.Add(HIFirmwareUpdateParameter.MajorFirmwareUpdateAvailableSide, majorFirmwareUpdateAvailableSide);
            }
            return isFirmwareUpdateAvailable;
        }
        private async Task<bool> IsInDFUModeWithoutUpdate()
        {
            // When a side is in DFU mode with no update available, that side is recorded both as
            // the DFU side and as the failed side, and its opposite side is recorded as the
            // version-OK side.
            var deviceInDFUModeSide = await _ConnectionValidator.ConnectedDeviceInDFUModeWithoutFirmwareUpdateAvailableSide();
            bool isInDFUModeWithoutUpdate = deviceInDFUModeSide != EarSide.None;
            if (isInDFUModeWithoutUpdate)
            {
                Context.Parameters.Add(HIFirmwareUpdateParameter.DeviceInDFUModeWithoutUpdateSide, deviceInDFUModeSide);
                // Setting the failed side here also makes
                // IsFirmwareUpdateFailedButConnectionSuccessful true afterwards, unless
                // ConnectionFailed is present.
                Context.Parameters.Add(HIFirmwareUpdateParameter.FirmwareUpdateFailedSide, deviceInDFUModeSide);

                // set the ok side to related connection view. 
                Context.Parameters.Add(HIFirmwareUpdateParameter.FirmwareVersionOkSide, deviceInDFUModeSide.ReturnOppositeSide());
            }
            return isInDFUModeWithoutUpdate;
        }

        private bool IsUpdateFirmwareSelected()
        {
            // Presence of the key is enough; its value is not read.
            return Context.Parameters.Has(HIFirmwareUpdateParameter.UpdateFirmware);
        }

        private bool IsReconnectAfterUpdateFailed()
        {
            // A recorded lost-connection side is enough on its own to select the
            // reconnection-failed view.
            return Context.Parameters.Has(HIFirmwareUpdateParameter.LostConnectionSide);
        }

        private bool IsFirmwareUpdateFailed()
        {
            // Used only by IsFirmwareUpdateSuccessful.
            return Context.Parameters.Has(HIFirmwareUpdateParameter.FirmwareUpdateFailedSide);
        }
        private bool IsFirmwareUpdateFailedButConnectionSuccessful()
        {
            // For example, FirmwareUpdateFailedSide set and ConnectionFailed absent gives true;
            // with both keys set it gives false.
            return Context.Parameters.Has(HIFirmwareUpdateParameter.FirmwareUpdateFailedSide)
                && !Context.Parameters.Has(HIFirmwareUpdateParameter.ConnectionFailed);
        }

        private bool IsFirmwareUpdateSuccessful()
        {
            // Worked case: FirmwareUpdateAvailableSide present while
            // ConnectwithoutUpdatingFirmware, FirmwareUpdateFailedSide and ConnectionFailed are
            // all absent gives true; if ConnectwithoutUpdatingFirmware is present, the result
            // stays false whatever else is set.
            bool isFirmwareUpdateSuccessful = false;
            bool isFirmwareUpdateAvailable = Context.Parameters.Has(HIFirmwareUpdateParameter.FirmwareUpdateAvailableSide);
            bool skipFirmwareUpdate = Context.Parameters.Has(HIFirmwareUpdateParameter.ConnectwithoutUpdatingFirmware);

            if (isFirmwareUpdateAvailable && !skipFirmwareUpdate)
            {
                var connectionStatus = !Context.Parameters.Has(HIFirmwareUpdateParameter.ConnectionFailed);
                isFirmwareUpdateSuccessful = !IsFirmwareUpdateFailed() && connectionStatus;
            }
            return isFirmwareUpdateSuccessful;
        }

        private void HandleFirmwareUpdateRetryRequestedParameter()
        {
            // Nothing is reset unless the retry key is present, so a plain reactivation keeps all
            // existing flags.
            if (Context.Parameters.Has(HIFirmwareUpdateParameter.FirmwareUpdateRetryRequested))
            {
                // Remove paramerters
                ResetState();

                // After ResetState, clears the same twelve keys that the constructor clears.
                RemoveUnusedParameters();

                // The retry key itself is removed last, so the next activation does not repeat the
                // reset.
                Context.Parameters.Remove(HIFirmwareUpdateParameter.FirmwareUpdateRetryRequested);
            }
        }

        private void RemoveUnusedParameters()
        {
            // FirmwareUpdateRetryRequested, DeviceInDFUModeSide, MajorFirmwareUpdateAvailableSide
            // and ConnectionSuccess are not among the keys removed; Remove is called for each key
            // without first checking that it exists.
            Context.Parameters.Remove(HIFirmwareUpdateParameter.FirmwareUpdateAvailableSide);
            Context.Parameters.Remove(HIFirmwareUpdateParameter.UpdateFirmware);
            Context.Parameters.Remove(HIFirmwareUpdateParameter.ConnectwithoutUpdatingFirmware);
            Context.Parameters.Remove(HIFirmwareUpdateParameter.FirmwareUpdateSimulate);
            Context.Parameters.Remove(HIFirmwareUpdateParameter.LostConnectionSide);
            Context.Parameters.Remove(HIFirmwareUpdateParameter.Reconnect);
            Context.Parameters.Remove(HIFirmwareUpdateParameter.Simulate);
            Context.Parameters.Remove(HIFirmwareUpdateParameter.FirmwareUpdateFailedSide);
            Context.Parameters.Remove(HIFirmwareUpdateParameter.FirmwareUpdateSkipRequested);
            Context.Parameters.Remove(HIFirmwareUpdateParameter.DeviceInDFUModeWithoutUpdateSide);
            Context.Parameters.Remove(HIFirmwareUpdateParameter.FirmwareVersionOkSide);
            Context.Parameters.Remove(HIFirmwareUpdateParameter.ConnectionFailed);
        }
    }
}
