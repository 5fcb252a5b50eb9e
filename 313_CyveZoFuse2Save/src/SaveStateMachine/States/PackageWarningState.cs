namespace CyveZo.Fuse2.Save.SaveStateMachine.States
{
  using System.Collections.Generic;
  using global::Prism.Regions;
  using CyveZo.Fuse2.StateMachineCore;
  using CyveZo.Fuse2.StatemachinePresentation.States;
  using CyveZo.Fuse3.Logging.Interfaces;

  /// <summary>
  /// Warning view inside the save flow; its one transition leads back to
  /// RemoteServiceHandlingSuperState.
  /// </summary>
  public class PackageWarningState : SaveViewState
  {
    public PackageWarningState(ISaveContext context, ICyveZoLogger logger, IRegionManager regionManager)
    : base(context, logger, regionManager)
    {
    }

    /// <summary>
    /// Defines the state transition rules for the <see cref="PackageWarningState"/>.
    /// </summary>
    /// <returns>The transition rules.</returns>
    protected override SortedSet<Transition> BuildTransitions()
    {
      var transitions = new SortedSet<Transition>
      {
        new(1)
        {
          // Whatever the clinician does on the warning view, the flow goes back to remote service
          // handling.
          Condition = Transition.Always,
          State = typeof(RemoteServiceHandlingSuperState),
          TrailLog = "Sign in completed",
        },
      };

      return transitions;
    }

    /// <summary>
    /// Gets the name of the view to display.
    /// </summary>
    /// <returns>The name of the view.</returns>
    protected override string ViewName() => "PackageWarningView";
  }
}
