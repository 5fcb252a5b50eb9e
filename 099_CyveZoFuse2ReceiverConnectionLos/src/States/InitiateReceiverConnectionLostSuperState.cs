/*
 * Entry state of the receiver-connection-lost flow: on activation it shows the connection-lost
 * main view and then takes its single transition to ReceiverReconnectSuperState. The region for
 * the view depends on whether the session handler reports a TA session.
 */
using Prism.Regions;

using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;

namespace CyveZo.Fuse2.ReceiverConnectionLost.States;

[Milestone(0)]
public class InitiateReceiverConnectionLostSuperState : FuseState<IReceiverConnectionLostContext>
{
    #region - - - - - - Constructors - - - - - -

    public InitiateReceiverConnectionLostSuperState(IReceiverConnectionLostContext context, ICyveZoLogger logger,
                                                    IRegionManager regionManager, IFittingAPISessionPropertiesHandler sessionHandler) : base(context, logger)
    {
        _RegionManager = regionManager;
        _SessionHandler = sessionHandler;
    }

    #endregion - - - - - - - Constructors - - - - - -

    #region - - - - - - Methods - - - - - -

    protected override SortedSet<Transition> BuildTransitions() => new()
    {
        new Transition(1)
        {
            Condition = Transition.Always,
            State = typeof(ReceiverReconnectSuperState),
            TrailLog="Transition to Receiver Evaluation SuperState"
        }
    };

    protected override async Task HandleStateActivation()
    {
        await base.HandleStateActivation().ConfigureAwait(false);

        // Navigation comes after the base activation and before the transition runs, so the view
        // has already been requested by the time control moves to the reconnect super state.
        _RegionManager.NavigateTo("ReceiverConnectionLostMainView").In(GetRegionName());

        await base.PerformCurrentActiveTransition().ConfigureAwait(false);
    }

    string GetRegionName()
    {
        // ?? binds tighter than ?:, so a null handler counts as no session. Null or false gives
        // ShellContent, and true gives MainSystemContent.
        return _SessionHandler?.IsTAInSession ?? false ? "MainSystemContent" : "ShellContent";
    }

    #endregion - - - - - - - Methods - - - - - -

    #region - - - - - - Fields - - - - - -

    IRegionManager _RegionManager;
    IFittingAPISessionPropertiesHandler _SessionHandler;

    #endregion - - - - - - - Fields - - - - - -
}
