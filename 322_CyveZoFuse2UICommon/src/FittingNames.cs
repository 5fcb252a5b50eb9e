/*
 * Groups fixed string keys by page or feature (fitting, advanced features, summary, CROS, device
 * controls, TSG, patient and data logging) and supplies TSG notice texts chosen by brand. The key
 * classes contain only const fields. TsgRestrictionStrings reads the DataPath application
 * preference from the configuration service in the Prism container and picks a brand marker found
 * in it. It then lazily chooses and caches the matching warning and turned-off texts, falling back
 * to default texts when no marker matches.
 */
namespace CyveZo.Fuse2.UICommon
{
    /// <summary>
    /// Values do not always equal member names: Charts is "ChartsContent", GainGrid is
    /// "GainGridView" and ProgramStripArea is "Programs". Code that matches on the string must use
    /// the value. Because these are public const, their values are compiled into referencing
    /// assemblies, which must be rebuilt after a value changes.
    /// </summary>
    public class FittingNames
    {
        public const string FittingPageMainContentView = "FittingPageMainContent";
        public const string Charts = "ChartsContent";
        public const string FittingAdjustments = "FittingAdjustments";
        public const string FittingContent = "FittingContent";
        public const string FittingWholePage = "FittingWholePage";
        public const string ProgramStripArea = "Programs";
        public const string ProgramStrip = "ProgramStrip";
        public const string FittingNavigation = "FittingNavigation";
        public const string GridTopRegion = "GridTopRegion";
        public const string FittingFooterContent = "FittingFooterContent";
        public const string IconMuteLeftRegionInGainChart = "IconMuteLeftRegionInGainChart";
        public const string IconMuteRightRegionInGainChart = "IconMuteRightRegionInGainChart";
        public const string FittingSectionsView = "FittingSectionsView";
        public const string GainChartsView = "GainChartsView";
        public const string GainGrid = "GainGridView";
        public const string SatisfySettingsView = "SatisfySettingsView";
    }

    /// <summary>
    /// Several members share names with FittingNames, but every value carries an "AdvancedFeatures"
    /// prefix, so the two sets never hold the same string. For example, FittingAdjustments here is
    /// "AdvancedFeaturesAdjustments".
    /// </summary>
    public class AdvancedFeaturesRegionNames
    {
        public const string AdvancedFeaturesMainContent = "AdvancedFeaturesMainContent";
        public const string AdvancedFeaturesSectionsView = "AdvancedFeaturesSectionsView";
        public const string FittingAdjustments = "AdvancedFeaturesAdjustments";
        public const string Charts = "AdvancedFeaturesChartsContent";
        public const string ProgramStripArea = "AdvancedFeaturesPrograms";
        public const string ProgramStrip = "AdvancedFeaturesProgramStrip";
        public const string FittingContent = "AdvancedFeaturesContent";
        public const string FittingFooterContent = "AdvancedFeaturesFooterContent";
    }

    /// <summary>
    /// Keys for the summary page's main, content and footer areas.
    /// </summary>
    public class SummaryPageRegionNames
    {
        public const string SummaryMainContent = "SummaryMainContent";
        public const string SummaryContent = "SummaryContent";
        public const string SummaryFooterContent = "SummaryFooterContent";
    }

    /// <summary>
    /// Every value repeats its member name exactly, and each begins with "Cros".
    /// </summary>
    public class CrosRegionNames
    {
        public const string CrosMainContent = "CrosMainContent";
        public const string CrosSectionsView = "CrosSectionsView";
        public const string CrosAdjustments = "CrosAdjustments";
        public const string CrosChartsContent = "CrosChartsContent";
        public const string CrosPrograms = "CrosPrograms";
        public const string CrosProgramStrip = "CrosProgramStrip";
        public const string CrosContent = "CrosContent";
        public const string CrosFooterContent = "CrosFooterContent";
    }

    /// <summary>
    /// Values equal member names, and all three end in "Region".
    /// </summary>
    public class DeviceControlsRegionNames
    {
        public const string DeviceControlsMainContentRegion = "DeviceControlsMainContentRegion";
        public const string DeviceControlsContentRegion = "DeviceControlsContentRegion";
        public const string DeviceControlsFooterRegion = "DeviceControlsFooterRegion";
    }

    /// <summary>
    /// Values differ from names: TSGCharts and TSGAdjustments gain a "Region" suffix, while
    /// TSGProgramStrip keeps its name unchanged.
    /// </summary>
    public class TSGRegionNames
    {
        public const string TSGCharts = "TSGChartsRegion";
        public const string TSGProgramStrip = "TSGProgramStrip";
        public const string TSGAdjustments = "TSGAdjustmentsRegion";
    }

    /// <summary>
    /// Values equal member names for each of the patient page keys.
    /// </summary>
    public class PatientRegionNames
    {
        public const string PatientMainContent = "PatientMainContent";
        public const string UsageWear = "UsageWear";
        public const string UsageProgram = "UsageProgram";
        public const string UsageAccessories = "UsageAccessories";
        public const string Notifications = "Notifications";
    }

    /// <summary>
    /// Values equal member names; the keys cover navigation, chart content, usage-time and volume
    /// views, binaural processing, observations and loading.
    /// </summary>
    public class DataLoggingRegionNames
    {
        public const string DataLoggingNavigation = "DataLoggingNavigation";
        public const string DataLoggingChartsContent = "DataLoggingChartsContent";
        public const string UseTimePerProgram = "UseTimePerProgram";
        public const string UseTimePerProgramPerEnv = "UseTimePerProgramPerEnv";
        public const string VolChangeOverTime = "VolChangeOverTime";
        public const string VolPerProgram = "VolPerProgram";
        public const string VolPerEnv = "VolPerEnv";
        public const string BinauralProcessing = "BinauralProcessing";
        public const string ObservationChart = "ObservationChart";
        public const string DataLoggingLoading = "DataLoggingLoading";
    }

    public static class TsgRestrictionStrings
    {
        /// <summary>
        /// Brand markers searched for in the upper-cased DataPath. They also serve as the switch
        /// labels below, so a marker and its case label cannot drift apart.
        /// </summary>
        private const string _SMARTFIT = "SMARTFIT";
        private const string _SOLUSMAX = "SOLUSMAX";
        private const string _PRINOVAN = "PRINOVAN";
        /// <summary>
        /// Default texts, used when Brand found no marker or no configuration service was resolved.
        /// </summary>
        private const string _DefaultTransferWarning = "Dooku does currently not support TSG. To proceed with current fitting data, select \"Back\".\u00A0To continue without TSG in the new instruments select \"Continue\".";
        private const string _DefaultTsgTurnedOff = "TSG is turned off for Dooku sessions. Once you save this session to the instruments, any TSG settings will be lost.";
        private const string _SmartFitTransferWarning = "CyveZo LiNX Quattro does currently not support TSG. To proceed with current fitting data, select \"Back\".\u00A0To continue without TSG in the new instruments select \"Continue\". Recommend your patient to download the CyveZo Relief app.";
        private const string _SmartFitTsgTurnedOff = "TSG is turned off for CyveZo LiNX Quattro sessions. Once you save this session to the instruments, any TSG settings will be lost.";
        private const string _SolusMaxTransferWarning = "Obrirex Amaze does currently not support Tinnitus Breaker Pro. To proceed with current fitting data, select \"Back\".\u00A0To continue without TSG in the new instruments select \"Continue\". Recommend your patient to download the Obrirex Calmer app.";
        private const string _SolusMaxTsgTurnedOff = "Tinnitus Breaker Pro is turned off for Obrirex Amaze sessions. Once you save this session to the instruments, any Tinnitus Breaker Pro settings will be lost.";
        private const string _PrinovanTransferWarning = "AGXR-Q does currently not support TSG. To proceed with current fitting data, select \"Back\".\u00A0To continue without TSG in the new instruments select \"Continue\".";
        private const string _PrinovanTsgTurnedOff = "TSG is turned off for AGXR-Q sessions. Once you save this session to the instruments, any TSG settings will be lost.";
        private static string _Brand;
        /// <summary>
        /// Markers are searched in a fixed order, so a path holding more than one gets the first of
        /// SMARTFIT, SOLUSMAX and PRINOVAN. Example: a DataPath containing "SolusMax" upper-cases
        /// to include "SOLUSMAX" but not "SMARTFIT", which gives _SOLUSMAX. With no match, _Brand
        /// stays null and the next read resolves the service and searches again.
        /// </summary>
        private static string Brand
        {
            get
            {
                if (string.IsNullOrEmpty(_Brand))
                {
                    // ContainerLocator.Container must be set before the first read of either text
                    // property.
                    var configMan = Prism.Ioc.IContainerProviderExtensions.Resolve<Fuse3.Configuration.Interfaces.IConfigMan>(Prism.Ioc.ContainerLocator.Container);
                    if (configMan != null)
                    {
                        // ToUpper makes the marker search case-insensitive; this call needs a
                        // non-null preference value.
                        var dataPath = configMan.GetApplicationPreference("DataPath").ToUpper();
                        if (dataPath.IndexOf(_SMARTFIT) >= 0)
                        {
                            _Brand = _SMARTFIT;
                        }
                        else if (dataPath.IndexOf(_SOLUSMAX) >= 0)
                        {
                            _Brand = _SOLUSMAX;
                        }
                        else if (dataPath.IndexOf(_PRINOVAN) >= 0)
                        {
                            _Brand = _PRINOVAN;
                        }
                    }
                }
                return _Brand;
            }
        }

        private static string _TsgTurnedOff;
        public static string TsgTurnedOff
        {
            get
            {
                // Every text is non-empty, so once set this switch never runs again. Later reads
                // return the cached text even if Brand would now resolve differently.
                if (string.IsNullOrEmpty(_TsgTurnedOff))
                {
                    switch (Brand)
                    {
                        case _SMARTFIT:
                            _TsgTurnedOff = _SmartFitTsgTurnedOff;
                            break;
                        case _SOLUSMAX:
                            _TsgTurnedOff = _SolusMaxTsgTurnedOff;
                            break;
                        case _PRINOVAN:
                            _TsgTurnedOff = _PrinovanTsgTurnedOff;
                            break;
                        default:
                            _TsgTurnedOff = _DefaultTsgTurnedOff;
                            break;
                    }
                }
                return _TsgTurnedOff;
            }
        }

        private static string _TransferWarning;
        public static string TransferWarning
        {
            get
            {
                // Cached separately from TsgTurnedOff, so each of the two texts fixes its brand on
                // its own first read.
                if (string.IsNullOrEmpty(_TransferWarning))
                {
                    switch (Brand)
                    {
                        case _SMARTFIT:
                            _TransferWarning = _SmartFitTransferWarning;
                            break;
                        case _SOLUSMAX:
                            _TransferWarning = _SolusMaxTransferWarning;
                            break;
                        case _PRINOVAN:
                            _TransferWarning = _PrinovanTransferWarning;
                            break;
                        default:
                            _TransferWarning = _DefaultTransferWarning;
                            break;
                    }
                }
                return _TransferWarning;
            }
        }
    }
}
