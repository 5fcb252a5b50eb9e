/*
 * Shows the receiver side mismatch view and routes the user's response. A ReceiversConnected
 * action ends the context, then opens instrument preparation or resumes the fitting session
 * depending on whether any audiogram exists. Every other action goes to the base handling, after a
 * swap request has been recorded in a flag that the transitions read.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse2.StatemachinePresentation.States;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using Prism.Regions;

namespace CyveZo.Fuse2.ReceiverConnectionLost.States
{
  public class ReceiverSideMismatchState : BaseViewState<IReceiverConnectionLostContext>
  {
    private ISystemStateService _SystemStateService;
    /// <summary>
    /// Set to true only when an action carries SwapSidesRequested, and no code in this class resets
    /// it.
    /// </summary>
    private bool _IsSideSwapRequested;
    private IFittingAPISessionPropertiesHandler _SessionHandler;

    public ReceiverSideMismatchState(
      IReceiverConnectionLostContext context,
      ICyveZoLogger logger,
      IRegionManager regionManager,
      IFittingAPISessionPropertiesHandler sessionHandler,
      ISystemStateService systemStateService) :
      base(context, logger, regionManager) =>
      (_SystemStateService, _SessionHandler) = (systemStateService, sessionHandler);

    /// <summary>
    /// When the flag is true, the swap route to the evaluation super state can match. When it is
    /// false, only the Always route to the reconnect super state applies.
    /// </summary>
    protected override SortedSet<Transition> BuildTransitions() =>
      new SortedSet<Transition>
      {
        new Transition(1) { Condition = () => _IsSideSwapRequested, State = typeof (ReceiverMismatchEvaluationSuperState) },
        new Transition(2) { Condition = Transition.Always, State = typeof(ReceiverReconnectSuperState) }
      };

    protected override string ViewName() => "ReceiverSideMismatchView";

    protected override async Task OnExternalActionPerformed(ParameterCollection parameters)
    {
      // A null collection counts as a missing key here too.
      if (parameters?.Has("ReceiversConnected") ?? false)
      {
        await Context.RequestTermination();
        if (!_SessionHandler.HasAnyAudiogram)
        {
          // Setup a fitting session
          RegionManager.NavigateTo("InSituMainPreparationView")
            .In("ShellContent")
            .ThenTo("InSituPrepInstrumentView")
            .In("PreparationRegion");
        }
        else
        {
          // No problem connecting again, resume session.
          await _SystemStateService.ActivateFittingSession();
        }
      }
      else
      {
        // The flag is set before the base call so that the transition condition already sees the
        // swap request.
        if (parameters?.Has("SwapSidesRequested") ?? false)
          _IsSideSwapRequested = true;
        await base.OnExternalActionPerformed(parameters);
      }
    }
  }
}
