/*
 * Configures a multi-program table section for the environmental optimizer gain-depth feature and
 * passes every dependency straight to the base class.
 */
using System.Threading.Tasks;
using Prism.Events;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.Summary.Models;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.Summary.ViewModels;

public class EnvironmentalOptimizerGainViewModel : MultiProgramTableViewModel
{
    public EnvironmentalOptimizerGainViewModel(IStringServiceManager stringService,
                ICyveZoDialogService cyvezoDialogService,
                SummaryReportType sectionReportType,
                EarSide earSide,
                IFittingAPIProgramsHandler programs,
                IFittingAPIFeaturesHandler featuresHandler,
                IEventAggregator eventAggregator) : base(stringService, cyvezoDialogService, sectionReportType, earSide, programs, featuresHandler, eventAggregator)
    {
    }

    /// <summary>
    /// Every program number is reported as supporting the feature, so this check never excludes a
    /// program.
    /// </summary>
    protected override Task<bool> DoesProgramSupportFeatures(int programNumber)
    {
        return Task.FromResult(true);
    }

    protected override void SetFeatureID()
    {
        // The single feature ID this section reads for each program.
        FeatureID = "EVFT.Volume.GainDepths";
    }
}
