/*
 * Presents the fitting summary by wrapping one SummaryReportViewModel: it marks that child as
 * FittingSummary and forwards initialization, async initialization and disposal to it, always
 * calling the base first except in Dispose.
 */
using System.Threading.Tasks;
using CyveZo.Fuse2.Summary.Models;
using CyveZo.Fuse2.UICommon;

namespace CyveZo.Fuse2.Summary.ViewModels
{
    public class FittingSummaryViewModel : BaseViewModel
    {
        private SummaryReportViewModel _SummaryReportViewModel;

        public SummaryReportViewModel SummaryReportViewModel
        {
            get { return _SummaryReportViewModel;}
            set { SetProperty(ref _SummaryReportViewModel, value); }
        }

        /// <summary>
        /// Chains with a null child; Initialize and InitializeAsync then dereference it unchecked.
        /// </summary>
        public FittingSummaryViewModel() : this(fittingSummaryReportViewModel: null)
        {

        }

        public FittingSummaryViewModel(SummaryReportViewModel fittingSummaryReportViewModel) : base(stringServiceManager: null, 
                                                                                                    cyvezoDialogService: null)
        {
            this.SummaryReportViewModel = fittingSummaryReportViewModel;
        }

        public override void Initialize() 
        {
            if(IsInitialized == false)
            {
                base.Initialize();

                // The report type is set before the child's Initialize, so the child starts up
                // already marked FittingSummary.
                this.SummaryReportViewModel.SummaryReportType = SummaryReportType.FittingSummary;
                this.SummaryReportViewModel.Initialize();
                IsInitialized = true;
            }
        }

         /// <summary>
         /// Unlike Initialize, there is no IsInitialized guard here, so each call reinitializes
         /// both the base and the child.
         /// </summary>
         public async override Task InitializeAsync()
        {
            await base.InitializeAsync();
            await this.SummaryReportViewModel.InitializeAsync();
        }

        public override void Dispose()
        {
            // The child is disposed first and is skipped when null, then the base.
            this.SummaryReportViewModel?.Dispose();
            base.Dispose();
        }
    }
}
