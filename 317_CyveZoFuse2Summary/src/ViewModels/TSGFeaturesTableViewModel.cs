/*
 * Builds the summary-report table rows for one ear's TSG settings. GenerateFeatureIDs picks which
 * rows to show from the current feature values in _UIProgram. GetFeaturesFromIDs resolves those
 * IDs to features, and ProcessZeroNoiseLevel may collapse them into a single disabled TSG.Enabled
 * row. GetFeatureValue gives modulation level and environmental steering their own labels.
 * InitializeAsync runs once: it builds the feature rows only when _UIProgram is non-null, then may
 * append an ear-to-ear stereo row. Initialize registers the row string IDs with the string
 * service, and Dispose removes them.
 */
using DRANOZA.Fitting.Preferences;
using CyveZo.Fuse2.Domain.Interfaces;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.Summary.Models;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.XPlatform.Common;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace CyveZo.Fuse2.Summary.ViewModels
{
    /// <summary>
    /// Extends the generic features table with TSG-specific row selection and value labels;
    /// _UIProgramOtherSide is read only when building the stereo row.
    /// </summary>
    public class TSGFeaturesTableViewModel : FeaturesTableViewModel
    {
        private IFittingAPISessionPropertiesHandler _SessionProperties;
        private IUIProgram _UIProgram;
        private IUIProgram _UIProgramOtherSide;
        private IPreferenceService _PreferenceService;
        /// <summary>
        /// Set only in GenerateFeatureIDs, when the environmental steering row is added; while it
        /// is null, GetFeatureValue leaves that feature to the base formatting.
        /// </summary>
        bool? _TsgEnvSteering;

        public TSGFeaturesTableViewModel(IStringServiceManager stringService, 
            ICyveZoDialogService cyvezoDialogService, 
            SummaryReportType sectionReportType, 
            EarSide earSide, 
            IUIProgram uiProgram,
            IUIProgram uiProgramOtherSide,
            IFittingAPISessionPropertiesHandler sessionProperties,
            IPreferenceService preferenceService)
            : base(stringService, cyvezoDialogService, sectionReportType, earSide)
        {
            // Either program may be null: InitializeAsync builds no rows without _UIProgram, and
            // the stereo row needs both programs.
            _UIProgram = uiProgram;
            _UIProgramOtherSide = uiProgramOtherSide;
            _SessionProperties = sessionProperties;
            _PreferenceService = preferenceService;
        }

        public override void Initialize()
        {
            base.Initialize();

            // Registers the ON, OFF and STEREO IDs of RunTimeStringIDs so GetString can resolve
            // them; Dispose removes the same type.
            AddStrings(typeof(RunTimeStringIDs));
        }

        public override async Task InitializeAsync()
        {
            // The flag makes repeated calls no-ops; it is set even when _UIProgram is null, so a
            // later call will not build rows either.
            if (IsInitializedAsync == false)
            {
                await base.InitializeAsync();
                if (_UIProgram != null)
                {
                    // Feature rows are awaited first, so the stereo row lands after them at the
                    // end of TableRows.
                    await GenerateTableRows();
                    GenerateStereoTableRow();
                }

                IsInitializedAsync = true;
            }
        }

        public override void Dispose()
        {
            base.Dispose();

            RemoveStrings(typeof(RunTimeStringIDs));
        }

        /// <summary>
        /// Looks up each ID in the current program, keeping the order of featureIDs and dropping
        /// IDs the program lacks; for example, IDs [TSG.Enabled, TSG.NaturalSound] with no
        /// NaturalSound feature give a one-element list.
        /// </summary>
        protected override List<IFeature> GetFeaturesFromIDs(List<string> featureIDs)
        {
            List<IFeature> featureList = new List<IFeature>();
            foreach (var featureIDI in featureIDs)
            {
                var featureI = _UIProgram?.Features?.Where(feature => feature.FeatureID == featureIDI).FirstOrDefault();
                if (featureI != null)
                {
                    featureList.Add(featureI);
                }
            }

            // This step may also rewrite featureIDs in place, keeping the caller's ID list in step
            // with the returned features.
            featureList = ProcessZeroNoiseLevel(featureIDs, featureList);

            return featureList;
        }

        /// <summary>
        /// When the list holds TSG.NoiseLevel with a current value of "0", TSG is shown as off: the
        /// ID list shrinks to TSG.Enabled, and a single cloned TSG.Enabled feature set to false is
        /// returned.
        /// </summary>
        private List<IFeature> ProcessZeroNoiseLevel(List<string> featureIDs, List<IFeature> featuresList)
        {
            // Lists with zero or one feature come back unchanged, so a lone TSG.Enabled (the
            // TSG-off case from GenerateFeatureIDs) never reaches the noise check.
            if (featuresList == null ||
                featuresList.Count <= 1)
            {
                return featuresList;
            }

            // Compares the string form of the current value, so only a value whose ToString is
            // exactly "0" triggers the collapse.
            var validateFeature = featuresList.Where(f => f.FeatureID == "TSG.NoiseLevel" && ((Feature)f).CurrentFeatureValue.ToString() == "0")
                   .FirstOrDefault();

            if (validateFeature == null)
            {
                return featuresList;
            }

            // If the program has no TSG.Enabled feature, a blank one carrying just the ID is
            // created, so there is still something to clone.
            var tsgEnabled = featuresList.Where(f => f.FeatureID == "TSG.Enabled").FirstOrDefault() as Feature;
            if (tsgEnabled == null)
            {
                tsgEnabled = new Feature() { FeatureID = "TSG.Enabled" };
            }

            // Mutates the caller's list: afterwards it holds only TSG.Enabled, matching the one
            // feature returned.
            featureIDs.Clear();
            featureIDs.Add("TSG.Enabled");

            // Cloning leaves the program's own TSG.Enabled feature untouched; only the copy is
            // forced to false, in both its current and typed value.
            Feature temp = tsgEnabled.Clone() as Feature;
            temp.CurrentFeatureValue = false.ToString();
            temp.FeatureValue = false;

            return new List<IFeature>() { temp };
        }

        /// <summary>
        /// Chooses rows from live feature values. TSG.Enabled is always included. When it is true,
        /// the mic, noise and steering rows follow, then either balance-related or max-volume rows,
        /// then either NaturalSound gains or filter and modulation rows. For example, enabled with
        /// no MicTSGBalance, both MaxVol features and NaturalSound Off gives 10 IDs.
        /// </summary>
        protected override List<string> GenerateFeatureIDs()
        {
            List<string> featureIDs = new List<string>();

            featureIDs.Add("TSG.Enabled");

            var tsgEnabled = _UIProgram?.Features?.Where(feature => feature.FeatureID == "TSG.Enabled").FirstOrDefault();
            // Casts FeatureValue to bool; when TSG.Enabled is absent or false, only that one ID is
            // returned.
            if (tsgEnabled != null && (bool)tsgEnabled.FeatureValue == true)
            {
                featureIDs.Add("TSG.MicEnabled");
                featureIDs.Add("TSG.NoiseLevel");
                featureIDs.Add("TSG.Steering");

                var tsgMicTSGBalance = _UIProgram?.Features?.Where(feature => feature.FeatureID == "TSG.MicTSGBalance").FirstOrDefault();
                // Presence of MicTSGBalance selects the balance branch; otherwise only the
                // max-volume pair is considered.
                if (tsgMicTSGBalance != null)
                {
                    var tsgSteering = _UIProgram?.Features?.Where(feature => feature.FeatureID == "TSG.Steering").FirstOrDefault();
                    // TSG.Steering was already listed above; the environmental steering row is
                    // added only when the program has no TSG.Steering feature, and its value is
                    // cached for GetFeatureValue.
                    if(tsgSteering == null)
                    {
                        var envSteering = _UIProgram?.Features?.Where(feature => feature.FeatureID == "Tsg.EnvironmentalSteeringEnabled").FirstOrDefault();
                        if (envSteering != null)
                        {
                            featureIDs.Add("Tsg.EnvironmentalSteeringEnabled");
                            _TsgEnvSteering = (bool)envSteering.FeatureValue;
                        }
                    }
                    var mute = _UIProgram?.Features?.Where(feature => feature.FeatureID == "TSG.TSGRemoteControlMute").FirstOrDefault();
                    // When remote-control mute is true, the mute row takes the place of the
                    // balance row; a null or false value shows balance instead.
                    if (mute != null && mute.FeatureValue != null && (bool)mute.FeatureValue == true)
                    {
                        featureIDs.Add("TSG.TSGRemoteControlMute");
                    }
                    else
                    {
                        featureIDs.Add("TSG.MicTSGBalance");
                    }
                }
                else
                {
                    var tsgMaxVolIncrease = _UIProgram?.Features?.Where(feature => feature.FeatureID == "TSG.MaxVolIncrease").FirstOrDefault();
                    var tsgMaxVolDecrease = _UIProgram?.Features?.Where(feature => feature.FeatureID == "TSG.MaxVolDecrease").FirstOrDefault();

                    // Both max-volume features must exist; if only one is present, neither is
                    // added.
                    if (tsgMaxVolIncrease != null && tsgMaxVolDecrease != null)
                    {
                        featureIDs.Add("TSG.MaxVolIncrease");
                        featureIDs.Add("TSG.MaxVolDecrease");
                    }
                }

                var tsgNaturalSoundEnabled = _UIProgram?.Features?.Where(feature => feature.FeatureID == "TSG.NaturalSound").FirstOrDefault();

                // Reads the NaturalSound value as an IFeatureValue; any value ID other than "Off"
                // shows NaturalSound and its three band gains, otherwise the filter and modulation
                // rows are shown.
                if (tsgNaturalSoundEnabled != null &&
                    ((IFeatureValue)tsgNaturalSoundEnabled.FeatureValue).FeatureValueId != "Off")
                {
                    featureIDs.Add("TSG.NaturalSound");
                    featureIDs.Add("TSG.NSLowGain");
                    featureIDs.Add("TSG.NSMiddleGain");
                    featureIDs.Add("TSG.NSHighGain");
                }
                else
                {
                    featureIDs.Add("TSG.LowPassFilterFreq");
                    featureIDs.Add("TSG.HighPassFilterFreq");
                    featureIDs.Add("TSG.ModulationLevel");
                    featureIDs.Add("TSG.ModulationSpeed");
                }
            }

            return featureIDs;
        }
        /// <summary>
        /// Appends one STEREO row only when the ShowInstrumentE2EComm preference is true, both
        /// programs exist, TSG is enabled on both sides and this side's NaturalSound is not Off;
        /// otherwise no row is added.
        /// </summary>
        void GenerateStereoTableRow()
        {
            var isE2eInstrOpen = this._PreferenceService.GetValue<bool>("ShowInstrumentE2EComm");

            if (!isE2eInstrOpen)
            {
                return;
            }

            // Defaults to OFF; ON also requires matching NaturalSound value IDs on both sides, a
            // true E2E.TSG.EnvironmentalSynchronized feature and ear-to-ear enabled in the
            // session.
            var valueText = GetString(RunTimeStringIDs.OFF);
            if (_UIProgram != null && _UIProgramOtherSide != null)
            {
                var tsgEnabledFeature = _UIProgram?.Features?.Where(feature => feature.FeatureID == "TSG.Enabled").FirstOrDefault();
                var tsgEnabledFeatureOtherSide = _UIProgramOtherSide?.Features?.Where(feature => feature.FeatureID == "TSG.Enabled").FirstOrDefault();
                if (tsgEnabledFeature != null && (bool)tsgEnabledFeature.FeatureValue == true &&
                    tsgEnabledFeatureOtherSide != null && (bool)tsgEnabledFeatureOtherSide.FeatureValue == true)
                {
                    var tsgNaturalSoundEnabled = _UIProgram?.Features?.Where(feature => feature.FeatureID == "TSG.NaturalSound").FirstOrDefault();
                    var tsgNaturalSoundEnabledOtherSide = _UIProgramOtherSide?.Features?.Where(feature => feature.FeatureID == "TSG.NaturalSound").FirstOrDefault();
                    if (tsgNaturalSoundEnabled != null &&
                        ((IFeatureValue)tsgNaturalSoundEnabled.FeatureValue).FeatureValueId != "Off")
                    {
                        if (tsgNaturalSoundEnabledOtherSide != null &&
                            ((IFeatureValue)tsgNaturalSoundEnabled.FeatureValue).FeatureValueId == ((IFeatureValue)tsgNaturalSoundEnabledOtherSide.FeatureValue).FeatureValueId)
                        {
                            var envSteer = _UIProgram?.Features?.Where(feature => feature.FeatureID == "E2E.TSG.EnvironmentalSynchronized").FirstOrDefault();
                            if(envSteer != null)
                            {
                                if(this._SessionProperties.IsEarToEarEnabled && (bool)envSteer.FeatureValue == true)
                                {
                                    valueText = GetString(RunTimeStringIDs.ON);
                                }
                            }
                        }

                        // The row is still added, showing OFF, when the sides differ, as long as
                        // this side's NaturalSound is not Off.
                        var row = new TableRowViewModel()
                        {
                            RowHeader = GetString(RunTimeStringIDs.STEREO),
                            Values = new List<object>()
                        };
                        row.Values.Add(valueText);

                        TableViewModel.TableRows.Add(row);
                    }
                }
            }
        }

        /// <summary>
        /// Special-cases two feature IDs and passes everything else, including a null feature, to
        /// the base formatting.
        /// </summary>
        protected override ObjectName GetFeatureValue(IFeature feature)
        {
            if (feature != null)
            {
                if (feature.FeatureID == "TSG.ModulationLevel")
                {
                    return GetTsgModulationAmplitudeFeatureValue(feature);
                }
                else if (feature.FeatureID == "Tsg.EnvironmentalSteeringEnabled" && _TsgEnvSteering != null)
                {
                    // Environmental steering is labelled from the value cached in
                    // GenerateFeatureIDs, not from the feature passed in.
                    return GetTsgEnvSteeringValue(feature);
                }
            }

            return base.GetFeatureValue(feature);
        }

        /// <summary>
        /// Returns string 6775 only when the cached value is true; false returns string 1763.
        /// </summary>
        ObjectName GetTsgEnvSteeringValue(IFeature feature)
        {
            if (_TsgEnvSteering == true)
            {
                return GetString("6775");
            }
            else
            {
                return this.GetString("1763");
            }
        }

        /// <summary>
        /// Maps the value's RatatoskID to a label; "Off" and any unrecognised ID both show OFF.
        /// </summary>
        ObjectName GetTsgModulationAmplitudeFeatureValue(IFeature feature)
        {
            switch (((FeatureValue)feature.FeatureValue).RatatoskID)
            {
                case "Off":
                    return this.GetString(RunTimeStringIDs.OFF);
                case "Mild":
                    return this.GetString("9199"); // Mild
                case "Moderate":
                    return this.GetString("9200"); // Moderate
                case "Strong":
                    return this.GetString("9201"); // Strong
                default:
                    return this.GetString(RunTimeStringIDs.OFF);
            }
        }

        /// <summary>
        /// IDs looked up through GetString for the stereo row and the modulation Off label.
        /// </summary>
        internal static class RunTimeStringIDs
        {
            public const string ON = "5302";
            public const string OFF = "5952";
            public const string STEREO = "9703";
        }
    }
}
