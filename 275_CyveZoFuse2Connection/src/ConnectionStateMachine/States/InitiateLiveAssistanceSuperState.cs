/*
 * Runs the opening steps of a live assistance connection as a state in the connection state
 * machine. On activation it runs the base activation and then performs the current active
 * transition. The transitions are numbered 1 to 4 and kept in that order: verify the pre-Weblink
 * communication device, go to the missing-device state, initialize Weblink, and detect devices.
 * The first two depend on conditions; transitions 3 and 4 always apply.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Prism.Regions;
using CyveZo.Fuse2.Connection.Common;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Logging.Interfaces;

namespace CyveZo.Fuse2.Connection.ConnectionStateMachine.States;

/// <summary>
/// InitiateLiveAssistanceSuperState handles the logic for initiating a live assistance connection in a state machine.
/// </summary>
public class InitiateLiveAssistanceSuperState(IConnectionContext context, ICyveZoLogger logger, IRegionManager regionManager,
    IFittingAPIConnectionHandler connectionHandler) : FuseState<IConnectionContext>(context, logger)
{
    private readonly IRegionManager _RegionManager = regionManager;
    private readonly IFittingAPIConnectionHandler _ConnectionHandler = connectionHandler;
    /// <summary>
    /// Guards NavigateToMainConnectionView so that navigation happens at most once for each
    /// instance of this state.
    /// </summary>
    private bool _IsMainViewNavigated = false;

    /// <summary>
    /// Builds the transitions that can be taken from the InitiateLiveAssistanceSuperState.
    /// </summary>
    protected override SortedSet<Transition> BuildTransitions()
    {
        return new SortedSet<Transition>
        {
            new Transition(1)
            {
                // Conditions are method groups, so they read the live connection state and
                // parameters when evaluated, not when the set is built.
                Condition = ShouldVerifyCommunicationDevice,
                State = typeof(VerifyPreWeblinkCommunicationDeviceState),
                TrailLog = "Verify pre-Weblink Communication Device"
            },
            new Transition(2)
            {
                Condition = IsCommunicationDeviceMissing,
                State = typeof(MissingPreWeblinkCommunicationDeviceState),
                TrailLog = "Missing pre-Weblink Communication device"
            },
            new Transition(3)
            {
                Condition = Transition.Always,
                State = typeof(WeblinkInitializationState),
                TrailLog = "Initialize weblink"
            },

            new Transition(4)
            {
                Condition = Transition.Always,
                State = typeof(DeviceDetectionSuperState),
                TrailLog = "Detect Devices"
            },
        };
    }
    protected override async Task HandleStateActivation()
    {
        await base.HandleStateActivation().ConfigureAwait(false);
        // Awaited only after base activation completes, so the two steps never overlap.
        await PerformCurrentActiveTransition().ConfigureAwait(false);
    }
    private void NavigateToMainConnectionView()
    {
        if (!_IsMainViewNavigated)
        {
            var isSessionDocked = Context.Parameters[ConnectionParameter.IsSessionDocked].GetValueAs<bool>();
            // For example, when IsSessionDocked is true the view opens in MainSystemContent; when
            // false it opens in ShellContent.
            var regionName = isSessionDocked ? "MainSystemContent" : "ShellContent";
            _RegionManager.NavigateTo("MainConnectionView").In(regionName);
            // Set after navigating, so any later call skips the navigation.
            _IsMainViewNavigated = true;
        }
    }

    private bool ShouldVerifyCommunicationDevice()
    {
        // True whenever the handler reports no connection, which makes transition 1 apply.
        return !_ConnectionHandler.IsConnected;
    }

    private bool IsCommunicationDeviceMissing()
    {
        // Only checks that the key exists; the value is ignored.
        return Context.Parameters.Has(ConnectionParameter.CommunicationDeviceNotAvailable);
    }
}
