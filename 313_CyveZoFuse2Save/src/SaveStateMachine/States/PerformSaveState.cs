namespace CyveZo.Fuse2.Save.SaveStateMachine.States
{
  using System.Collections.Generic;
  using global::Prism.Regions;
  using CyveZo.Fuse2.StateMachineCore;
  using CyveZo.Fuse2.StatemachinePresentation.States;
  using CyveZo.Fuse3.Logging.Interfaces;

  /// <summary>
  /// Shows the save progress view; moving on is left to the shared view-state handling.
  /// </summary>
  public class PerformSaveState : SaveViewState
  {
    #region constructor
    public PerformSaveState(ISaveContext context, ICyveZoLogger logger, IRegionManager regionManager)
      : base(context, logger, regionManager)
    {
    }
    #endregion

    #region methods

    /// <summary>
    /// Defines the state transition rules for the <see cref="PerformSaveState"/>.
    /// </summary>
    /// <returns>The transition rules.</returns>
    protected override SortedSet<Transition> BuildTransitions()
    {
      var transitions = new SortedSet<Transition>
      {
        new(1)
        {
          // Every exit from this view goes to SaveHandlingSuperState, which decides the next save
          // step.
          Condition = Transition.Always,
          State = typeof(SaveHandlingSuperState),
          TrailLog = "Continue",
        },
      };

      return transitions;
    }

    /// <summary>
    /// Gets the name of the view to display.
    /// </summary>
    /// <returns>The name of the view.</returns>
    protected override string ViewName() => "PerformSaveView";
    #endregion
  }
}
