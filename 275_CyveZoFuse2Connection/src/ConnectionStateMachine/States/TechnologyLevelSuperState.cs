/*
 * Picks the route after connection handling: technology level selection when any connected device
 * is a flex device, session initialization when a technology level change from fitting has been
 * flagged, and client data evaluation otherwise. Activation only runs the base class's
 * PerformCurrentActiveTransition over these transitions. The flex check asks the connection
 * handler directly, while the session check reads a boolean flag from the shared
 * Context.Parameters.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StatemachinePresentation.ViewModels;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse3.Configuration.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using Transition = CyveZo.Fuse2.StateMachineCore.Transition;
using Task = System.Threading.Tasks.Task;
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;

namespace CyveZo.Fuse2.Connection.ConnectionStateMachine.States;

[Milestone(45)]
public class TechnologyLevelSuperState : FuseState<IConnectionContext>
{
    private readonly IFittingAPIConnectionHandler _ConnectionHandler;
    private readonly IConfigMan _ConfigMan;
    private readonly IFittingAPISessionPropertiesHandler _SessionPropertiesHandler;

    public TechnologyLevelSuperState(IConnectionContext context, ICyveZoLogger logger,
        IFittingAPIConnectionHandler connectionHandler, IConfigMan configMan,
        IFittingAPISessionPropertiesHandler sessionPropertiesHandler) : base(context, logger)
    {
        _ConnectionHandler = connectionHandler;
        _ConfigMan = configMan;
        _SessionPropertiesHandler = sessionPropertiesHandler;
    }

    protected override SortedSet<Transition> BuildTransitions()
    {
        return new SortedSet<Transition>
        {
            new(1)
            {
                // The flex-device check depends only on the connection handler and reads nothing
                // from Context.Parameters.
                Condition = IsAnyFlexDevice, State = typeof(TechnologyLevelState), TrailLog = "Technology level selection"
            },
            new(2)
            {
                Condition = ShouldInitializeFittingFromSession, State = typeof(SessionInitializationSuperState), TrailLog = "Read from session"
            },
            new(3)
            {
                Condition = Transition.Always, State = typeof(ClientDataEvaluationSuperState), TrailLog = "Going to Device Setup SuperState"
            }
        };
    }
    
    protected override async Task HandleStateActivation()
    {
        await PerformCurrentActiveTransition();
    }

    private bool IsAnyFlexDevice()
    {
        return _ConnectionHandler.IsAnyConnectedFlexDevice();
    }

    private bool ShouldInitializeFittingFromSession()
    {
        // Evaluation short-circuits, so the flag is read only when Parameters is not null and
        // holds the key; a missing key or a stored false both give false.
        var technologyLevelChangedFromFitting = Context.Parameters != null &&
                                                Context.Parameters.Has("TechnologyLevelChangedFromFitting") &&
                                                Context.Parameters["TechnologyLevelChangedFromFitting"]
                                                    .GetValueAs<bool>();

        return technologyLevelChangedFromFitting;
    }
}
