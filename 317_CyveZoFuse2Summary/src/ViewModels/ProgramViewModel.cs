/*
 * Builds the report section for one program on one ear by creating child view models for the gains
 * chart, gains tables, advanced features and, when allowed, TSG features. The constructor decides
 * which children exist: the gains chart is skipped on the CROS transmitter side and the TSG child
 * needs session support plus a preference flag, while gains tables and advanced features are
 * always created. Initialize, InitializeAsync and Dispose fan out to the same children in the same
 * order, skipping optional ones that are null.
 */
using DRANOZA.Fitting.Preferences;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.Summary.Models;
using CyveZo.Fuse3.Configuration.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.XPlatform.Common;
using System.Threading.Tasks;
using CyveZo.Fuse2.Domain.Interfaces;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;

namespace CyveZo.Fuse2.Summary.ViewModels
{
    /// <summary>
    /// Class is used to hold Program Data pertaining to Compression, Multi Band Adaptation,
    /// Volume, Features and Advanced parameters.
    /// </summary>
    public class ProgramViewModel : ReportSectionBase
    {
        #region[Properties]

        /// <summary>
        /// Gets/Sets GainsChartViewModel
        /// </summary>
        public GainsChartViewModel GainsChartViewModel { get; set; }

        /// <summary>
        /// Gets/Sets GainsTablesViewModel
        /// </summary>
        public GainsTablesViewModel GainsTablesViewModel { get; set; }

        /// <summary>
        /// Gets/Sets AdvancedFeaturesViewModel
        /// </summary>
        public AdvancedFeaturesViewModel AdvancedFeaturesViewModel { get; set; }

        /// <summary>
        /// Null unless the TSG conditions checked in the constructor all hold.
        /// </summary>
        public TSGFeaturesViewModel TSGFeaturesViewModel { get; set; }
        #endregion

        #region[Constructor]
        /// <summary>
        /// Constructor
        /// </summary>
        public ProgramViewModel(IStringServiceManager stringService, ICyveZoDialogService cyvezoDialogService,
                                SummaryReportType sectionReportType, EarSide earSide, IUIProgram uiProgram, IUIProgram uiProgramotherSide,
                                IFittingAPISatisfyHandler fittingAPISatisfy, IFittingAPISessionPropertiesHandler sessionProperties,
                                IFittingAPIFittingRuleHandler fittingRuleAPI, IPreferenceService preferenceService, IConfigMan configMan, IFittingAPIFeaturesHandler featuresHandler)
            : base(stringService, cyvezoDialogService, sectionReportType, earSide)
        {
            // A null sessionProperties makes the left side a null value, which never equals
            // EarSide, so the gains chart is still created in that case.
            if (sessionProperties?.GetCrosTxSide() != EarSide)
            {
                GainsChartViewModel = new GainsChartViewModel(stringService, cyvezoDialogService, sectionReportType,
                                                                     earSide, sessionProperties, fittingRuleAPI, fittingAPISatisfy, uiProgram, preferenceService, configMan, featuresHandler);
            }

            GainsTablesViewModel = new GainsTablesViewModel(stringService, cyvezoDialogService, sectionReportType,
                                                                      earSide, sessionProperties, fittingAPISatisfy, uiProgram, preferenceService, configMan, featuresHandler);

            AdvancedFeaturesViewModel = new AdvancedFeaturesViewModel(stringService, cyvezoDialogService, sectionReportType,
                                                                  earSide, uiProgram, sessionProperties);

           // The preference is read before the session checks, so GetValue runs even when
           // sessionProperties is null.
           bool IsTSGControlEnabled = preferenceService.GetValue<bool>("ShowTSGControls");
            // TSG needs all of: a session, TSG not restricted, at least one active product whose
            // ProductStore supports TSG, and the ShowTSGControls preference. The outer '&'
            // evaluates both bool operands, which here gives the same result as '&&'.
            if ((sessionProperties != null && !sessionProperties.IsTsgRestricted(null, null) && (sessionProperties.LeftActiveProduct != null && sessionProperties.LeftActiveProduct.ProductStore.IsTSGSupported || sessionProperties.RightActiveProduct != null && sessionProperties.RightActiveProduct.ProductStore.IsTSGSupported)) & IsTSGControlEnabled)
            {
                TSGFeaturesViewModel = new TSGFeaturesViewModel(stringService, cyvezoDialogService, sectionReportType, earSide, uiProgram, uiProgramotherSide, sessionProperties, preferenceService);
            }

        }

        public override void Initialize()
        {
            base.Initialize();
            GainsChartViewModel?.Initialize();
            GainsTablesViewModel?.Initialize();
            // No null check here because the constructor always creates AdvancedFeaturesViewModel.
            AdvancedFeaturesViewModel.Initialize();
            TSGFeaturesViewModel?.Initialize();
        }

        public override async Task InitializeAsync()
        {
            await base.InitializeAsync();
            if (GainsChartViewModel != null)
            {
                // Children are awaited one after another, never in parallel, in the same order as
                // Initialize.
                await GainsChartViewModel.InitializeAsync();
            }
            if (GainsTablesViewModel != null)
            {
                await GainsTablesViewModel.InitializeAsync();
            }
            await AdvancedFeaturesViewModel.InitializeAsync();
            // A missing TSG child yields Task.CompletedTask, so the await finishes at once.
            await (TSGFeaturesViewModel?.InitializeAsync()?? Task.CompletedTask);
        }

        /// <summary>
        /// Dispose
        /// </summary>
        public override void Dispose()
        {
            // The base is disposed first, then each child is disposed and its reference cleared,
            // so a second Dispose skips them.
            base.Dispose();
            if (GainsChartViewModel != null)
            {
                GainsChartViewModel.Dispose();
                GainsChartViewModel = null;
            }
            if (GainsTablesViewModel != null)
            {
                GainsTablesViewModel.Dispose();
                GainsTablesViewModel = null;
            }
            if (AdvancedFeaturesViewModel != null)
            {
                AdvancedFeaturesViewModel.Dispose();
                AdvancedFeaturesViewModel = null;
            }
            if (TSGFeaturesViewModel != null)
            {
                TSGFeaturesViewModel.Dispose();
                TSGFeaturesViewModel = null;

            }
        }
        #endregion
    }
}
