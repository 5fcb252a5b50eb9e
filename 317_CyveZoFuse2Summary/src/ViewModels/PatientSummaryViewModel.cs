/*
 * Hosts a SummaryReportViewModel as a navigable page: on first Initialize it sets the child's
 * report type to Patient, forwards async initialization and disposal to it, and saves preferences
 * whenever navigation leaves the page.
 */
using System.Threading.Tasks;
using Prism.Regions;
using DRANOZA.Fitting.Preferences;
using CyveZo.Fuse2.UICommon;

namespace CyveZo.Fuse2.Summary.ViewModels
{
    public class PatientSummaryViewModel : BaseViewModel, INavigationAware
    {
        private IPreferenceService _PreferenceService;
        public SummaryReportViewModel SummaryReportViewModel { get; set; }

        public PatientSummaryViewModel(SummaryReportViewModel patientSummaryReportViewModel, IPreferenceService preferenceService) : base(null, null)
        {
            _PreferenceService = preferenceService;
            this.SummaryReportViewModel = patientSummaryReportViewModel;
        }

        public override void Initialize()
        {
            // The flag makes repeated Initialize calls no-ops, so the child is initialized only
            // once.
            if (IsInitialized == false)
            {
                base.Initialize();
                this.SummaryReportViewModel.SummaryReportType = Models.SummaryReportType.Patient;
                this.SummaryReportViewModel.Initialize();
                IsInitialized = true;
            }
        }

        public override async Task InitializeAsync()
        {
            await base.InitializeAsync();
            // InitializeAsync has no such guard, so every call re-runs the child's async
            // initialization.
            await this.SummaryReportViewModel.InitializeAsync();
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            _PreferenceService.SavePreferences();
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
        }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            // Returning true tells Prism to reuse this instance for every navigation to the view.
            return true;
        }

        public override void Dispose()
        {
            // The child is disposed before the base class.
            SummaryReportViewModel?.Dispose();
            base.Dispose();
        }
    }
}
