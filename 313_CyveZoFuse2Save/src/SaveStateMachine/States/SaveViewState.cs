/*
 * Base class for save-flow view states. It navigates to the subclass's view in RegionName, which
 * is SaveMainRegion unless overridden. It passes along the base navigation parameters plus every
 * context parameter under its own name.
 */
namespace CyveZo.Fuse2.Save.SaveStateMachine.States
{
  using global::Prism.Regions;
  using CyveZo.Fuse2.StateMachineCore;
  using CyveZo.Fuse2.StatemachinePresentation.States;
  using CyveZo.Fuse2.UICommon;
  using CyveZo.Fuse3.Logging.Interfaces;

  public abstract class SaveViewState : BaseViewState<ISaveContext>
  {
    #region constructor
    protected SaveViewState(ISaveContext context, ICyveZoLogger logger, IRegionManager regionManager)
      : base(context, logger, regionManager)
    {
    }

    #endregion

    protected override void HandleMainViewNavigation() => base.RegionManager.NavigateTo(this.ViewName()).In(this.RegionName(), this.GetNavigationParameters());

    protected virtual string RegionName() => "SaveMainRegion";

    protected override NavigationParameters GetNavigationParameters()
    {
      var navigationParameters = base.GetNavigationParameters();
      // A null parameter collection adds nothing.
      this.Context.Parameters?.ForEach(x => navigationParameters.Add(x.Name, x.Value));
      return navigationParameters;
    }
  }
}
