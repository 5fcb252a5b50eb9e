/*
 * Shows the full-screen RFT send view and moves on to SaveHandlingSuperState through its single
 * unconditional transition. Before the base activation it stores a PostExecution callback in
 * Context.Parameters. SaveViewState then forwards that callback to the view as a navigation
 * parameter.
 */
namespace CyveZo.Fuse2.Save.SaveStateMachine.States
{
  using System.Collections.Generic;
  using System.Threading.Tasks;
  using global::Prism.Events;
  using global::Prism.Regions;
  using CyveZo.Fuse2.StateMachineCore;
  using CyveZo.Fuse2.StatemachinePresentation.States;
  using CyveZo.Fuse3.Logging.Interfaces;

  public class SendRFTSettingsState : SaveViewState
  {
    #region constants

    private const string SendRFTFullScreenView = "SendRFTFullScreenView";
    private const string PostExecution = "PostExecution";

    #endregion
    private IEventAggregator _EventAggregator;

    public SendRFTSettingsState(ISaveContext context, ICyveZoLogger logger, IRegionManager regionManager, IEventAggregator eventAggregator)
      : base(context, logger, regionManager)
    {
      this._EventAggregator = eventAggregator;
    }

    /// <summary>
    /// Defines the state transition rules for the <see cref="SendRFTSettingsState"/>.
    /// </summary>
    /// <returns>The transition rules.</returns>
    protected override SortedSet<Transition> BuildTransitions()
    {
      var transitions = new SortedSet<Transition>
      {
        new(1)
        {
          Condition = Transition.Always,
          State = typeof(SaveHandlingSuperState),
          TrailLog = "Send RFT package completed",
        },
      };

      return transitions;
    }

    protected override Task HandleStateActivation()
    {
      // The callback raises the context's action-performed event with null parameters and runs it
      // through Await. It is added before the base call so it is already among the context
      // parameters copied into the navigation parameters.
      this.Context.Parameters.Add(PostExecution, new System.Action(() => this.Context.RaiseActionPerformed(null).Await()));
      return base.HandleStateActivation();
    }

    protected override string ViewName() => SendRFTFullScreenView;
  }
}
