/*
 * Wraps the TSG features table in a titled report section for one ear, creating the table with all
 * its dependencies in the constructor. Both initialization paths do nothing when this ear is the
 * session's CROS transmit side, so neither the section nor its table is set up there. Otherwise
 * the base setup runs first, then the table's own initialization if it is lazily initializable.
 */
using CyveZo.Fuse2.Domain.Interfaces;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.Summary.Models;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.XPlatform.Common;
using System.Threading.Tasks;
using DRANOZA.Fitting.Preferences;

namespace CyveZo.Fuse2.Summary.ViewModels
{
    public class TSGFeaturesViewModel : HeaderedContentViewModel
    {
        private IFittingAPISessionPropertiesHandler _SessionProperties;
        private EarSide _Side;
        public TSGFeaturesViewModel(IStringServiceManager stringService, 
            ICyveZoDialogService cyvezoDialogService, 
            SummaryReportType sectionReportType, 
            EarSide earSide, 
            IUIProgram uiProgram,
            IUIProgram uiProgramOtherSide,
            IFittingAPISessionPropertiesHandler sessionProperties,
            IPreferenceService preferenceService)
            : base(stringService, cyvezoDialogService, sectionReportType, earSide)
        {
            // SectionContent is created here, so it already exists before either initialization
            // method runs.
            SectionNameStringID = RunTimeStringIDs.TINNITUS_SOUND_GENERATOR; //TSG
            SectionContent = new TSGFeaturesTableViewModel(stringService, cyvezoDialogService, sectionReportType, earSide, uiProgram, uiProgramOtherSide, sessionProperties, preferenceService);
            _Side = earSide;
            _SessionProperties = sessionProperties;
        }

        public override void Initialize()
        {
            // On the CROS transmit side the early return also skips the table's Initialize, so its
            // string IDs are never registered.
            if (_SessionProperties.GetCrosTxSide() == _Side)
            {
                return;
            }
            base.Initialize();

            if (SectionContent is ILazyInitializable)
            {
                ((ILazyInitializable)SectionContent).Initialize();
            }
        }

        public override async Task InitializeAsync()
        {
            if (_SessionProperties.GetCrosTxSide() == _Side)
            {
                return;
            }
            await base.InitializeAsync();

            // The table's InitializeAsync is what builds its rows; it runs only after the
            // section's own base initialization has completed.
            if (SectionContent is ILazyInitializable)
            {
                await ((ILazyInitializable)SectionContent).InitializeAsync();
            }
        }

        internal static class RunTimeStringIDs
        {
            public const string TINNITUS_SOUND_GENERATOR = "1991";
        }
    }
}
