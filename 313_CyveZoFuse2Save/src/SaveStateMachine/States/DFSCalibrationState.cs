/*
 * Displays the DFS calibration view and then leads back to the start of the save flow. It inherits
 * view navigation from SaveViewState but places its view in MainContent instead of the default
 * save region. Its single transition returns to InitiateSaveSuperState, which checks again whether
 * calibration is still required.
 */
namespace CyveZo.Fuse2.Save.SaveStateMachine.States
{
  using System.Collections.Generic;
  using global::Prism.Regions;
  using CyveZo.Fuse2.StateMachineCore;
  using CyveZo.Fuse2.StatemachinePresentation.States;
  using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
  using CyveZo.Fuse3.Logging.Interfaces;

  public class DFSCalibrationState : SaveViewState
  {
    #region constants

    private const string DFSCalibrationView = "DFSCalibrationView";

    #endregion

    #region members

    private IFittingAPISessionPropertiesHandler _SessionProperties;

    #endregion

    #region constructor
    public DFSCalibrationState(ISaveContext context, ICyveZoLogger logger, IRegionManager regionManager, IFittingAPISessionPropertiesHandler sessionProperties)
      : base(context, logger, regionManager)
    {
      this._SessionProperties = sessionProperties;
    }
    #endregion

    #region methods

    /// <summary>
    /// Defines the state transition rules for the <see cref="DFSCalibrationState"/>.
    /// </summary>
    /// <returns>The transition rules.</returns>
    protected override SortedSet<Transition> BuildTransitions()
    {
      var transitions = new SortedSet<Transition>
      {
        new(1)
        {
          // This condition is unconditional, so performing the transition always re-enters
          // InitiateSaveSuperState rather than going straight to saving.
          Condition = Transition.Always,
          State = typeof(InitiateSaveSuperState),
          TrailLog = "Continue",
        },
      };

      return transitions;
    }

    /// <summary>
    /// Gets the name of the view to display.
    /// </summary>
    /// <returns>The name of the view.</returns>
    protected override string ViewName() => DFSCalibrationView;

    /// <summary>
    /// Overrides the SaveMainRegion default from SaveViewState.
    /// </summary>
    protected override string RegionName() => "MainContent";
    #endregion
  }
}
