/*
 * Shows the receiver mismatch view and decides how to leave it based on the user's response. A
 * calibration request goes to the base handling, and this state's only route from there leads to
 * ReceiverMismatchEvaluationSuperState. Any other response ends the context, then either restarts
 * the connection, opens instrument preparation or resumes the fitting session.
 */
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse2.StatemachinePresentation.States;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using System.Collections.Generic;
using System.Threading.Tasks;
using Prism.Regions;

namespace CyveZo.Fuse2.ReceiverConnectionLost.States
{
  using System;

  public class ReceiverMismatchState : BaseViewState<IReceiverConnectionLostContext>
  {
    private ISystemStateService _SystemStateService;
    private IConnectionInvoker _ConnectionInvoker;
    private IFittingAPISessionPropertiesHandler _SessionHandler;

    public ReceiverMismatchState(
      IReceiverConnectionLostContext context,
      ICyveZoLogger logger,
      IRegionManager regionManager,
      IFittingAPISessionPropertiesHandler sessionHandler,
      ISystemStateService systemStateService,
      IConnectionInvoker connectionInvoker) :
      base(context, logger, regionManager)
    {
      _SystemStateService = systemStateService;
      _ConnectionInvoker = connectionInvoker;
      _SessionHandler = sessionHandler;
    }



    /// <summary>
    /// The single transition uses the Always condition, so whenever transitions are evaluated here,
    /// the next state is the evaluation super state.
    /// </summary>
    protected override SortedSet<Transition> BuildTransitions()
    {
      var transitions = new SortedSet<Transition>();
      transitions.Add(new Transition(1)
      {
        Condition = Transition.Always,
        State = typeof(ReceiverMismatchEvaluationSuperState),
        TrailLog = "Prompting for DFS Calibration"
      });
      return transitions;
    }

    protected override string ViewName()
    {
      return "ReceiverMismatchView";
    }

    protected override async Task OnExternalActionPerformed(
      ParameterCollection parameters)
    {
      // A null collection counts as no calibration request, because the null-conditional result
      // falls back to false. The next check reads the context's stored parameters, not this
      // action's.
      if (parameters?.Has("CalibrationRequested") ?? false)
        await base.OnExternalActionPerformed(parameters);
      else if (Context.Parameters.Has("ReplaceRequestedSide"))
      {
        // Termination is awaited first, so the connection view is started only after this flow has
        // ended.
        await Context.RequestTermination();
        await _ConnectionInvoker.BeginConnection(); //bring back the connection view.
      }
      else
      {
        await Context.RequestTermination();
        // The audiogram check chooses between setting up a new fitting and resuming the existing
        // one; both paths run only after termination completes.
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
    }
  }

}
