using Prism.Regions;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Automation.HamburgerMenu;
using CyveZo.Fuse3.Configuration.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Presentation.Interfaces;
using System.Threading.Tasks;
using System.Windows.Threading;
using WpfApplication = System.Windows.Application;

namespace CyveZo.Fuse2.TextBasedWizard
{
    /// <summary> Menu provider for the TBW plugin. </summary>
    public sealed class TextBasedWizardMenuProvider : ITextBasedWizardMenuProvider
    {
        #region Constants

        // Menu tree name for the tools main menu
        private const string TOOLS = "2962";

        // Menu name for the brand specific guide
        private const string SmartFit_GUIDE = "9204";

        #endregion

        #region Fields

        private IRegionManager _RegionManager;
        private IMenuService _MenuService;
        private IStringServiceManager _StringService;
        private IFittingAPISessionPropertiesHandler _SessionHandler;
        private IConfigMan _ConfigMan;
        private DRANOZA.Fitting.Preferences.IPreferenceService _PreferenceService;

        #endregion

        #region Constructors

        public TextBasedWizardMenuProvider(IRegionManager regionManager, IStringServiceManager stringService,
            IMenuService menuService, IFittingAPISessionPropertiesHandler sessionHandler, IConfigMan configMan,
            DRANOZA.Fitting.Preferences.IPreferenceService preferenceService)
        {
            _RegionManager = regionManager;
            _MenuService = menuService;
            _StringService = stringService;
            _SessionHandler = sessionHandler;
            _ConfigMan = configMan;
            _PreferenceService = preferenceService;
        }

        #endregion

        #region Public Members
        /// <inheritdoc />
        public async Task SetupMenus()
        {
            // Menus are built on the UI dispatcher at ContextIdle priority, so registration waits
            // until pending layout and input work is done; awaiting the operation lets callers
            // know the menu is in place.
            await WpfApplication.Current.Dispatcher.BeginInvoke(new System.Action(BuildMenus), DispatcherPriority.ContextIdle);
        }

        /// <summary> Dispose the object. </summary>
        public void Dispose()
        {
            // No unmanaged resources or subscriptions are held, so there is nothing to release.
            System.GC.SuppressFinalize(this);
        }

        #endregion

        #region Private Members
        /// <summary>
        /// Gets called from the SetupMenus to register all relevant menu items.
        /// </summary>
        private void BuildMenus()
        {
            // The preference is read once when menus are built; turning it on later adds no entry
            // until SetupMenus runs again.
            bool showGuide = _PreferenceService.GetValue<bool>("ShowToolsBrandGuide");
            if (!showGuide) return;

            // Name for the hamburger menu
            string startMenu = _StringService.GetString(TOOLS).StringValue;
            // The same localized string gives both the displayed title and the menu ID, so the ID
            // changes with the UI language.
            var smartfitGuideString = _StringService.GetString(SmartFit_GUIDE);
            // Register the TBW item (smartfit)
            _MenuService.RegisterHamburgerMenu(new CyveZoMenuItem()
            {
                Title = smartfitGuideString,
                ID = smartfitGuideString.StringValue,
                Command = new CyveZo.Fuse3.Presentation.Commands.AnalyticsDelegateCommand(StartTextBasedWizard, CanStartTextBasedWizard, FittingAutomationIds.GuideAction, CyveZo.XPlatform.Logging.Interfaces.Category.Info),
                CommandParameter = "TextBasedWizardView",
                Location = HamburgerMenuLocation.Fitting,
                SortIndex = 308,
                AutomationId = FittingAutomationIds.GuideAction
            });
        }

        /// <summary> Called when the user wants the start the Text Based Wizard. </summary>
        private void StartTextBasedWizard()
        {
            // This must match the region name the module uses in RegisterViewWithRegion, or
            // navigation finds no view.
            _RegionManager.NavigateTo("TextBasedWizardView").In("MainSystemContent");
        }

        /// <summary> Checks whether the user has right conditions for starting the Text Based Wizard. </summary>
        private bool CanStartTextBasedWizard()
        {  
            // The menu command asks this to decide whether it can run, so the wizard cannot open
            // while the session is read-only.
            return _SessionHandler.CanModifySession;
        }

        #endregion
    }
}
