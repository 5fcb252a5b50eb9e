/*
 * Builds the rows of a tinnitus sound generator section for a printout as title/value pairs in
 * SettingValuePairs, reading a dictionary of features keyed by feature id. The constructor
 * registers the local string ids, sets the header, decides visibility, then fills the rows.
 * Filling adds the enabled row first and stops there when that feature is false or absent.
 * Otherwise the natural sound feature selects one of two row sets, and the same pass sets
 * IsNatSounds, IsTsgSync and NatSoundSelected as side effects. PrintStereo can append one more row
 * afterwards.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Common.Validation;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.DomainFeature.Interfaces;
using CyveZo.Fuse.DomainFeatures;
using CyveZo.Fuse.Library.StringService;

namespace CyveZo.Fuse.UI.CustomControls
{
    public class TSGPrintSectionViewModel : PrintSectionViewModelBase
    {
        /// <summary>
        /// The caller's dictionary of features by id, held by reference; every lookup below reads
        /// it, and a missing id gives false or skips the row.
        /// </summary>
        private readonly Dictionary<string, IFeature> _Features;

        private readonly ArgumentValidator _Validator = new ArgumentValidator();

        /// <summary>
        /// Ids of display strings; AddStrings registers them with the base before any GetString
        /// call, so the constructor must keep that order.
        /// </summary>
        private static class LocalStrings
        {
            public const string TinnitusSectionHeader = "6800";

            public const string TSGLowFreqTitle = "6797";
            public const string TSGHighFreqTitle = "6798";
            public const string TSGNoiseLevel = "6799";
            public const string TSGEnabled = "5692";
            public const string TSGAmplitudeModulation = "5700";
            public const string TSGModulationSpeed = "1753";
            public const string TSGSoundLevelAdjustment = "1755";
            public const string HiMicrophone = "5695";
            public const string On = "2883";
            public const string Off = "2882";

            public const string NaturalSounds = "8612";
            public const string BeachWaves = "8614";
            public const string Brook = "8615";
            public const string IdyllicBeach = "8616";
            public const string OceanSurf = "8617";
            public const string WavesOnShore = "8618";
            public const string OceanWaves = "8619";
            public const string LowCut = "8622";
            public const string BandCut = "8623";
            public const string HighCut = "8624";
            public const string StereoOff = "8626";
            public const string StereoOn = "8627";
        }

        public bool IsNatSounds { get; private set; }

        public bool IsTsgSync { get; private set; }
        public string NatSoundSelected { get; private set; }

        public TSGPrintSectionViewModel(DispenserPrintData printData,
            IActiveProduct product,
            Dictionary<string, IFeature> featureList,
            IStringServiceManager strService,
            ISession session) : base(strService)
        {
            _Validator.VerifyParamsNonNull(printData,
                featureList,
                strService,
                session);

            _Features = featureList;

            // Must run before the header and rows are built, since both look up these ids.
            AddStrings(typeof(LocalStrings));
            SetTSGSectionHeader();
            CalculateAndSetSectionVisibility(printData, product, _Features);
            // Reset before filling rows, because only the natural sound row sets it.
            NatSoundSelected = null;
            PopulateSettingValuesPairsList();
        }

        private void PopulateSettingValuesPairsList()
        {
            SettingValuePairs = new ObservableCollection<Tuple<ObjectName, ObjectName>>();


            AddBooleanOnOffValueToFeatureValueList("TSG.Enabled", LocalStrings.TSGEnabled);

            // When TSG.Enabled is false or missing, the section holds just that one row, and
            // IsNatSounds and IsTsgSync stay false.
            var isTSGEnabled = GetBooleanFeatureValueFromFeatureListByFeatureID("TSG.Enabled");
            if (!isTSGEnabled)
                return;


            var booleanFeatures = BuildOnOffFeatureListForTSGPrintSection();

            foreach (var booleanFeature in booleanFeatures)
            {
                AddBooleanOnOffValueToFeatureValueList(booleanFeature.Key, booleanFeature.Value);
            }


            var featureList = BuildFeatureListForTSGPrintSection();


            foreach (var newfeature in featureList)
            {
                AddFeatureToListByName(newfeature.Key, newfeature.Value);
            }
        }


        private void SetTSGSectionHeader()
        {
            SectionHeader = GetString(LocalStrings.TinnitusSectionHeader);
        }

        /// <summary>
        /// Resolves featureId to the On or Off text; an absent feature reads as false and prints
        /// Off.
        /// </summary>
        private void AddBooleanOnOffValueToFeatureValueList(string featureId, string featureValue)
        {
            var isEnabled = GetBooleanFeatureValueFromFeatureListByFeatureID(featureId);
            var name = GetString(featureValue);
            AddItemToFeatureValueList(isEnabled ? GetString(LocalStrings.On) : GetString(LocalStrings.Off), name);
        }

        private Dictionary<string, string> BuildOnOffFeatureListForTSGPrintSection()
        {
            var myDictionary = new Dictionary<string, string>
            {
                {"TSG.MicEnabled", LocalStrings.HiMicrophone}
            };

            return myDictionary;
        }

        /// <summary>
        /// All four checks must pass; a null ProgramData, TSGProgramSettings or product, or an
        /// empty feature list, collapses the section. Rows are still built either way.
        /// </summary>
        private void CalculateAndSetSectionVisibility(DispenserPrintData printData,
            IActiveProduct product,
            Dictionary<string, IFeature> featurelist)
        {
            if (ProgramSectionVisibleInPreferences(printData)
                && TSGSectionIsVisibleInPreferences(printData)
                && ProductHasTsg(product)
                && FeatureListHasFeatures(featurelist))
            {
                SectionVisibility = Visibility.Visible;
                return;
            }
            SectionVisibility = Visibility.Collapsed;
        }

        private bool ProgramSectionVisibleInPreferences(DispenserPrintData printData)
        {
            return printData.ProgramData != null && printData.ProgramData.Show;
        }
        private bool FeatureListHasFeatures(Dictionary<string, IFeature> featurelist)
        {
            return featurelist.Count > 0;
        }
        private bool ProductHasTsg(IActiveProduct product)
        {
            return product != null && product.HasTsg;
        }

        private bool TSGSectionIsVisibleInPreferences(DispenserPrintData printData)
        {
            return printData.TSGProgramSettings != null && printData.TSGProgramSettings.Show;
        }

        private Dictionary<string, string> BuildFeatureListForTSGPrintSection()
        {
            Dictionary<string, string> myDictionary;
            // Defaults to "Off", so a missing natural sound feature picks the filter and
            // modulation rows.
            var natSoundsValue = "Off";
            if (_Features.ContainsKey("TSG.NaturalSound"))
            {
                var natSound = _Features.First(t => t.Key == "TSG.NaturalSound");
                // The feature's value must be a FeatureValue here; its FeatureValueId, not its
                // display text, is compared with "Off".
                var featureValue = natSound.Value.Value as FeatureValue;
                natSoundsValue = featureValue.FeatureValueId;
            }
            if (natSoundsValue != "Off")
            {
                // Natural sound rows replace the filter and modulation rows; both sets share the
                // steering and noise level rows.
                IsNatSounds = true;
                myDictionary = new Dictionary<string, string>
                {
                    {"TSG.Steering", LocalStrings.TSGSoundLevelAdjustment},
                    {"TSG.NoiseLevel", LocalStrings.TSGNoiseLevel},
                    {"TSG.NaturalSound", LocalStrings.NaturalSounds},
                    {"TSG.NSLowGain", LocalStrings.LowCut},
                    {"TSG.NSMiddleGain", LocalStrings.BandCut},
                    {"TSG.NSHighGain", LocalStrings.HighCut}
                };
            }
            else
            {
                IsNatSounds = false; 
                myDictionary = new Dictionary<string, string>
                {
                    {"TSG.HighPassFilterFreq", LocalStrings.TSGLowFreqTitle},
                    {"TSG.LowPassFilterFreq", LocalStrings.TSGHighFreqTitle},
                    {"TSG.ModulationLevel", LocalStrings.TSGAmplitudeModulation},
                    {"TSG.ModulationSpeed", LocalStrings.TSGModulationSpeed},
                    {"TSG.Steering", LocalStrings.TSGSoundLevelAdjustment},
                    {"TSG.NoiseLevel", LocalStrings.TSGNoiseLevel}
                };
            }

            // Read on every build regardless of branch; false when the feature is absent.
            IsTsgSync =  GetBooleanFeatureValueFromFeatureListByFeatureID("E2E.TSG.EnvironmentalSynchronized");
            return myDictionary;
        }

        private void AddFeatureToListByName(string featureid, string featureTitleStringID)
        {
            // Features not in the dictionary return null and add no row, so listed ids may be
            // missing for a given product.
            var fv = GetFeatureValueFromFeatureListByFeatureID(featureid);
            if (fv != null)
            {
                var title = GetString(featureTitleStringID);
                AddItemToFeatureValueList(fv, title);
            }
        }

        private bool GetBooleanFeatureValueFromFeatureListByFeatureID(string featureID)
        {
            bool retVal = false;
            if (_Features.ContainsKey(featureID))
            { 
                // The stored value must be a boxed bool, otherwise the unboxing cast throws.
                retVal = (bool)_Features.First(t => t.Key == featureID).Value.Value;
            }

            return retVal;
        }

        private ObjectName GetFeatureValueFromFeatureListByFeatureID(string featureID)
        {
            ObjectName retVal = null;
            if (_Features.ContainsKey(featureID))
            {
                var item = _Features.First(t => t.Key == featureID);
                // The display text defaults to the value's ToString; only the natural sound
                // feature is remapped below.
                var fv = item.Value.Value.ToString();
                if(featureID == "TSG.NaturalSound") {
                    var natSoundFv = item.Value.Value as FeatureValue;
                    var natSoundFvId = natSoundFv.FeatureValueId;
                    // Takes the text after the first dot of the value id, so an id "a.b" gives
                    // "b", which keys NSIDsByFeatures. An id with no dot, or with its dot at index
                    // 0, keeps the ToString text. The indexer throws if the suffix is not a key.
                    var lastDot = natSoundFvId.IndexOf('.');
                    if(lastDot > 0) {
                       var featureValueId = natSoundFvId.Substring(lastDot + 1);
                        var strID = CyveZo.Fuse.Common.TsgProfileIds.NSIDsByFeatures[featureValueId];
                      // Single throws unless exactly one loaded string has the mapped id, so that
                      // id must be among those in Strings.
                      var nsObn = Strings.Values.Where(obn => obn.StringID.ToString() == strID).Single();
                      fv = nsObn.StringValue;
                      // Records the resolved name text for callers once the rows are built.
                      NatSoundSelected = fv;
                    }
                }
                // The value text is wrapped in an ObjectName with id -1.
                retVal = new ObjectName(-1, fv);
            }

            return retVal;
        }

        /// <summary>
        /// Parameters come value-first, but the tuple stores the title as Item1 and the value as
        /// Item2, matching PrintStereo.
        /// </summary>
        private void AddItemToFeatureValueList(ObjectName fv, ObjectName title)
        {
            SettingValuePairs.Add(new Tuple<ObjectName, ObjectName>(
                title,
                fv));
        }
        /// <summary>
        /// Appends a row whose title is the stereo on or off text and whose value is an empty
        /// ObjectName; each call adds another row at the end.
        /// </summary>
        public void PrintStereo(bool bFlag)
        {
           ObjectName stereoTitle = bFlag ? GetString(LocalStrings.StereoOn) : GetString(LocalStrings.StereoOff);
           ObjectName empty = new ObjectName();
            SettingValuePairs.Add(new Tuple<ObjectName, ObjectName>(
            stereoTitle,
            empty));
        }
    }
}
