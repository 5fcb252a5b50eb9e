/*
 * Keeps pediatric fitting preferences for the Infant, Toddler and Preschool age groups, plus an
 * nHL-to-eHL correction curve, loading them from an XML file and writing changes back to it.
 * LoadPreferences runs a fixed sequence: it builds the default curve from constants, loads the
 * storage object, builds fresh age-group defaults from the domain's environments, and then
 * overlays the stored values. On save, each age group is written only if it reports itself
 * modified. After each changed item is recorded, its default is set equal to its current value, so
 * later saves record only newer changes. The class also holds per-ear preset dictionaries that it
 * never fills itself; it only clears them and checks their counts.
 */
using System.Collections.Generic;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.DataStorage;
using CyveZo.Fuse.DomainSupport;
using CyveZo.Fuse.Domain.DomainSupport;

namespace CyveZo.Fuse.Domain
{
    public class PediatricsPreferences
    {
        #region Private membervariables

        /// <summary>
        /// Stays null until LoadPreferences loads it or SavePreferences creates an empty one. The
        /// same instance is reused on every save, so stored age groups persist across saves.
        /// </summary>
        private PediatricPrefStorage _PediatricPrefStorage = null;
        private readonly CyveZo.Fuse.Library.StringService.IStringServiceManager _StringServiceManager;

        /// <summary>
        /// The default curve is built from constants. The current curve starts as its clone, may be
        /// replaced from storage, and is later edited in place by the CurrentnHLToeHL setter.
        /// </summary>
        private SysCurve _DefaultnHLToeHL;
        private SysCurve _CurrentnHLToeHL;
        /// <summary>
        /// The one path used for both loading and saving. After the parameterless constructor it is
        /// empty, and a save then passes that empty path to the storage helper.
        /// </summary>
        private string _XMLFILE;

        /// <summary>
        /// Only InitializeFromDomain fills this, with the Infant, Toddler and Preschool keys.
        /// Indexing it with any other mode throws KeyNotFoundException, in both the storage overlay
        /// and AddAgeGroupStorage.
        /// </summary>
        private Dictionary<ClientFittingMode, AgeGroupDefaults> _DefaultAgeGroupSettings = new Dictionary<ClientFittingMode, AgeGroupDefaults>();
        /// <summary>
        /// None of these eight per-ear dictionaries is populated by this class. Callers fill them
        /// through the setters or by mutating the returned instances; the class only clears them
        /// and reads their counts.
        /// </summary>
        private Dictionary<short, List<string>> _RightPresetEnvironmentExcludes = new Dictionary<short, List<string>>();
        private Dictionary<short, List<string>> _LeftPresetEnvironmentExcludes = new Dictionary<short, List<string>>();
        private Dictionary<short, List<string>> _RightPresetEnvironmentIncludes = new Dictionary<short, List<string>>();
        private Dictionary<short, List<string>> _LeftPresetEnvironmentIncludes = new Dictionary<short, List<string>>();
        private Dictionary<short, string> _LeftPresetEnvironmentIDS = new Dictionary<short, string>();
        private Dictionary<short, string> _RightPresetEnvironmentIDS = new Dictionary<short, string>();
        private Dictionary<string, long> _RightEnvironmentNameStringIds = new Dictionary<string, long>();
        private Dictionary<string, long> _LeftEnvironmentNameStringIds = new Dictionary<string, long>();

        #endregion Private membervariables

        /// <summary>
        /// Leaves both curves null, so set CurrentnHLToeHL only after LoadPreferences has run. The
        /// setter writes into the existing curve object rather than replacing it.
        /// </summary>
        public PediatricsPreferences()
        {
            _XMLFILE = string.Empty;
            _CurrentnHLToeHL = null;
            _DefaultnHLToeHL = null;

            _StringServiceManager = Config.ConfigMan.Instance.StrServiceManager;
        }

        /// <summary>
        /// Chains to the parameterless constructor first, so the string service manager is
        /// available when InitializeFromDomain names age groups and environments.
        /// </summary>
        public PediatricsPreferences(string xmlFileName)
            : this()
        {
            LoadPreferences(xmlFileName);
        }

        /// <summary>
        /// Order matters. The constant curves must exist before storage can replace them.
        /// InitializeFromDomain must recreate the age-group entries before
        /// InitializeValuesFromStorage overlays stored choices onto them.
        /// </summary>
        public void LoadPreferences(string xmlFileName)
        {
            _XMLFILE = xmlFileName;

            InitializenHLToeHLCorrections();
            // The result is null-checked in InitializeValuesFromStorage and SavePreferences, so a
            // null storage simply leaves every value at its domain default.
            _PediatricPrefStorage = PediatricPrefStorageHelper.LoadStorage(xmlFileName);
            InitializeFromDomain();
            InitializeValuesFromStorage();
        }

        /// <summary>
        /// Overlays one stored age group onto its defaults. Each value goes into both DefaultValue
        /// and Value, so the group reads as unmodified afterwards. Stored entries that match no
        /// available option are skipped silently.
        /// </summary>
        private void InitializeAgeGroupDefaultsFromStorage(AgeGroupStorage storageAgeGroup)
        {
            if (storageAgeGroup != null)
            {
                // The stored AgeGroupID is cast straight to the enum, so it must equal the numeric
                // value of Infant, Toddler or Preschool for the lookup below to succeed.
                var fittingMode = (ClientFittingMode) storageAgeGroup.AgeGroupID;

                AgeGroupDefaults ageGroupDefaults = _DefaultAgeGroupSettings[fittingMode];

                if (ageGroupDefaults != null)
                {
                    ageGroupDefaults.FittingRuleID = storageAgeGroup.FittingRuleID;
                    // Target rule value IDs are strings, compared with the stored integer's string
                    // form; for example, FittingRuleID 3 matches only a value whose ID is "3".
                    if (ageGroupDefaults.TargetRule != null)
                    {
                        // Find the PrefVal based on the storage for the prefEnum
                        PreferenceValue prefValTR = ageGroupDefaults.TargetRule.Values.Find(pv => pv.ID ==  storageAgeGroup.FittingRuleID.ToString());
                        if (prefValTR != null)
                        {
                            ageGroupDefaults.TargetRule.DefaultValue = prefValTR;
                            ageGroupDefaults.TargetRule.Value = prefValTR;
                        }
                    }

                    // Each option ID is mapped through a constants table to a feature enum; an ID
                    // missing from that table throws KeyNotFoundException.
                    foreach (PreferenceBool prefBool in ageGroupDefaults.HearingInstrumentOptions)
                    {
                        PediatricHIFeatures hiFeature = PediatricPreferencesConstants.HearingInstrumentNameStringIDs[prefBool.ID];
                        bool value = storageAgeGroup.GetHIFeatureValue(hiFeature);
                        
                        prefBool.DefaultValue = value;
                        prefBool.Value = value;
                    }

                    if (storageAgeGroup.Programs != null)
                    {
                        foreach (ProgramStorage prgStorage in storageAgeGroup.Programs)
                        {
                            // PresetIndex is used as a position in ProgramPreferences.
                            // AddAgeGroupStorage saves that same position, so a change to program
                            // slot N reloads into slot N.
                            PreferenceEnum prefEnum = ageGroupDefaults.ProgramPreferences[prgStorage.PresetIndex];

                            if (prefEnum != null)
                            {
                                PreferenceValue prefValEnv = prefEnum.Values.Find(pv => pv.ID == prgStorage.EnvironmentID);
                                if (prefValEnv != null)
                                {
                                    prefEnum.DefaultValue = prefValEnv;
                                    prefEnum.Value = prefValEnv;
                                }
                            }
                        }
                    }

                    if (storageAgeGroup.Environments != null)
                    {
                        foreach (EnvironmentStorage envStorage in storageAgeGroup.Environments)
                        {
                            // We need to update the feature values for the environment. We find environment by envStorage.ID
                            Environment env = ageGroupDefaults.FrequentEnvironments.Find(frequentEnv => frequentEnv.ID == envStorage.ID);
                            if (env != null)
                            {
                                if (envStorage.Features != null)
                                {
                                    foreach (FeatureStorage featureStorage in envStorage.Features)
                                    {
                                        // Features and values absent from the current environment
                                        // are ignored, including features that
                                        // InitializeEnvironmentFeatures has removed.
                                        if (env.Features.ContainsKey(featureStorage.ID))
                                        {
                                            CyveZo.Fuse.DomainFeatures.Feature feature = env.Features[featureStorage.ID];
                                            if (feature.Values.ContainsKey(featureStorage.ValueID))
                                            {
                                                feature.DefaultFeatureValue = feature.Values[featureStorage.ValueID];
                                                feature.Value = feature.Values[featureStorage.ValueID];
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns false when any age group's current target rule value has this ID, meaning the
        /// rule is still in use. A null or empty ID is always reported as removable.
        /// </summary>
        public bool CanRemoveTargetRule(string targetRuleID)
        {
            bool isRemovable = true;
            if (!string.IsNullOrEmpty(targetRuleID))
            {
                foreach (ClientFittingMode key in _DefaultAgeGroupSettings.Keys)
                {
                    if (key != ClientFittingMode.None)
                    {
                        AgeGroupDefaults ageGroupDefaults = _DefaultAgeGroupSettings[key];
                        if (ageGroupDefaults != null)
                        {
                            if (ageGroupDefaults.TargetRule.Value.ID == targetRuleID)
                            {
                                isRemovable = false;
                                break;
                            }
                        }
                    }
                }
            }
            return isRemovable;
        }

        /// <summary>
        /// Each stored curve replaces the constant-based one only when storage actually contains
        /// it; otherwise the curves built by InitializenHLToeHLCorrections remain.
        /// </summary>
        private void InitializeValuesFromStorage()
        {
            if (_PediatricPrefStorage != null)
            {
                // U11CC - Load custom CurrentnHLToeHL if present
                if (_PediatricPrefStorage.CurrentnHLtoEHL != null)
                {
                    _CurrentnHLToeHL = _PediatricPrefStorage.GetCurrentnHLToeHL();
                }
                // U11CC - Load custom DefaultnHLToeHL it present
                if (_PediatricPrefStorage.DefaultnHLtoEHL != null)
                {
                    _DefaultnHLToeHL = _PediatricPrefStorage.GetDefaultnHLtoEHL();
                }

                foreach (AgeGroupStorage ageGroup in _PediatricPrefStorage.AgeGroups)
                {
                    InitializeAgeGroupDefaultsFromStorage(ageGroup);
                }
            }
        }

        /// <summary>
        /// Pairs frequencies and corrections by position: the first frequency gets correction [0],
        /// the second gets [1], and so on. The correction table therefore needs at least as many
        /// entries as ExtendedTargetFrequencies.
        /// </summary>
        private void InitializenHLToeHLCorrections()
        {
            _DefaultnHLToeHL = new SysCurve(CurveTypes.FineTuning_nHLToeHL);

            int index = 0;
            foreach (double freq in FittingRuleConstants.ExtendedTargetFrequencies)
            {
                SysCurvePoint freqDiff = new SysCurvePoint(freq, FittingRuleConstants.DSLnHLToeHLCorrections[index++]);
                _DefaultnHLToeHL.Pairs.Add(freq, freqDiff);
            }

            if (_DefaultnHLToeHL != null)
            {
                // Current starts as a clone, so edits to the current curve leave the default curve
                // intact.
                _CurrentnHLToeHL = _DefaultnHLToeHL.Clone() as SysCurve;
            }
        }

        /// <summary>
        /// Adapts one cloned environment for pediatric use. The ref parameter is never reassigned,
        /// so every change lands on the object the caller passed in.
        /// </summary>
        private void InitializeEnvironmentFeatures(ref Environment env)
        {
            if (env != null)
            {
                if (env.ID == "Basic")
                {
                    // The display name for "Basic" depends on the default power band
                    // configuration: Configuration2 uses one string ID and any other configuration
                    // uses the other.
                    if (Session.Instance.FittingRuleManager.DefaultPowerBandConfiguration == PowerBands.Configuration2)
                    {
                        env.Name = _StringServiceManager.GetString(PediatricPreferencesConstants.AllAroundBasicStringinSolus);
                    }
                    else
                    {
                        env.Name = _StringServiceManager.GetString(PediatricPreferencesConstants.AllAroundStringID);
                    }
                }

                foreach (string featureID in env.Features.Keys)
                {
                    CyveZo.Fuse.DomainFeatures.Feature feature = env.Features[featureID];
                    if (feature.NeedsBinaural)
                    {
                        // Need to remove values for the feature that needs binaural
                        List<string> featureValuesToRemove = new List<string>();
                        foreach (CyveZo.Fuse.DomainFeatures.FeatureValue fv in feature.Values.Values)
                        {
                            if (fv.NeedsBinaural)
                            {
                                featureValuesToRemove.Add(fv.FeatureValueId);
                            }
                        }
                        if (featureValuesToRemove.Count > 0)
                        {
                            foreach (string fvKey in featureValuesToRemove)
                            {
                                feature.Values.Remove(fvKey);
                            }
                        }
                        featureValuesToRemove.Clear();
                        featureValuesToRemove = null;
                    }
                    // Resetting Value to the default makes each age group start from the feature's
                    // default. Later differences then come only from the stored overlay or from
                    // user edits.
                    if (feature != null && feature.DefaultFeatureValue != null)
                    {
                        feature.Value = feature.DefaultFeatureValue;
                    }
                }

                // Excluded features are dropped last, so they never appear in FrequentEnvironments
                // and are never saved or overlaid.
                foreach (string excludeFeatureID in PediatricPreferencesConstants.FeaturesExclusionList)
                {
                    if (env.Features.ContainsKey(excludeFeatureID))
                    {
                        env.Features.Remove(excludeFeatureID);
                    }
                }
            }
        }

        public SysCurve DefaultnHLToeHL
        {
            get { return _DefaultnHLToeHL; }
        }

        public SysCurve CurrentnHLToeHL
        {
            get { return _CurrentnHLToeHL; }
            // Copies the points into the existing curve object, so any holder of the current curve
            // reference sees the new points, and then saves all preferences at once. Assigning
            // null does nothing and does not save.
            set
            {
                if (value != null)
                {
                    _CurrentnHLToeHL.Pairs.Clear();
                    _CurrentnHLToeHL.CopyPairs(value);
                    SavePreferences();
                }
            }
        }

        /// <summary>
        /// Each setter replaces the whole dictionary instance, so references obtained earlier from
        /// the getter stop tracking this object.
        /// </summary>
        public Dictionary<short, List<string>> RightPresetEnvironmentExcludes
        {
            get { return _RightPresetEnvironmentExcludes; }
            set { _RightPresetEnvironmentExcludes = value; }
        }

        public Dictionary<short, List<string>> LeftPresetEnvironmentExcludes
        {
            get { return _LeftPresetEnvironmentExcludes; }
            set { _LeftPresetEnvironmentExcludes = value; }
        }

        public Dictionary<short, List<string>> RightPresetEnvironmentIncludes
        {
            get { return _RightPresetEnvironmentIncludes; }
            set { _RightPresetEnvironmentIncludes = value; }
        }

        public Dictionary<short, List<string>> LeftPresetEnvironmentIncludes
        {
            get { return _LeftPresetEnvironmentIncludes; }
            set { _LeftPresetEnvironmentIncludes = value; }
        }

        public Dictionary<short, string> LeftPresetEnvironmentIDS
        {
            get { return _LeftPresetEnvironmentIDS; }
            set { _LeftPresetEnvironmentIDS = value; }
        }

        public Dictionary<short, string> RightPresetEnvironmentIDS
        {
            get { return _RightPresetEnvironmentIDS; }
            set { _RightPresetEnvironmentIDS = value; }
        }

        public Dictionary<string, long> RightEnvironmentNameStringIds
        {
            get { return _RightEnvironmentNameStringIds; }
            set { _RightEnvironmentNameStringIds = value; }
        }

        public Dictionary<string, long> LeftEnvironmentNameStringIds
        {
            get { return _LeftEnvironmentNameStringIds; }
            set { _LeftEnvironmentNameStringIds = value; }
        }

        /// <summary>
        /// BOTH_EARS clears both sides; NO_EARS or any other value clears nothing.
        /// </summary>
        public void ClearAdultPresetsBackup(EarSide side)
        {
            if (side == EarSide.LEFT_EAR || side == EarSide.BOTH_EARS)
            {
                LeftPresetEnvironmentIncludes.Clear();
                LeftPresetEnvironmentExcludes.Clear();
                LeftPresetEnvironmentIDS.Clear();
                LeftEnvironmentNameStringIds.Clear();
            }
            if (side == EarSide.RIGHT_EAR || side == EarSide.BOTH_EARS)
            {
                RightPresetEnvironmentIncludes.Clear();
                RightPresetEnvironmentExcludes.Clear();
                RightPresetEnvironmentIDS.Clear();
                RightEnvironmentNameStringIds.Clear();
            }
        }

        /// <summary>
        /// True only for a single ear that has at least one include or exclude entry and at least
        /// one ID entry. For example, left with 2 excludes, 0 includes and 1 ID gives true; with no
        /// IDs it gives false. BOTH_EARS and NO_EARS always give false.
        /// </summary>
        public bool IsAdultPresetsBackedUpAlready(EarSide side)
        {
            bool isBackedUp = false;
            if (side != EarSide.BOTH_EARS && side != EarSide.NO_EARS)
            {
                if (side == EarSide.LEFT_EAR)
                {
                    isBackedUp = (LeftPresetEnvironmentIncludes.Count > 0 || LeftPresetEnvironmentExcludes.Count > 0) && (LeftPresetEnvironmentIDS.Count > 0);
                }
                else
                {
                    isBackedUp = (RightPresetEnvironmentIncludes.Count > 0 || RightPresetEnvironmentExcludes.Count > 0) && (RightPresetEnvironmentIDS.Count > 0);
                }
            }

            return isBackedUp;
        }

        /// <summary>
        /// Returns null for None, for any mode not loaded, and before InitializeFromDomain has
        /// added entries.
        /// </summary>
        public AgeGroupDefaults GetAgeGroupDefaults(ClientFittingMode clientFittingMode)
        {
            if (_DefaultAgeGroupSettings != null && _DefaultAgeGroupSettings.ContainsKey(clientFittingMode))
            {
                return _DefaultAgeGroupSettings[clientFittingMode];
            }

            return null;
        }

        /// <summary>
        /// Asks each loaded age group to rebuild its fitting rules; the None key is skipped.
        /// </summary>
        public void UpdateFittingRuleChanges()
        {
            foreach (ClientFittingMode fittingMode in _DefaultAgeGroupSettings.Keys)
            {
                if (fittingMode != ClientFittingMode.None)
                {
                    AgeGroupDefaults ageGroupDefaults = _DefaultAgeGroupSettings[fittingMode];

                    if (ageGroupDefaults != null)
                    {
                        ageGroupDefaults.ReInitializeFittingRules();
                    }
                }
            }
        }

        /// <summary>
        /// Builds three fresh AgeGroupDefaults from the product catalog's latest environments,
        /// loading the catalog first if needed. Each environment is cloned three times, so each age
        /// group owns separate copies and a feature change in one group cannot show up in another.
        /// </summary>
        public void InitializeFromDomain()
        {
            if (!CyveZo.Fuse.DomainSupport.ProductCatalog.Instance.IsLoaded)
            {
                CyveZo.Fuse.DomainSupport.ProductCatalog.Instance.LoadProductCatalog();
            }

            // Query the domain for environments and its features
            List<Environment> environments = Config.ConfigMan.Instance.LoadEnvironmentsAndItsFeaturesFromLatestAlgoPackage(null) as List<Environment>;

            Dictionary<short, List<string>> environmentIncludes = new Dictionary<short, List<string>>();
            Dictionary<short, List<string>> environmentExcludes = new Dictionary<short, List<string>>();
            // The loader fills both dictionaries through ref, and the same pair is then handed to
            // all three age groups.
            Config.ConfigMan.Instance.LoadProgramEnvironmentIncludeExcludeList(ref environmentIncludes, ref environmentExcludes);

            // Now we have the environments which also contains the features and its values
            // We leverage the environments and prepare it for Pediatrics requirement.
            // Create frequent environments that can bind to the combobox in the environments listview
            if (environments != null)
            {
                AgeGroupDefaults infant = new AgeGroupDefaults(ClientFittingMode.Infant, _StringServiceManager);
                AgeGroupDefaults toddler = new AgeGroupDefaults(ClientFittingMode.Toddler, _StringServiceManager);
                AgeGroupDefaults preschool = new AgeGroupDefaults(ClientFittingMode.Preschool, _StringServiceManager);

                // Initializes the programs from the environment includes/excludes
                infant.SetupPresetIncludesExcludes(environmentIncludes, environmentExcludes);
                toddler.SetupPresetIncludesExcludes(environmentIncludes, environmentExcludes);
                preschool.SetupPresetIncludesExcludes(environmentIncludes, environmentExcludes);

                List<Environment> infantEnvironments = new List<Environment>();
                List<Environment> toddlerEnvironments = new List<Environment>();
                List<Environment> persholEnvironments = new List<Environment>();

                foreach (Environment env in environments)
                {
                    // We need to tweak certain item before we add it to preferences.
                    Environment env1 = env.Clone() as Environment;
                    Environment env2 = env.Clone() as Environment;
                    Environment env3 = env.Clone() as Environment;

                    InitializeEnvironmentFeatures(ref env1);
                    InitializeEnvironmentFeatures(ref env2);
                    InitializeEnvironmentFeatures(ref env3);

                    infantEnvironments.Add(env1);
                    toddlerEnvironments.Add(env2);
                    persholEnvironments.Add(env3);
                }

                infant.SetEnvironments(infantEnvironments);
                toddler.SetEnvironments(toddlerEnvironments);
                preschool.SetEnvironments(persholEnvironments);

                //U11CC Add New Age groupDefaults
                if (_DefaultAgeGroupSettings.Count > 0)
                {
                    _DefaultAgeGroupSettings.Clear();
                }
                _DefaultAgeGroupSettings.Add(ClientFittingMode.Infant, infant);
                _DefaultAgeGroupSettings.Add(ClientFittingMode.Toddler, toddler);
                _DefaultAgeGroupSettings.Add(ClientFittingMode.Preschool, preschool);
            }
        }

        #region Save

        /// <summary>
        /// Creates an empty storage if nothing was loaded. It then writes both curves, merges each
        /// age group's changes, and writes everything to _XMLFILE.
        /// </summary>
        public void SavePreferences()
        {
            if (_PediatricPrefStorage == null)
            {
                _PediatricPrefStorage = new PediatricPrefStorage();
            }

            //U11CC store the custom nHLToeHL curve to the pediatric data storage class
            if (_PediatricPrefStorage != null)
            {
                _PediatricPrefStorage.SetCurrentnHLToeHL(_CurrentnHLToeHL);
                _PediatricPrefStorage.SetDefaultnHLToeHL(_DefaultnHLToeHL);

                AddAgeGroupStorage(ClientFittingMode.Infant);
                AddAgeGroupStorage(ClientFittingMode.Toddler);
                AddAgeGroupStorage(ClientFittingMode.Preschool);

                PediatricPrefStorageHelper.StorePreferences(_PediatricPrefStorage, _XMLFILE);
            }
        }

        /// <summary>
        /// Records one age group's changes into storage, reusing any stored group already there so
        /// earlier entries are kept. Nothing is written unless IsModified is true. Each changed
        /// item's default is then set to its value so it is not recorded twice.
        /// </summary>
        private void AddAgeGroupStorage(ClientFittingMode fittingMode)
        {
            if (fittingMode == ClientFittingMode.None)
                return;

            AgeGroupDefaults ageGroupDefaults = _DefaultAgeGroupSettings[fittingMode];
            AgeGroupStorage storageAgeGroup = null;
            if (ageGroupDefaults != null && ageGroupDefaults.IsModified())
            {
                storageAgeGroup = _PediatricPrefStorage.GetAgeGroupStorage(fittingMode);
                if (storageAgeGroup == null)
                {
                    storageAgeGroup = new AgeGroupStorage(fittingMode, ageGroupDefaults.FittingRuleID);
                }
                if (storageAgeGroup != null)
                {
                    // TargetRule
                    if (ageGroupDefaults.TargetRule != null && ageGroupDefaults.TargetRule.DefaultValue != ageGroupDefaults.TargetRule.Value)
                    {
                        // The target rule ID string is parsed as a FittingRuleTypes name or
                        // number; for example, "3" parses to 3. An ID that matches neither makes
                        // Enum.Parse throw ArgumentException.
                        ageGroupDefaults.FittingRuleID = (int) System.Enum.Parse(typeof (FittingRuleTypes), ageGroupDefaults.TargetRule.Value.ID.ToString());
                        storageAgeGroup.FittingRuleID = ageGroupDefaults.FittingRuleID;
                        ageGroupDefaults.TargetRule.DefaultValue = ageGroupDefaults.TargetRule.Value;
                    }

                    // Programs - good to haves
                    short idx = 0;
                    foreach (PreferenceEnum prefEnum in ageGroupDefaults.ProgramPreferences)
                    {
                        if (!prefEnum.IsDefaultSameAsValue())
                        {
                            ProgramStorage prgStorage = new ProgramStorage();
                            prgStorage.PresetIndex = idx;
                            prgStorage.EnvironmentID = prefEnum.Value.ID.ToString();
                            storageAgeGroup.AddProgram(prgStorage);
                            prefEnum.DefaultValue = prefEnum.Value;
                        }

                        ++idx;
                    }

                    // Environment feature values
                    foreach (Environment environment in ageGroupDefaults.FrequentEnvironments)
                    {
                        // The EnvironmentStorage is created lazily on the first changed feature,
                        // so environments with no changes add nothing to storage.
                        EnvironmentStorage envStorage = null;

                        foreach (string featureKey in environment.Features.Keys)
                        {
                            CyveZo.Fuse.DomainFeatures.Feature frequentFeature = environment.Features[featureKey] as CyveZo.Fuse.DomainFeatures.Feature;

                            if (frequentFeature.Value != null && frequentFeature.DefaultFeatureValue != null && frequentFeature.Value != null && frequentFeature.DefaultFeatureValue != frequentFeature.Value)
                            {
                                if (envStorage == null)
                                {
                                    envStorage = new EnvironmentStorage(environment.ID);
                                }

                                CyveZo.Fuse.DomainFeatures.FeatureValue fValue = frequentFeature.Value as CyveZo.Fuse.DomainFeatures.FeatureValue;

                                if (fValue != null)
                                {
                                    FeatureStorage featureStorage = new FeatureStorage(featureKey,
                                        fValue.FeatureValueId,
                                        fValue.FeatureValueName.ToString());
                                    envStorage.Features.Add(featureStorage);
                                }

                                // The default is moved to the current value even when that value
                                // is not a FeatureValue and nothing was recorded for it.
                                frequentFeature.DefaultFeatureValue = frequentFeature.Value;
                            }

                        }

                        if (envStorage != null)
                        {
                            storageAgeGroup.AddEnvironment(envStorage);
                        }
                    }

                    // HearingInstrumentOptions
                    foreach (PreferenceBool hiPref in ageGroupDefaults.HearingInstrumentOptions)
                    {
                        PediatricHIFeatures feature = PediatricPreferencesConstants.HearingInstrumentNameStringIDs[hiPref.ID];
                        storageAgeGroup.SetHIFeature(feature, hiPref.Value);
                        hiPref.DefaultValue = hiPref.Value;
                    }

                    _PediatricPrefStorage.AddAgeGroup(storageAgeGroup);
                }
            }
        }

        #endregion Save

    }
}
