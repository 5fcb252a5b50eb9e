/*
 * Drives device selection. Transition 1 always enters DeviceSelectionState. Transitions 2 to 5
 * route on keys left in the context parameters, either to the error, timeout and missing-device
 * states or, on cancellation, to CleanupSuperState. Transition 6 always continues to
 * SessionSuperState. Each check tests only whether a key is present, so any stored value, even
 * false, counts as set.
 */
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CyveZo.Fuse3.TeleAudiology.TeleAudiologyStateMachine.States
{
    /// <summary>
    /// Milestone 60 follows WebBrowserSuperState (50), whose last transition leads here, and comes
    /// before SessionSuperState (70).
    /// </summary>
    [Milestone(60)]
    public class DevicesSuperState : FuseState<ITeleAudiologyContext>
    {
        public DevicesSuperState(ITeleAudiologyContext context, ICyveZoLogger logger)
            : base(context, logger)
        { }


        protected override SortedSet<Transition> BuildTransitions()
        {
            return new SortedSet<Transition>()
            {
                new Transition(1)
                {
                    // The transitions are numbered 1 to 6. Cancellation (4) leads to
                    // CleanupSuperState, whereas error (2), timeout (3) and missing (5) each lead
                    // to their own device selection state.
                    Condition = Transition.Always,
                    State = typeof(DeviceSelectionState),
                    TrailLog = $"Get Devices"
                },
                new Transition(2)
                {
                    Condition = () => IsSelectDeviceError(),
                    State = typeof(DeviceSelectionFailedState),
                    TrailLog = $"Get Devices Error"
                },
                new Transition(3)
                {
                    Condition = () => IsSelectDeviceTimeout(),
                    State = typeof(DeviceSelectionTimeoutState),
                    TrailLog = $"Get Devices Time Out"
                },
                new Transition(4)
                {
                    Condition = () => IsSelectDeviceCancelled(),
                    State = typeof(CleanupSuperState),
                    TrailLog = $"Get Devices Canceled"
                },
                new Transition(5)
                {
                    Condition = () => IsDeviceMissing(),
                    State = typeof(DeviceSelectionMissingState),
                    TrailLog = $"Get Devices Missing"
                },
                new Transition(6)
                {
                    Condition = Transition.Always,
                    State = typeof(SessionSuperState),
                    TrailLog = $"Begin Session"
                }
            };
        }

        protected override async Task HandleStateActivation()
        {
            await base.HandleStateActivation().ConfigureAwait(false);

            await PerformCurrentActiveTransition().ConfigureAwait(false);
        }

        private bool IsSelectDeviceError() => Context.Parameters.Has("SelectDeviceError");

        private bool IsSelectDeviceTimeout() => Context.Parameters.Has("SelectDeviceTimeout");

        /// <summary>
        /// The key names differ in form: this one is IsSelectDeviceCancelled, while the error and
        /// timeout keys are SelectDeviceError and SelectDeviceTimeout with no Is prefix.
        /// </summary>
        private bool IsSelectDeviceCancelled() => Context.Parameters.Has("IsSelectDeviceCancelled");

        /// <summary>
        /// True if either device kind is missing. Example: only IsAudioDeviceMissing is present, so
        /// the first Has is false, the second is true, and the result is true; both keys present
        /// gives the same result.
        /// </summary>
        private bool IsDeviceMissing() => Context.Parameters.Has("IsVideoDeviceMissing") || Context.Parameters.Has("IsAudioDeviceMissing");
    }
}
