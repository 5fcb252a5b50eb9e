namespace CyveZo.Fuse2.Save.SaveStateMachine.States
{
  using System.Collections.Generic;
  using System.Threading.Tasks;
  using global::Prism.Regions;
  using CyveZo.Fuse2.StateMachineCore;
  using CyveZo.Fuse2.StatemachinePresentation.States;
  using CyveZo.Fuse3.Logging.Interfaces;

  /// <summary>
  /// Consent view shown before saving; an external action from the view, not a condition, drives it
  /// on.
  /// </summary>
  public class PreConsentSaveState : SaveViewState
  {
    #region constructor
    public PreConsentSaveState(ISaveContext context, ICyveZoLogger logger, IRegionManager regionManager)
      : base(context, logger, regionManager)
    {
    }
    #endregion

    #region methods

    /// <summary>
    /// Defines the state transition rules for the <see cref="PreConsentSaveState"/>.
    /// </summary>
    /// <returns>The transition rules.</returns>
    protected override SortedSet<Transition> BuildTransitions()
    {
      var transitions = new SortedSet<Transition>
      {
        new(1)
        {
          // Always returns to remote service handling once the view reports an action.
          Condition = Transition.Always,
          State = typeof(RemoteServiceHandlingSuperState),
          TrailLog = "Continue",
        },
      };

      return transitions;
    }

    #region transition creation helper methods

    /// <summary>
    /// Gets the name of the view to display.
    /// </summary>
    /// <returns>The name of the view.</returns>
    protected override string ViewName() => "PreConsentSaveView";

    /// <summary>
    /// Any external action, whatever its parameters, fires the single transition.
    /// </summary>
    protected override Task OnExternalActionPerformed(ParameterCollection parameters) => this.PerformCurrentActiveTransition();

    #endregion
    #endregion
  }
}
