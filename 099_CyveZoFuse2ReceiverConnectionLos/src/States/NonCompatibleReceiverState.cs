/*
 * Shows the receiver non-compatible view as a state of the receiver-connection-lost flow and waits
 * for an external action. When that action carries a "ReceiversConnected" parameter, the state
 * ends the context's flow first. It then either opens in-situ preparation or activates the fitting
 * session, depending on whether the session has any audiogram. Any other action goes to the base
 * handler, and the state's one declared transition leads unconditionally to
 * ReceiverReconnectSuperState.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Prism.Regions;
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse2.StatemachinePresentation.States;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.ReceiverConnectionLost.States;

public class NonCompatibleReceiverState : BaseViewState<IReceiverConnectionLostContext>
{
    private readonly ISystemStateService                _SystemStateService;
    private readonly IFittingAPISessionPropertiesHandler _SessionHandler;

    public NonCompatibleReceiverState(IReceiverConnectionLostContext       context, ICyveZoLogger logger, IRegionManager regionManager,
        IFittingAPISessionPropertiesHandler sessionHandler, ISystemStateService systemStateService) : base(context, logger, regionManager)
    {
        _SystemStateService = systemStateService;
        _SessionHandler     = sessionHandler;
    }

    /// <summary>
    /// Declares a single transition whose condition always holds, targeting
    /// ReceiverReconnectSuperState.
    /// </summary>
    protected override SortedSet<Transition> BuildTransitions()
    {
        var transitions = new SortedSet<Transition>();
        transitions.Add(new Transition(1)
        {
            Condition = Transition.Always, State = typeof(ReceiverReconnectSuperState)
        });
        return transitions;
    }

    protected override string ViewName() => "ReceiverNonCompatibleView";

    protected override async Task OnExternalActionPerformed(ParameterCollection parameters)
    {
        // A null parameter collection makes this expression null rather than true, so it falls
        // through to the base handler.
        if (parameters?.Has("ReceiversConnected") is true)
        {
            // Termination is awaited before any navigation or session activation starts.
            await Context.RequestTermination();

            if (!_SessionHandler.HasAnyAudiogram)
            {
                RegionManager.NavigateTo("InSituMainPreparationView")
                             .In("ShellContent")
                             .ThenTo("InSituPrepInstrumentView")
                             .In("PreparationRegion");
            }
            else
            {
                await _SystemStateService.ActivateFittingSession();
            }
        }
        else
        {
            await base.OnExternalActionPerformed(parameters);
        }
    }
}
