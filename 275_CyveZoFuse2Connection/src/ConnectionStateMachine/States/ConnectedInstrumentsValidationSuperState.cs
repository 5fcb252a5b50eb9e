/*
 * Decides where the connection flow goes after the instruments are connected. It checks for
 * unpaired accessories, mismatched device options, mismatched programs and a completed satisfy
 * step, and uses firmware update as the fallback next state. On activation it only runs the base
 * state's current transition. A condition that holds stores the side it found in
 * Context.Parameters under a fixed key, so the target state can read it. Serial numbers fitted by
 * the host are compared with those of the session to qualify the accessory and satisfy checks.
 */
using System.Threading.Tasks;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.XPlatform.Common;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using System.Collections.Generic;
using System;

namespace CyveZo.Fuse2.Connection.ConnectionStateMachine.States
{
    [Milestone(90)]
    public class ConnectedInstrumentsValidationSuperState : FuseState<IConnectionContext>
    {
        private const int MinimumPoints = 2;
        private IFittingAPIConnectionValidation _ConnectionValidator;
        private IFittingAPIConnectionHandler _ConnectionHandler;
        private IFittingAPISessionPropertiesHandler _SessionHandler;
        private IFittingAPISatisfyHandler _SatisfyHandler;
        private IFittingAPIHostHandler _HostHandler;
                                     
        public ConnectedInstrumentsValidationSuperState(IConnectionContext context,
            ICyveZoLogger logger,
            IFittingAPIConnectionValidation connectionValidator,
            IFittingAPIConnectionHandler connectionHandler,
            IFittingAPISessionPropertiesHandler sessionHandler,
            IFittingAPISatisfyHandler satisfyHandler,
            IFittingAPIHostHandler hostHandler)
            : base(context, logger)
        {
            _ConnectionValidator = connectionValidator;
            _ConnectionHandler = connectionHandler;
            _SessionHandler = sessionHandler;
            _SatisfyHandler = satisfyHandler;
            _HostHandler = hostHandler;
        }

        protected override SortedSet<Transition> BuildTransitions()
        {
            // There are five numbered transitions. The last one's condition is Transition.Always,
            // so it holds in every case and makes FirmwareUpdateSuperState the fallback target.
            var transitions = new SortedSet<Transition>
            {
                new Transition(1)
                {
                    Condition = AreAnyAccessoriesUnpaired,
                    State = typeof(PairedAccessoriesMismatchState),
                    TrailLog = "Some accessories are unpaired"
                },            
                new Transition(2)
                {
                    Condition = AreDeviceOptionsMismatched,
                    State = typeof(DeviceOptionsMismatchState),
                    TrailLog = "Some devices are supported but not available on the device"
                },            
                new Transition(3)
                {
                    Condition = AreProgramsMismatched,
                    State = typeof(ProgramsMismatchState),
                    TrailLog = "Some programs are mismatched"
                },            
                new Transition(4)
                {
                    AsyncCondition = IsSatifyCompleted,
                    State = typeof(SatisfyCompletedWarningState),
                    TrailLog = "Satisfy is completed"
                },
                new Transition(5)
                {
                    Condition = Transition.Always,
                    State = typeof(FirmwareUpdateSuperState),
                    TrailLog = "Firmware Update"
                }
            };

            return transitions; 
        }
                
        protected override Task HandleStateActivation()
        {
            return PerformCurrentActiveTransition();
        }   
        
        private bool AreAnyAccessoriesUnpaired()
        {
            // Unpaired accessories are ignored when the session is binaural and both sides carry
            // the serial numbers the host fitted. For example, unpaired accessories in a binaural
            // session with matching serials give false.
            return _ConnectionValidator.IsAnyAccessoriesUnpaired() && !IsBinauralSameDevices();
        }
        
        private bool IsBinauralSameDevices()
        {
            // Each side is checked on its own, so one mismatched side is enough to make this
            // false.
            return _SessionHandler.IsBinaural && !AreSerialNumbersMismatch(EarSide.Left) && !AreSerialNumbersMismatch(EarSide.Right);
        }

        private bool AreDeviceOptionsMismatched()
        {
            var deviceOptionsMismatched = false;

            var deviceOptionsMismatchSide = _ConnectionValidator.GetMismatchedTelDAIOptionsSide();
            // EarSide.None is the only value that means no mismatch. Any other side is stored
            // under DeviceOptionsMismatchSide for DeviceOptionsMismatchState.
            deviceOptionsMismatched = deviceOptionsMismatchSide != EarSide.None;

            if (deviceOptionsMismatched)
            {
                Context.Parameters.Add("DeviceOptionsMismatchSide", deviceOptionsMismatchSide);
            }

            return deviceOptionsMismatched;
        }

        private bool AreProgramsMismatched()
        {
            // A null ProgramMismatchState, or one whose ShowMessage is false, yields false.
            return _SessionHandler.ProgramMismatchState?.ShowMessage ?? false;
        }

        /// <summary>
        /// For a monaural side, compares the host's fitted serial number with the session's. For
        /// any other side it recurses into Left and Right and is true only when both mismatch: Left
        /// mismatched and Right matching gives false.
        /// </summary>
        private bool AreSerialNumbersMismatch(EarSide side)
        {
            if (side.IsMonaural())
            {
                var fittedSerialNumber = _HostHandler.GetFittedSerialNumber(side);
                var sessionSerialNumber = _SessionHandler.GetSerialNumber(side);
                return fittedSerialNumber != sessionSerialNumber;
            }
            else
            {
                return AreSerialNumbersMismatch(EarSide.Left) && AreSerialNumbersMismatch(EarSide.Right);
            }
        }

        private async Task<bool> IsSatifyCompleted()
        {
            // A missing "ConnectSide" parameter falls back to EarSide.None, which is then passed to
            // the completion check as is.
            var side = Context.Parameters["ConnectSide"]?.GetValueAs<EarSide>() ?? EarSide.None;

            // The completion check runs only while the handler has no completed side yet. A side
            // recorded on an earlier evaluation is reused without a new check.
            if (_SatisfyHandler.SatisfyCompletedSide == EarSide.None) {
                await _SatisfyHandler.SatisfyCompletionCheck(side);
            }
            var satisfyCompleted = _SatisfyHandler.SatisfyCompletedSide != EarSide.None;
            // A completed side whose host and session serial numbers differ is rejected, and the
            // condition returns false.
            if (satisfyCompleted && AreSerialNumbersMismatch(_SatisfyHandler.SatisfyCompletedSide))
            {
                satisfyCompleted = false;
            }

            if (satisfyCompleted)
            {
                // Only an accepted completion writes SatisfyCompletedSide, for
                // SatisfyCompletedWarningState to read.
                Context.Parameters.Add("SatisfyCompletedSide", _SatisfyHandler.SatisfyCompletedSide);
            }

            return satisfyCompleted;
        }
    }
}
