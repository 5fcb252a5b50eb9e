/*
 * Shows the receiver connection lost view as a state of the connection-lost flow and handles the
 * external action that follows. An action carrying "ReceiversConnected" ends the context's flow.
 * It then either opens in-situ preparation when the session has no audiogram or activates the
 * fitting session. Every other action, including a null collection, goes to the base handler. The
 * state declares one transition that always leads to ReceiverReconnectSuperState.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Prism.Regions;
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse2.StatemachinePresentation.States;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;

namespace CyveZo.Fuse2.ReceiverConnectionLost.States;

public class ReceiverLostConnectionState : BaseViewState<IReceiverConnectionLostContext>
{
    private readonly IFittingAPISessionPropertiesHandler _SessionHandler;
    private readonly ISystemStateService                _SystemStateService;

    /// <summary>
    /// Takes the system state service before the session handler, the reverse of
    /// NonCompatibleReceiverState's parameter order.
    /// </summary>
    public ReceiverLostConnectionState(
        IReceiverConnectionLostContext context,
        ICyveZoLogger                  logger,
        IRegionManager                  regionManager,
        ISystemStateService             systemStateService,
        IFittingAPISessionPropertiesHandler sessionHandler) :
        base(context, logger, regionManager)
    {
        _SystemStateService = systemStateService;
        _SessionHandler     = sessionHandler;
    }

    protected override SortedSet<Transition> BuildTransitions()
    {
        var transitions = new SortedSet<Transition>();
        transitions.Add(new Transition(1)
        {
            Condition = Transition.Always, State = typeof(ReceiverReconnectSuperState)
        });
        return transitions;
    }

    protected override string ViewName() => "ReceiverConnectionLostView";

    protected override async Task OnExternalActionPerformed(ParameterCollection parameters)
    {
        // The null-conditional call yields null for a null collection, and only an exact true
        // enters this branch.
        if (parameters?.Has("ReceiversConnected") is true)
        {
            // Awaited first, so the flow's termination is requested before navigation or session
            // activation begins.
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
