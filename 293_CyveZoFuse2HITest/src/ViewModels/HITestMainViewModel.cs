/*
 * Full-screen shell of the HITest flow. It builds the navigation items from ISyneNia and sets up a
 * header whose Exit command follows the CanExit property. It also installs the region context
 * callbacks that the child screens use: SetNavigationItemEnabled is set in the constructor and
 * CanExitAction in Initialize. Exit awaits the cleanup that the current screen registered and then
 * requests termination. The context arrives through navigation and is passed on again when
 * navigating away.
 */
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using CyveZo.Fuse2.Controls.Support;
using CyveZo.Fuse2.HITest.ViewModels.Interfaces;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Component;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.Presentation.Interfaces;
using Prism.Commands;
using Prism.Regions;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;

namespace CyveZo.Fuse2.HITest.ViewModels
{
    public class HITestMainViewModel : FullScreenViewModel, IHITestMainViewModel, INavigationAware
    {
        #region Private members

        private ISyneNia _SyneNia;
        private IFuseContext _Context;
        /// <summary>
        /// Starts true so Exit works until a screen disables it through CanExitAction.
        /// </summary>
        bool _CanExit = true;
        private IFittingAPITestDeviceHandler _TestDeviceHandler;
        #endregion

        #region Public members

        public ObservableCollection<NavigationItem> NavigationItems { get; }

        /// <summary>
        /// SetProperty raises the notification that ObservesProperty watches, which re-evaluates
        /// whether the header Exit command can execute.
        /// </summary>
        public bool CanExit { get => _CanExit; set => SetProperty(ref _CanExit, value); }

        public IHITestRegionContext RegionContext { get; }
        #endregion

        #region Constructor

        /// <summary>
        /// The logger is passed to the test device handler when one is present.
        /// SetNavigationItemEnabled is installed only when a region context is supplied.
        /// </summary>
        public HITestMainViewModel(IStringServiceManager stringService, ICyveZoDialogService cyvezoDialogService, IFullScreenLayout screenLayout, ISyneNia syneNia, IHITestRegionContext regionContext, IFittingAPITestDeviceHandler testDeviceHandler, ICyveZoLogger logger) : base(stringService, cyvezoDialogService, screenLayout)
        {
            // If syneNia is null the collection is built from null, so navigation is
            // effectively required.
            NavigationItems = new ObservableCollection<NavigationItem>(syneNia?.GetNavigationItems("HITestNavigation"));
            _SyneNia = syneNia;
            _TestDeviceHandler = testDeviceHandler;
            if (_TestDeviceHandler != null)
            {
                _TestDeviceHandler.Logger = logger;
            }
            if (regionContext != null)
            {
                RegionContext = regionContext;

                RegionContext.SetNavigationItemEnabled = OnSetNavigationItemEnabled;
            }
        }

        /// <summary>
        /// Installed as CanExitAction, so child screens control the header Exit button.
        /// </summary>
        private void OnCanExitChanged(bool canExit)
        {
            CanExit = canExit;
        }
        #endregion

        #region Override

        public override void Initialize()
        {
            base.Initialize();
            // Installed here rather than in the constructor, so a child that calls CanExitAction
            // before this point finds it null and its null-conditional call does nothing.
            RegionContext.CanExitAction = OnCanExitChanged;

            InitializeNavigationItems();
            // The command's CanExecute is bound to CanExit and is re-queried whenever CanExit
            // changes.
            ScreenLayout.InitializeHeader(GetString(RuntimeStrings.TestDevice), new DelegateCommand(() => OnExit().Await(), () => CanExit).ObservesProperty(() => CanExit), GetString(RuntimeStrings.Exit), "");
        }
        #endregion
        private async Task OnExit()
        {
            // Checked again because the command can still be executed directly.
            if (CanExit)
            {
                var cleanupAction = RegionContext.CleanupAction;
                if (cleanupAction != null)
                {
                    // Cleanup is awaited before termination, so the screen's cleanup finishes
                    // before the context ends.
                    await cleanupAction.Invoke();
                }
                await _Context.RequestTermination();
            }
        }
        #region Private methods

        private void InitializeNavigationItems()
        {
            // Both items start disabled. Each child screen enables its own item by navigation ID
            // while it is active.
            NavigationItem startNavigationItem = _SyneNia.SetupNavigationItem("HITestStart", null, "StartView");
            startNavigationItem.IsEnabled = false;

            NavigationItem testDeviceNavigationItem = _SyneNia.SetupNavigationItem("HITestTestDevice", null, "TestDeviceView");
            testDeviceNavigationItem.IsEnabled = false;
        }

        /// <summary>
        /// IDs that ISyneNia does not know are ignored.
        /// </summary>
        private void OnSetNavigationItemEnabled(string navigationId, bool isEnabled)
        {
            NavigationItem navigationItem = _SyneNia.GetNavigationItem(navigationId);
            if (navigationItem != null)
            {
                navigationItem.IsEnabled = isEnabled;
            }
        }
        #endregion

        #region Navigation Aware

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            _Context = navigationContext.Parameters["Context"] as IFuseContext;  
        }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            // Puts the context back into the parameters so the next navigation target receives it.
            navigationContext?.Parameters?.Add("Context", _Context);
        }
        #endregion

        #region Strings

        private class RuntimeStrings
        {
            public const string TestDevice = "8248";
            public const string Exit = "2937";
        }
        #endregion
    }
}
