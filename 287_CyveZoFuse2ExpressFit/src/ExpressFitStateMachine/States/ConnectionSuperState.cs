/*
 * Runs the connection stage of the express fit flow. On start it drops any fitting already loaded
 * for both ears. It then either uses up the auto-fit flag or clears the product and side
 * parameters left from an earlier run. The transitions run from wireless device detection through
 * version, binaural and legacy checks, the connection attempt, and the failure, DFU, firmware and
 * PIN checks, ending in FittingSuperState. Most condition methods also write the side or reason
 * they found into Context.Parameters when their check is true, so the target state can read it.
 */
using Prism.Ioc;
using Prism.Regions;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse2.StatemachinePresentation.ViewModels;
using CyveZo.Fuse3.Domain.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace CyveZo.Fuse2.ExpressFit.ExpressFitStateMachine.States
{
    [Milestone(10)]
    public class ConnectionSuperState : FuseState<IExpressFitContext>
    {
        private const int MinimumPoints = 2;
        private readonly IFittingAPIConnectionHandler _ConnectionHandler;
        private readonly IFittingAPISessionPropertiesHandler _SessionHandler;
        private readonly IFittingAPIConnectionValidation _ConnectionValidator;
        private readonly IFittingAPIFirmwareUpdateHandler _FirmwareUpdateHandler;
        private readonly List<DeviceError> _ExemptWirelessErrors = new()
        {
            DeviceError.BatteryLevelJALLERIXMinReq,
            DeviceError.BatteryLevelJALLERIXMaxReq
        };
        public ConnectionSuperState(IExpressFitContext context, ICyveZoLogger logger, IFittingAPIConnectionHandler connectionHandler,
                                    IFittingAPISessionPropertiesHandler sessionHandler, IFittingAPIFirmwareUpdateHandler firmwareUpdateHandler,
                                    IFittingAPIConnectionValidation connectionValidator) : base(context, logger)
        {
            _SessionHandler = sessionHandler;
            _FirmwareUpdateHandler = firmwareUpdateHandler;
            _ConnectionHandler = connectionHandler;
            _ConnectionValidator = connectionValidator;
        }

        /// <summary>
        /// The base initialization is awaited first. The fitting removal and dummy program clean-up
        /// run only when a valid fitted product exists, and the removal covers both ears.
        /// </summary>
        public async override Task Initialize()
        {
            await base.Initialize().ConfigureAwait(false);


            if (_SessionHandler.HasValidFittedProduct())
            {
                await _SessionHandler.RemoveFittingForSideAsync(EarSide.Both, true, true, true).ConfigureAwait(false);
                _SessionHandler.ClearDummyPrograms();
            }

            // When the auto-fit flag is set, only the flag is removed, so it affects this pass
            // alone and the product and side parameters are kept. Otherwise those parameters are
            // cleared so that detection starts from nothing.
            if (Context.Parameters["IsAutoFitFromConnection"].GetValueAs<bool>())
            {
                Context.Parameters.Remove("IsAutoFitFromConnection");
            }
            else
            {
                ResetStateMachineParameters();
            }
        }

        protected override SortedSet<Transition> BuildTransitions()
        {
            // Each transition gets the next number in the order it is added, starting at zero.
            // When wireless detection is skipped, every later transition moves down by one; for
            // example, the version check gets 0 instead of 1.
            var order = 0;
            var sortedSet = new SortedSet<Transition>();

            // Select wireless communication interface
            if (!Context.Parameters["IsAutoFitFromConnection"].GetValueAs<bool>())
            {
                // Wireless detection is left out when the auto-fit flag is set. The flow then goes
                // straight to the checks that read the product parameters kept by Initialize.
                sortedSet.Add(new Transition(order++)
                {
                    Condition = Transition.Always,
                    State = typeof(DeviceDetectionWirelessState),
                    TrailLog = "Wireless communication interface selected"
                });
            }

            // The lambda negates the support check, so this condition holds when some side reports
            // an unsupported major version. That side has already been stored for the target
            // state.
            sortedSet.Add(new Transition(order++)
            {
                Condition = () => { return !IsDetectedDeviceMajorVersionSupported(); },
                State = typeof(DetectedDeviceMajorVersionNotSupportedState),
                TrailLog = "Verify JALLERIX support for major device version"
            });

            sortedSet.Add(new Transition(order++)
            {
                Condition = IsBinauralMismatch,
                State = typeof(BinauralMismatchState),
                TrailLog = "Binaural mismatch"
            });

            sortedSet.Add(new Transition(order++)
            {
                Condition = IsLegacyDevicesDetected,
                State = typeof(LegacyExpressFitState),
                TrailLog = "Legacy devices detected"
            });

            // Connect hearing instruments
            sortedSet.Add(new Transition(order++)
            {
                Condition = Transition.Always,
                State = typeof(ConnectHearingInstrumentsState),
                TrailLog = "Connect hearing instruments"
            });

            // Comes after the connect transition because it judges the ConnectionResult parameter.
            // If that parameter is missing, the result counts as success.
            sortedSet.Add(new Transition(order++)
            {
                Condition = IsConnectionFailed,
                State = typeof(ConnectionFailedState),
                TrailLog = "Connection failed"
            });

            // A device in DFU mode leads to the same ConnectionFailedState as a failed connection.
            // IsInDFUMode stores a DFU-specific ConnectionResult so that state can tell the two
            // cases apart.
            sortedSet.Add(new Transition(order++)
            {
                Condition = IsInDFUMode,
                State = typeof(ConnectionFailedState),
                TrailLog = "DFU mode"
            });

            sortedSet.Add(new Transition(order++)
            {
                Condition = IsFirmwareMismatched,
                State = typeof(FirmwareUpdateMismatchState),
                TrailLog = "Firmware mismatch"
            });

            sortedSet.Add(new Transition(order++)
            {
                Condition = ShouldValidatePinCode,
                State = typeof(PinCodeValidationState),
                TrailLog = "Validate Pin Code"
            });

            // Always true, so every case that passes the checks above ends in the fitting stage.
            sortedSet.Add(new Transition(order++)
            {
                Condition = Transition.Always,
                State = typeof(FittingSuperState),
                TrailLog = "Transition to FittingSuperState"
            });

            return sortedSet;
        }

        protected override Task HandleStateActivation()
        {
            return PerformCurrentActiveTransition();
        }

        /// <summary>
        /// TakeOnlyThese narrows the parameters to the two product keys. A product that is missing,
        /// null, or has IsLegacy false or null does not count, and one legacy side is enough to
        /// return true.
        /// </summary>
        private bool IsLegacyDevicesDetected()
        {
            return Context.Parameters.TakeOnlyThese(new string[] { "LeftProduct", "RightProduct" }).Any(x => x.GetValueAs<CyveZo.Fuse3.DomainSupport.Interfaces.IProduct>()?.IsLegacy == true);
        }

        private bool IsCommunicationDeviceWireless()
        {
            return _ConnectionHandler.IsCommunicationDeviceWireless;
        }

        /// <summary>
        /// If no DetectedSide parameter exists, the side falls back to EarSide.None.
        /// ValidatePinCodeSide is added only when the validator names a side, and that same
        /// non-None result is the return value.
        /// </summary>
        private bool ShouldValidatePinCode()
        {
            var detectedSide = Context.Parameters["DetectedSide"]?.GetValueAs<EarSide>() ?? EarSide.None;
            var validateSide = _ConnectionValidator.GetValidatePinCodeSide(EarSide.None, detectedSide);

            if (validateSide != EarSide.None)
            {
                Context.Parameters.Add("ValidatePinCodeSide", validateSide);
            }

            return validateSide != EarSide.None;
        }

        /// <summary>
        /// Both products must be present, so a one-sided fit is never a mismatch. The validator
        /// takes the right product first. A result equal to the type's default means the pair can
        /// be fitted together; any other value is stored under BinauralMismatchType.
        /// </summary>
        private bool IsBinauralMismatch()
        {
            var leftProduct = Context.Parameters["LeftProduct"]?.GetValueAs<CyveZo.Fuse3.DomainSupport.Interfaces.IProduct>();
            var rightProduct = Context.Parameters["RightProduct"]?.GetValueAs<CyveZo.Fuse3.DomainSupport.Interfaces.IProduct>();

            var isBinauralMismatch = false;

            if (leftProduct is not null && rightProduct is not null)
            {
                var binauralMismatchType = _ConnectionValidator.CanDevicesBeFitBinaurally(rightProduct, leftProduct);
                isBinauralMismatch = binauralMismatchType != default;

                if (isBinauralMismatch)
                {
                    Context.Parameters.Add("BinauralMismatchType", binauralMismatchType);
                }
            }

            return isBinauralMismatch;
        }

        /// <summary>
        /// EarSide.None from the handler means no connected device is in DFU mode. Otherwise the
        /// side is stored, and ConnectionResult is set to the DFU code for the failure state.
        /// </summary>
        private bool IsInDFUMode()
        {
            var deviceInDFUModeSide = _ConnectionHandler.GetConnectedDeviceInDFUModeSide();
            var deviceInDFUMode = deviceInDFUModeSide != EarSide.None;

            if (deviceInDFUMode)
            {
                Context.Parameters.Add("DeviceInDFUModeSide", deviceInDFUModeSide);
                Context.Parameters.Add("ConnectionResult", CommunicationStatusMessage.DeviceConnectedInDFUMode);
            }

            return deviceInDFUMode;
        }

        /// <summary>
        /// A missing parameter gives Success and so false. For example, a stored
        /// DeviceConnectedInDFUMode differs from Success and gives true.
        /// </summary>
        private bool IsConnectionFailed()
        {
            var connectionResult = Context.Parameters["ConnectionResult"]?.GetValueAs<CommunicationStatusMessage>() ?? CommunicationStatusMessage.Success;
            return connectionResult != CommunicationStatusMessage.Success;
        }

        private bool IsFirmwareMismatched()
        {
            // if not matching -> true
            return !_FirmwareUpdateHandler.IsConnectedDevicesFirmwareMatching();
        }

        /// <summary>
        /// Returns true when the handler reports no unsupported side. Otherwise the offending side
        /// is stored under DetectedDeviceMajorVersionNotSupportedSide before false is returned.
        /// </summary>
        private bool IsDetectedDeviceMajorVersionSupported()
        {
            var detectedDeviceMajorVersionNotSupportedSide = _ConnectionHandler.GetDetectedDeviceMajorVersionNotSupportedSide();
            var detectedDeviceMajorVersionIsSupported = detectedDeviceMajorVersionNotSupportedSide == EarSide.None;

            if (!detectedDeviceMajorVersionIsSupported)
            {
                Context.Parameters.Add("DetectedDeviceMajorVersionNotSupportedSide", detectedDeviceMajorVersionNotSupportedSide);
            }

            return detectedDeviceMajorVersionIsSupported;
        }

        /// <summary>
        /// Clears per-device detection results for both ears and the detected side. The
        /// IsAutoFitFromConnection flag is not touched here.
        /// </summary>
        private void ResetStateMachineParameters()
        {
            Context.Parameters.Remove("LeftProduct");
            Context.Parameters.Remove("LeftDeviceInformation");
            Context.Parameters.Remove("RightProduct");
            Context.Parameters.Remove("RightDeviceInformation");
            Context.Parameters.Remove("DetectedSide");
        }
    }
}
