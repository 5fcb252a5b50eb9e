/*
 * Chooses the next step of the connection flow once the detected devices have passed evaluation:
 * connect instruments that still need it, go to the connection-failed state, or move on to
 * technology level selection. Activation only runs the base class's PerformCurrentActiveTransition
 * over the transitions built here. The connect check combines the detected and connected sides
 * from the connection handler with an optional simulated side, and records the side to connect in
 * the shared Context.Parameters. The failure check just tests whether a ConnectionFailed parameter
 * is present.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StatemachinePresentation.ViewModels;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.XPlatform.Common;
using Task = System.Threading.Tasks.Task;
using CyveZo.Fuse3.Configuration.Interfaces;

namespace CyveZo.Fuse2.Connection.ConnectionStateMachine.States;

[Milestone(40)]
public class ConnectionHandlingSuperState : FuseState<IConnectionContext>
{
    private IFittingAPIConnectionHandler _ConnectionHandler;
    private readonly List<DeviceError> _ExemptWirelessErrors;

    public ConnectionHandlingSuperState(IConnectionContext context, ICyveZoLogger logger, IFittingAPIConnectionHandler connectionHandler) : base(context, logger)
    {
        _ExemptWirelessErrors = new List<DeviceError>
        {
            DeviceError.NotSupportedEarbudMode,
            DeviceError.RemParameterViolationError,
            DeviceError.RemRunningStoredComputationsError
        };
        _ConnectionHandler = connectionHandler;
    }

    protected override SortedSet<Transition> BuildTransitions()
    {
        return new SortedSet<Transition>
        {
            new(1)
            {
                // When this condition returns true it has also written ConnectSide into
                // Context.Parameters, so evaluating it changes the shared context as well as
                // choosing the state.
                Condition = ShouldConnectHearingInstruments, State = typeof(ConnectHearingInstrumentsState), TrailLog = "Connect devices"
            },
            new(2)
            {
                Condition = IsConnectionFailed, State = typeof(ConnectionFailedState), TrailLog = "Connection failed"
            },
            new(3)
            {
                Condition = Transition.Always, State = typeof(TechnologyLevelSuperState), TrailLog = "Technology level selection"
            }
        };
    }

    protected override async Task HandleStateActivation()
    {
        await PerformCurrentActiveTransition();
    }

    private bool ShouldConnectHearingInstruments()
    {
        var detectedSide = _ConnectionHandler.DetectedSide;
        var connectedSide = _ConnectionHandler.ConnectedSide;
        // A null lookup for SimulateSide falls back to EarSide.None.
        var simulateSide = Context.Parameters["SimulateSide"]?.GetValueAs<EarSide>() ?? EarSide.None;
        // The side to connect comes from the detected side, with the connected and simulated sides
        // passed to ReturnExcluding.
        var connectSide = detectedSide.ReturnExcluding(connectedSide, simulateSide);
        // ConnectSide is written only when some side remains, so this method never stores
        // EarSide.None under that name.
        if (connectSide != EarSide.None) Context.Parameters.Add("ConnectSide", connectSide);
        return connectSide != EarSide.None;
    }

    private bool IsConnectionFailed()
    {
        return Context.Parameters.Has("ConnectionFailed");
    }
}
