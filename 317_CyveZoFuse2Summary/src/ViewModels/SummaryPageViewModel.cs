/*
 * Sets up the summary page's navigation and gates it until all modules have loaded. The
 * constructor takes the "Summary" navigation items from syneNia, shows the CombinedReport entry
 * and hides the ClinicianReport and PatientReport entries. CanNavigate starts false and turns true
 * either on ModulesLoadedEvent or at once when the module catalog already reports all modules
 * loaded. Initialize, InitializeAsync and Dispose are forwarded to the injected
 * SummarySaveViewModel, so its lifetime follows this page.
 */
using System.Collections.ObjectModel;
using Prism.Events;
using Prism.Modularity;
using Prism.Regions;
using CyveZo.Fuse2.Controls.Support;
using CyveZo.Fuse2.Prism.PrismExtension;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;

namespace CyveZo.Fuse2.Summary.ViewModels
{
    public class SummaryPageViewModel : BaseViewModel
    {
        private readonly IRegionManager _RegionManager;
        private readonly IEventAggregator _EventAggregator;
        private SummarySaveViewModel _SummarySaveViewModel;
        private bool _CanNavigate;

        /// <summary>
        /// These IDs are registered with the string service through AddStrings in the constructor.
        /// </summary>
        private class RuntimeStringIDs
        {
            public const string FITTING_SUMMARY = "9567";
            public const string CLINICIAN_REPORT = "9568";
            public const string PATIENT_REPORT = "9569";
        }

        public ObservableCollection<NavigationItem> NavigationItems { get; set; }
        public SummarySaveViewModel SummarySaveViewModel { get => _SummarySaveViewModel; set => SetProperty(ref _SummarySaveViewModel, value); }

        public bool CanNavigate { get => _CanNavigate; set => SetProperty(ref _CanNavigate, value); }

        public SummaryPageViewModel(IRegionManager regionManager, IStringServiceManager stringService,
            ISyneNia syneNia, IEventAggregator eventAggregator, IModuleCatalog moduleCatalog, SummarySaveViewModel summarySaveViewModel)
            : base(stringService)
        {
            _RegionManager = regionManager;
            _EventAggregator = eventAggregator;

            AddStrings(typeof(RuntimeStringIDs));

            NavigationItems = new ObservableCollection<NavigationItem>(syneNia.GetNavigationItems("Summary"));

            UpdateNavigation();

            // The subscription is made before the catalog check below, so a load that finishes in
            // between still sets CanNavigate, either through the event or through the direct call.
            _EventAggregator?.GetEvent<ModulesLoadedEvent>()?.Subscribe(OnModulesLoadedEvent);

            SummarySaveViewModel = SummarySaveViewModel = summarySaveViewModel;

            // If every module finished loading before this view model was built, the event has
            // already fired and would never arrive, so the handler is called directly.
            if (moduleCatalog is CyveZoModuleConfigurationCatalog catalog && catalog.AreAllModulesLoaded)
            {
                OnModulesLoadedEvent(null);
            }
        }  
        
        public override void Initialize()
        {
            base.Initialize();
            SummarySaveViewModel.Initialize();
        }

        public override async Task InitializeAsync()
        {
            await base.InitializeAsync().ConfigureAwait(continueOnCapturedContext: true);
            await SummarySaveViewModel.InitializeAsync();
        }
        
        public override void Dispose()
        {
            // The child is disposed first, and the ModulesLoadedEvent handler is removed last,
            // after base.Dispose.
            SummarySaveViewModel?.Dispose();
            base.Dispose();
            _EventAggregator?.GetEvent<ModulesLoadedEvent>()?.Unsubscribe(OnModulesLoadedEvent);
        }

        /// <summary>
        /// The payload is ignored, which is why the constructor can pass null.
        /// </summary>
        private void OnModulesLoadedEvent(object obj)
        {
            CanNavigate = true;
        }

        private void UpdateNavigation()
        {
            // FirstOrDefault gives null when syneNia returns no CombinedReport entry, and the null
            // check then skips it.
            NavigationItem combined = NavigationItems.Where(x => x.NavigationID == "CombinedReport").FirstOrDefault();

            if (combined != null)
            {
                combined.IsVisible = true;
            }
            // Every matching entry is hidden, so duplicate ClinicianReport or PatientReport items
            // are hidden too.
            var defaultNavi = NavigationItems.Where(x => x.NavigationID == "ClinicianReport" || x.NavigationID == "PatientReport").ToList();
            defaultNavi?.ForEach(x => x.IsVisible = false);
        }
    }
}
