using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.Summary.Models;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.XPlatform.Common;
using System.Linq;
using System.Threading.Tasks;
using Prism.Events;
using CyveZo.Fuse3.DomainSupport;

namespace CyveZo.Fuse2.Summary.ViewModels;

/// <summary>
/// Class for handling Noise Tracker II table.
/// </summary>
public class NoiseTrackerIIViewModel : MultiProgramTableViewModel
{
    #region Constructor
    /// <summary>
    /// Constructor for NoiseTrackerIIViewModel class.
    /// </summary>
    /// <param name="stringService"></param>
    /// <param name="cyvezoDialogService"></param>
    /// <param name="sectionReportType">ENUM value of report type.</param>
    /// <param name="earSide">The ear side</param>
    /// <param name="programs">An instance of IFittingAPIProgramsHandler interface.</param>
    /// <param name="featuresHandler"></param>
    /// <param name="eventAggregator"></param>
    public NoiseTrackerIIViewModel(IStringServiceManager stringService, ICyveZoDialogService cyvezoDialogService, SummaryReportType sectionReportType, EarSide earSide, IFittingAPIProgramsHandler programs, IFittingAPIFeaturesHandler featuresHandler, IEventAggregator eventAggregator)
        : base(stringService, cyvezoDialogService, sectionReportType, earSide, programs, featuresHandler, eventAggregator)
    {
    }
    /// <summary>
    /// The base class reads FeatureID to decide which feature values this table shows; this ID
    /// differs from the "NoiseTracker" ID checked below.
    /// </summary>
    protected override void SetFeatureID()
    {
        FeatureID = "EVFT.PNR.GainDepths";
    }
    /// <inheritdoc />
    protected override async Task<bool> DoesProgramSupportFeatures(int programNumber)
    {
        // check if the program has a feature "NoiseTracker"
        bool doesProgramSupportFeatures = false;

        // The await on a null-conditional call throws if Programs is null, because awaiting a null
        // task fails; the "?." does not make a null Programs harmless.
        var uiProgramSlots = await Programs?.GetProgramSlots(EarSide);
        // An empty or missing slot list means the program is reported as not supported.
        // programNumber is used as a zero-based index, so a value at or beyond Count throws.
        if (uiProgramSlots != null && uiProgramSlots.Count > 0)
        {
            // get the UIProgram
            var uiProgram = uiProgramSlots[programNumber].UIProgram;

            // get the the feature using FeatureID NoiseTracker
            if (uiProgram?.Features?.Where(featureI => featureI.FeatureID == "NoiseTracker").FirstOrDefault() is Feature noiseTrackerFeature)
            {
                // Either value ID counts as support for the per-environment table; both spellings
                // are accepted.
                if (noiseTrackerFeature.HasAvailableFeatureValueId("PerEnv") || noiseTrackerFeature.HasAvailableFeatureValueId("PerEnvironment"))
                {
                    // yes it is support table
                    doesProgramSupportFeatures = true;
                }
            }
        }

        // False whenever the slot has no program, no features, or no NoiseTracker feature.
        return doesProgramSupportFeatures;
    }
    #endregion
}
