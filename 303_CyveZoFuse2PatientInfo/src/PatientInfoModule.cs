/*
 * Wires the patient-info feature into a Prism shell. It registers the questionnaire view as a
 * named dialog, then on initialization attaches views to named regions: the questionnaire page,
 * the opened sidebar section and two icons for the closed sidebar, and finally logs success. Prism
 * calls RegisterTypes before OnInitialized, so the dialog registration exists before any view is
 * placed. Each view is registered by type for view discovery and is resolved from the container
 * when its region is created.
 */
using Prism.Events;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;
using CyveZo.Fuse2.PatientInfo.Views;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.XPlatform.Logging.Interfaces;

namespace CyveZo.Fuse2.PatientInfo
{
  public class PatientInfoModule : IModule
  {
    private readonly IRegionManager _RegionManager;
    private readonly ICyveZoDialogService _CyveZoDialogService;
    private readonly ICyveZoLogger _Logger;

    /// <summary>
    /// Prism builds the module through the container, which supplies these constructor arguments.
    /// </summary>
    public PatientInfoModule(IRegionManager regionManager, ICyveZoDialogService cyvezoDialogService, ICyveZoLogger logger)
    {
      this._RegionManager = regionManager;
      this._CyveZoDialogService = cyvezoDialogService;
      this._Logger = logger;
    }

    public void RegisterTypes(IContainerRegistry containerRegistry)
    {
      // The string key is the name a caller passes to open this dialog, so renaming it breaks
      // those lookups.
      containerRegistry.RegisterDialog<QuestionnaireView>("QuestionnaireView");
    }

    public void OnInitialized(IContainerProvider containerProvider)
    {
      _RegionManager.RegisterViewWithRegion("PatientInfoPage", typeof(QuestionnaireView));
      _RegionManager.RegisterViewWithRegion("SidebarOpenedPatientInfoRegion", typeof(PatientInfoSidebarSectionView));

      RegisterSidebarIcons();

      _Logger.Log("PatientInfoModule loaded successfully", Category.Info);
    }

    private void RegisterSidebarIcons()
    {
      // order is NameExperienceLevelSidebarIconView (1) and QuestionnaireSidebarIconView (2)
      _RegionManager.RegisterViewWithRegion("SidebarClosedIconsRegion", typeof(NameExperienceLevelSidebarIconView));
      // Both icons share one region, and their on-screen order comes from the ViewSortHint values
      // "1" and "2" on the view classes, not from the order of these calls.
      _RegionManager.RegisterViewWithRegion("SidebarClosedIconsRegion", typeof(QuestionnaireSidebarIconView));
    }
  }
}
