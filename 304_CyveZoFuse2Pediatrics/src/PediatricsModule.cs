using Prism.Ioc;
using Prism.Modularity;
using System.ComponentModel;
using System.Threading.Tasks;
using DRANOZA.Fitting.Preferences;
using Prism.Regions;
using CyveZo.Fuse2.Pediatrics.Support;
using CyveZo.Fuse2.Pediatrics.Support.ExtensionMethods;
using CyveZo.Fuse2.Pediatrics.ViewModels;
using CyveZo.Fuse2.Pediatrics.ViewModels.Interfaces;
using CyveZo.Fuse2.Pediatrics.Views;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse3.Domain.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Logging.Interfaces;
using Constants = CyveZo.Fuse2.Pediatrics.Support.Constants;

namespace CyveZo.Fuse2.Pediatrics
{
    public class PediatricsModule : IModule
    {
        private readonly IRegionManager _RegionManager;
        private readonly IPreferenceService _PreferenceService;
        private readonly ICyveZoLogger _Logger;
        private readonly IMenuProviderRegistry _MenuProviderRegistry;
        private readonly IStringServiceManager _StringServiceManager;

        public PediatricsModule(
            IRegionManager regionManager, 
            IPreferenceService preferenceService, 
            ICyveZoLogger logger, 
            IMenuProviderRegistry menuProviderRegistry, 
            IStringServiceManager stringServiceManager)
        {
            _RegionManager = regionManager;
            _PreferenceService = preferenceService;
            _Logger = logger;
            _MenuProviderRegistry = menuProviderRegistry;
            _StringServiceManager = stringServiceManager;
        }

        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            // What the pediatric views and their view models take; a fresh context for each measurements page.
            containerRegistry.Register<IPediatricsContext, PediatricsContext>();
            containerRegistry.Register<IPediatricsMeasurementsViewModel, PediatricsMeasurementsViewModel>();
            containerRegistry.Register<IRECDViewModel, RECDViewModel>();
            containerRegistry.Register<IREUGViewModel, REUGViewModel>();
            containerRegistry.Register<IChartViewModel, ChartViewModel>();
            containerRegistry.Register<IMeasurementFieldsViewModel, MeasurementFieldsViewModel>();
            containerRegistry.Register<IOptionsViewModel, OptionsViewModel>();
            containerRegistry.Register<IConditionsViewModel, ConditionsViewModel>();
            containerRegistry.Register<IAudiogramFittingRuleDataViewModel, AudiogramFittingRuleDataViewModel>();
            containerRegistry.Register<IDSLv5ABRCorrectionsViewModel, DSLv5ABRCorrectionsViewModel>();
            // The dialogs opened by name: the DSL v5 corrections (the fitting menu) and its about box.
            containerRegistry.RegisterDialog<DSLv5ABRCorrectionsView>(CyveZo.Fuse2.UICommon.DialogNames.DSLv5ABRCorrectionsDialog);
            containerRegistry.RegisterDialog<DSLv5CopyrightView>("DSLv5AboutDialog");

            // Provider and menu registration wait for the LoadPreferences task and run on a pool
            // thread after RegisterTypes returns. They run even if that task faulted.
            JALLERIXBackgroundService.GetTask("LoadPreferences").ContinueWith(_ =>
            {
                containerRegistry?.RegisterSingleton<IPediatricsMenusProvider, PediatricsMenusProvider>();
                _MenuProviderRegistry?.RegisterProvider<IPediatricsMenusProvider>();
            });
        }

        public void OnInitialized(IContainerProvider containerProvider)
        {
            // Target of the menu command's navigation into MainSystemContent.
            _RegionManager?.RegisterViewWithRegion("MainSystemContent", typeof(PediatricsMeasurementView));
            // PediatricsMainContent is the region that PediatricsMeasurementView declares in its
            // Regions list.
            _RegionManager?.RegisterViewWithRegion(PediatricsNames.PediatricsMainContent, typeof(RECDView));
            _RegionManager?.RegisterViewWithRegion(PediatricsNames.PediatricsMainContent, typeof(REUGView));
            _RegionManager?.RegisterViewWithRegion("FittingRuleAudiogramDataRegion",
                    typeof(AudiogramFittingRuleDataView));
            JALLERIXBackgroundService.GetTask("LoadPreferences").ContinueWith(t =>
            {
                // Runs whether or not preference loading succeeded. Pediatric preferences load
                // only when FittingRulesPediatricsJallerix is true, and a null service skips them.
                if (_PreferenceService?.GetValue<bool>("FittingRulesPediatricsJallerix") == true)
                {
                    _PreferenceService?.LoadPediatricPreferences().Await(() =>
                    {
                        // Names are refreshed from the string service only after the pediatric
                        // preferences finish loading.
                        _PreferenceService?.PediatricsPreferences?.UpdateNames(_StringServiceManager);
                        _Logger?.Log("PediatricsModule loaded successfully", Category.UI);
                    });
                }
            });
        }
    }
}
