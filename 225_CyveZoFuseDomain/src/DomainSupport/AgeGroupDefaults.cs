/*
 * Builds the pediatric defaults for one fitting mode: one program preference per preset index 0
 * through 6, a list of frequent environments with preset feature values, a fitting target rule and
 * a set of hearing instrument option flags. The constructor fills the default environment IDs and
 * option flags from PediatricPreferencesConstants for the mode, then reads the rule ID and a
 * filtered copy of the target rule from Session.Instance. SetupPresetIncludesExcludes has to run
 * before SetEnvironments, because the program lists are filtered through the include and exclude
 * lists it stores. IsModified and CancelChanges both compare each Value with its DefaultValue
 * across the same four groups, so anything set here is recorded as its own default.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.DomainSupport;
using CyveZo.Fuse.Domain.DomainSupport;
using CyveZo.Fuse.Domain;
using CyveZo.Fuse.Library.StringService;
using CyveZo.Fuse.Support;
using System.Collections.ObjectModel;
using CyveZo.Fuse.DomainFeatures;

namespace CyveZo.Fuse.Domain.DomainSupport
{
    /// <summary>
    /// holds default values for the age group
    /// </summary>
    public class AgeGroupDefaults
    {
        /// <summary>
        /// Inclusive upper bound, so every preset loop runs over indexes 0..6, which is seven
        /// programs.
        /// </summary>
        const short MaxPresetIndex = 6;

        ClientFittingMode _FittingMode;
        List<Environment> _FrequentEnvironments = new List<Environment>();
        /// <summary>
        /// Rows match an environment ID in column 0; the last two columns hold a feature ID and a
        /// feature value ID.
        /// </summary>
        string[,] _EnvironmentFeatureDefaults;
        /// <summary>
        /// Replaced from the mode's constants on each SetEnvironments call; an empty list keeps
        /// every environment out of FrequentEnvironments.
        /// </summary>
        List<string> _FrequentEnvironmentDesired = new List<string>();
        ObservableCollection<ObjectName> _ProgramNames = new ObservableCollection<ObjectName>();
        ObservableCollection<ObjectName> _HearingInstrumentNames = new ObservableCollection<ObjectName>();
        /// <summary>
        /// Preset index to the environment ID that InitializeMembers picks as that program's
        /// default.
        /// </summary>
        Dictionary<short, string> _DefaultEnvironments = new Dictionary<short, string>();
        Dictionary<short, long> _EnvironmetExcludes = new Dictionary<short, long>();
        Dictionary<short, List<string>> _PresetEnvironmentExcludes = new Dictionary<short, List<string>>();
        Dictionary<short, List<string>> _PresetEnvironmentIncludes = new Dictionary<short, List<string>>();
        bool _IsEVFTEnabled;
        List<PreferenceEnum> _ProgramPreferences = new List<PreferenceEnum>();
        /// <summary>
        /// Stays at this value when the session has no PediatricTargetRule preference.
        /// </summary>
        int _FittingRuleID = 7;
        List<PreferenceBool> _HearingInsrtumentOptionPreferences = new List<PreferenceBool>();
        readonly IStringServiceManager _StringServiceManager;
        /// <summary>
        /// Built by InitializeFittingRules from the session's TargetRule preference, with values
        /// that lack pediatric fit support removed.
        /// </summary>
        PreferenceEnum _TargetRule; 
  
        /// <summary>
        /// C'tor for Age Group Defaults
        /// </summary>
        /// <param name="FittingMode"></param>
        /// <param name="strManager"></param>
        public AgeGroupDefaults(ClientFittingMode FittingMode, IStringServiceManager strManager)
        {
            // Every name this class builds comes from the string manager, so a null one is
            // rejected up front.
            if (strManager == null)
            {
                throw new ArgumentNullException("strManager", "String Manager cannot be null");
            }

            _StringServiceManager = strManager;
            // The mode has to be set before InitializeToDefaults, because every constants lookup
            // is keyed by it.
            _FittingMode = FittingMode;
            if (FittingMode == ClientFittingMode.EVFT)
            {
                _IsEVFTEnabled = true;
            }
            InitializeToDefaults();
            // The rule ID has to be read before InitializeFittingRules, which selects the rule
            // value whose ID matches FittingRuleID.
            InitializeFittingRuleFromMarketsPref();
            InitializeFittingRules();
        }

        /// <summary>
        /// Sets the environments 
        /// </summary>
        /// <param name="environments"></param>
        public void SetEnvironments(List<Environment> environments)
        {
            // Both steps append to ProgramPreferences, ProgramNames and FrequentEnvironments
            // rather than replacing them.
            InitializeMembers(environments);
            IntitializeFrequentEnvironements(environments);           
        }
        /// <summary>
        /// Stores per-preset environment ID lists that CanAddEnvironmenttoProgramList consults. A
        /// null argument leaves the matching dictionary as it was. The lists are stored by
        /// reference, and the exclude lists are extended in place.
        /// </summary>
        public void SetupPresetIncludesExcludes(Dictionary<short, List<string>> envExcludes, Dictionary<short, List<string>> envIncludes)
        { 
            if (envExcludes != null)
            {
                PresetEnvironmentExcludes.Clear();
                List<string> environmentsToAddToExclusionsList = null;
                // The mode's default exclusion IDs are merged into every preset's exclusion list
                // so that they can never be offered.
                if (PediatricPreferencesConstants.DefaultEnvironmentExclusionList[_FittingMode] != null)
                {
                    environmentsToAddToExclusionsList = PediatricPreferencesConstants.DefaultEnvironmentExclusionList[_FittingMode].ToList();
                }

                foreach (short key in envExcludes.Keys)
                {
                    List<string> envIDs = envExcludes[key];
                    // A preset whose exclude list is null stays null and gets none of the mode
                    // defaults, so for that preset it acts as if no exclude entry were present.
                    if (envIDs != null && environmentsToAddToExclusionsList != null && environmentsToAddToExclusionsList.Count > 0)
                    {
                        foreach (string envToExclude in environmentsToAddToExclusionsList)
                        {
                            if (!envIDs.Contains(envToExclude))
                            {
                                // The Contains check keeps the list free of duplicates when the
                                // caller already lists a default exclusion.
                                envIDs.Add(envToExclude);
                            }
                        }
                    }
                    PresetEnvironmentExcludes.Add(key, envIDs);
                }
            }
            if (envIncludes != null)
            {
                // The dictionary was cleared first, so Add cannot hit a duplicate key.
                PresetEnvironmentIncludes.Clear();
                foreach (short key in envIncludes.Keys)
                {
                    List<string> envIDs = envIncludes[key];
                    PresetEnvironmentIncludes.Add(key, envIDs);
                }
            }
        }/// <summary>
        /// Initializes the default preferences
        /// </summary>
        void InitializeToDefaults()
        {
            // When the mode has no default list, DefaultEnvironments stays empty, and a later
            // InitializeMembers lookup by preset index would fail.
            string[] defaultEnvs = PediatricPreferencesConstants.DefaultEnvironmentList[_FittingMode];
            if (defaultEnvs != null)
            {
                DefaultEnvironments.Clear();
                // The mode's array needs at least seven entries, one for each preset.
                for (short i = 0; i <= MaxPresetIndex; i++)
                {
                    DefaultEnvironments.Add(i, defaultEnvs[i]);
                }
            }
            InitializeHearingInstrumentOptions();
        }

        /// <summary>
        /// Determines if the environment can be added to the environment list
        /// </summary>
        /// <param name="envID"></param>
        /// <param name="presetIndex"></param>
        /// <returns></returns>
        private bool CanAddEnvironmenttoProgramList(string envID, short presetIndex)
        {
            // Starts at false, so an environment appears in a program only when that preset has an
            // include or an exclude list.
            bool canAdd = false;
            if (!string.IsNullOrEmpty(envID) && presetIndex >= 0 && presetIndex <= MaxPresetIndex)
            {
                if (PresetEnvironmentExcludes.ContainsKey(presetIndex) && PresetEnvironmentExcludes[presetIndex] != null)
                {
                    // With only an exclude list, anything not listed is allowed. For example,
                    // preset 2 excluding ["DAI"] accepts "Restaurant" and rejects "DAI".
                    canAdd = !PresetEnvironmentExcludes[presetIndex].Contains(envID);
                }
                if (PresetEnvironmentIncludes.ContainsKey(presetIndex) && PresetEnvironmentIncludes[presetIndex] != null)
                {
                    // An include list overrides the exclude result completely: when it is present,
                    // only the IDs it lists are allowed.
                    canAdd = PresetEnvironmentIncludes[presetIndex].Contains(envID) ? true : false;
                }
            }
            return canAdd;
        }

        /// <summary>
        /// Creates "No Environment" preference for the Program
        /// </summary>
        /// <returns></returns>
        PreferenceValue CreateNoEnvionmentPrefValue()
        {
            // The "None" entry lets a program be left without an environment; its ID is what
            // InitializeMembers and consumers compare against.
            PreferenceValue val = new PreferenceValue(SourcePreference.Pediatrics)
            {
                ID = "None",
                Name = _StringServiceManager.GetString("2861")
            };
            return val;
        }

        /// <summary>
        /// Creates the PreferenceEnum for the program
        /// </summary>
        /// <param name="presetIndex"></param>
        /// <returns></returns>
        PreferenceEnum CreatePrefereceEnum(short presetIndex)
        {
            PreferenceEnum prefEnum = null;
            // Out-of-range indexes return null, and InitializeMembers skips those presets.
            if (presetIndex >= 0 && presetIndex <= MaxPresetIndex)
            {
                long progNameId = PediatricPreferencesConstants.ProgramNameStringIDs[presetIndex];
                prefEnum = new PreferenceEnum();
                ObjectName progName = null;
                // A preset whose name ID is not positive still gets a PreferenceEnum but no name,
                // so ProgramNames can end up shorter than ProgramPreferences.
                if (prefEnum != null && progNameId > 0)
                {
                    progName = _StringServiceManager.GetString(progNameId.ToString());
                    _ProgramNames.Add(progName);
                    prefEnum.Name = progName;
                }
            }
            return prefEnum;
        }

        /// <summary>
        /// Determines if the environment can be added to the frequent environment list
        /// </summary>
        /// <param name="environmentID"></param>
        /// <returns></returns>
        private bool CanBeAddedToFrequenctEnvironmentList(string environmentID)
        {
            bool found = false;
            if (_FrequentEnvironmentDesired != null && _FrequentEnvironmentDesired.Count > 0)
            {
                // "Multi-talker" is matched under the "Restaurant" ID, so either one qualifies
                // when "Restaurant" is desired.
                if (environmentID == "Multi-talker")
                {
                    environmentID = "Restaurant";
                }
                found = _FrequentEnvironmentDesired.Contains(environmentID);
            }
            return found;
        }

        /// <summary>
        /// Sets the default feature values for the environment feature
        /// </summary>
        /// <param name="env"></param>
        private void SetEnvironmentFeatureDefaultValues(Environment env)
        {
            if (env != null && _EnvironmentFeatureDefaults != null)
            {
                // GetUpperBound returns the last index, not a count, so the row loop below is
                // inclusive.
                int envDefaultRowCount = _EnvironmentFeatureDefaults.GetUpperBound(0);
                // This is the last column index. For a three-column table it is 2, so the feature
                // ID comes from column 1 and the value ID from column 2.
                int envDefaultColCount = _EnvironmentFeatureDefaults.GetUpperBound(1);
                // Multi-talker shares Restaurant's default rows.
                string envID = (env.ID == "Multi-talker") ? "Restaurant" : env.ID;
                for (int i = 0; i <= envDefaultRowCount; i++)
                {
                    // Every matching row is applied, so one environment can receive defaults for
                    // several features.
                    if (_EnvironmentFeatureDefaults[i, 0] == envID)
                    {
                        string featureId = _EnvironmentFeatureDefaults[i, envDefaultColCount - 1];
                        string featureValueId = _EnvironmentFeatureDefaults[i, envDefaultColCount];
                        // Rows that name a feature or value the environment lacks are ignored
                        // quietly.
                        if (env.Features.ContainsKey(featureId))
                        {
                            Feature feature = env.Features[featureId];
                            if (feature.Values.ContainsKey(featureValueId))
                            {
                                FeatureValue value = feature.Values[featureValueId] as FeatureValue;
                                if (value != null)
                                {
                                    // Setting both makes the preset look unmodified to IsModified,
                                    // and it becomes the target of CancelChanges.
                                    feature.Value = feature.DefaultFeatureValue = value;
                                }
                            }
                        }
                    }
                }
            }
        }/// <summary>
        /// Create the environment list for the age group
        /// </summary>
        /// <param name="environments"></param>
        private void IntitializeFrequentEnvironements(List<Environment> environments)
        {
            if (PediatricPreferencesConstants.DefaultFrequentEnvironmentList[_FittingMode] != null)
            {
                _FrequentEnvironmentDesired = PediatricPreferencesConstants.DefaultFrequentEnvironmentList[_FittingMode].ToList();
            }
            // When the mode has no table, the previous table (if any) is kept, and
            // SetEnvironmentFeatureDefaultValues does nothing while it is null.
            if (PediatricPreferencesConstants.EnvrionmentFeatureDefaults[_FittingMode] != null)
            {
                _EnvironmentFeatureDefaults = PediatricPreferencesConstants.EnvrionmentFeatureDefaults[_FittingMode];
            }
            if (environments != null && environments.Count > 0 && _FrequentEnvironmentDesired != null)
            {
                foreach (Environment env in environments)
                {
                    if (this.CanBeAddedToFrequenctEnvironmentList(env.ID))
                    {
                        // The caller's Environment object is renamed in place, using the same
                        // string IDs as the program value names in InitializeMembers.
                        if (env.ID == "Restaurant" || env.ID == "DAIPlusM" || env.ID == "Multi-talker")
                        {
                            env.Name = env.ID == "DAIPlusM" ? _StringServiceManager.GetString("6751") : _StringServiceManager.GetString("6875");
                        }
                        SetEnvironmentFeatureDefaultValues(env);
                        // The same Environment instances the caller passed in are added and
                        // modified here, not copies.
                        _FrequentEnvironments.Add(env);
                    }
                }
            }
        }/// <summary>
        /// Initializes the HearingInstrument options
        /// </summary>
        void InitializeHearingInstrumentOptions()
        {
            // Cleared first so the option list always matches the constants' keys exactly.
            HearingInstrumentOptions.Clear();

            foreach (string hearingInstrumentOptionName in PediatricPreferencesConstants.HearingInstrumentNameStringIDs.Keys)
            {
                // The dictionary key acts as both the string-service ID and the preference ID.
                ObjectName stringName = _StringServiceManager.GetString(hearingInstrumentOptionName);
                _HearingInstrumentNames.Add(stringName);

                PreferenceBool preferenceBool = new PreferenceBool
                {
                    ID = hearingInstrumentOptionName,
                    Name = stringName,
                    Type = PreferenceDataType.BOOL,
                    DefaultValue = false,
                    Value = false,
                    Source = SourcePreference.Pediatrics
                };

                PediatricHIFeatures feature = PediatricPreferencesConstants.HearingInstrumentNameStringIDs[hearingInstrumentOptionName];
                //if feature is ITESolo and not evft then we enable this feature
                if (feature == PediatricHIFeatures.ITESolo && _FittingMode != ClientFittingMode.EVFT)
                {
                    preferenceBool.Value = true;
                    preferenceBool.DefaultValue = true;
                }
                //if evft we enable all features but ITESolo
                if (_FittingMode == ClientFittingMode.EVFT && feature != PediatricHIFeatures.ITESolo)
                {
                    preferenceBool.Value = true;
                    preferenceBool.DefaultValue = true;
                }

                HearingInstrumentOptions.Add(preferenceBool);
            }
        }/// <summary>
        /// Reinitialize fitting rules from preference
        /// </summary>
        public void ReInitializeFittingRules()
        {
            // Clearing the rule forces InitializeFittingRules to clone a fresh copy from the
            // session instead of re-filtering the existing one.
            _TargetRule = null;

            InitializeFittingRules();
        }
        /// <summary>
        /// Initializes the rule id to pediatric target rule 
        /// </summary>
        void InitializeFittingRuleFromMarketsPref()
        {
            // This expects Value to be set and its ID to name a FittingRuleTypes member;
            // Enum.Parse throws otherwise. The enum's numeric value becomes the rule ID.
            PreferenceEnum prefEnum = Session.Instance.FindPreference("PediatricTargetRule") as PreferenceEnum;
            if (prefEnum != null)
            {
                FittingRuleTypes enumValue = (FittingRuleTypes)Enum.Parse(typeof(FittingRuleTypes), prefEnum.Value.ID.ToString());
                _FittingRuleID = (Int32)enumValue;
            }
        }

        /// <summary>
        /// Initializes the fitting rules to the preference in the program
        /// </summary>
        void InitializeFittingRules()
        {
            // An existing rule is reused, so the FittingRuleID setter only re-selects among the
            // already filtered values.
            if (_TargetRule == null)
            {
                PreferenceEnum prefEnum = Session.Instance.FindPreference("TargetRule") as PreferenceEnum;
                if (prefEnum != null)
                {
                    // Filtering and selection below act on the object Utils.Clone returns, not on
                    // the session's preference.
                    _TargetRule = Utils.Clone(prefEnum) as PreferenceEnum;
                }
            }
            if (_TargetRule != null)
            {
                // Only RulePreferenceValue entries without pediatric support are removed; entries
                // of other types stay.
                _TargetRule.Values.RemoveAll(pv => pv is RulePreferenceValue && !((RulePreferenceValue)pv).IsPediatricFitSupported);

                // With an ID of 7, both Finds below look for the value whose ID is "7". When there
                // is no match, both DefaultValue and Value become null.
                int fittingRuleID = FittingRuleID;
                _TargetRule.DefaultValue = _TargetRule.Values.Find(pv => pv.ID == fittingRuleID.ToString());
                _TargetRule.Value = _TargetRule.Values.Find(pv => pv.ID == fittingRuleID.ToString());
            }
        }/// <summary>
        /// Initializes the age group defaults for program
        /// </summary>
        /// <param name="environments"></param>
        void InitializeMembers(List<Environment> environments)
        {
            // A null or empty list creates no program preferences at all.
            if (environments != null && environments.Count > 0)
            {                        
                for (short i = 0; i <= MaxPresetIndex; i++)
                {
                    PreferenceEnum prefEnum = CreatePrefereceEnum(i);
                    if (prefEnum != null)
                    {
                        prefEnum.Values = new List<PreferenceValue>();
                        short inCarEnvironment = ((short)EnvironmentPresets.InCar);
                        short wirelessStreamEnvironment = ((short)EnvironmentPresets.WirelessStreaming);
                        PreferenceValue prefVal;
                        // Preset 0 and the in-car and wireless-streaming presets get no "None"
                        // option, so they always select an actual environment; all other presets
                        // start with "None".
                        if (i != 0 && i != wirelessStreamEnvironment && i != inCarEnvironment)
                        {
                            PreferenceValue prefValNoEnv = CreateNoEnvionmentPrefValue();
                            prefEnum.Values.Add(prefValNoEnv);
                        }

                        foreach (Environment env in environments)
                        {
                            // All-around binaural environments are never offered, whatever the
                            // include and exclude lists say.
                            if (!DataConversions.IsAllAroundBinaural(env) && CanAddEnvironmenttoProgramList(env.ID, i))
                            {
                                PreferenceValue val = new PreferenceValue(SourcePreference.Pediatrics)
                                {
                                    ID = env.ID
                                };

                                // These three IDs use the same string-service names that
                                // IntitializeFrequentEnvironements gives the environments
                                // themselves.
                                if (env.ID == "Restaurant" || env.ID == "Multi-talker" || env.ID == "DAIPlusM")
                                {
                                    val.Name = env.ID == "DAIPlusM" ? _StringServiceManager.GetString("6751") : _StringServiceManager.GetString("6875");
                                }
                                else
                                {
                                    val.Name = env.Name;
                                }
                                prefEnum.Values.Add(val);
                            }
                        }
                        // This needs an entry for every preset index, which InitializeToDefaults
                        // provides only when the mode has a default list.
                        string defaultSelection = DefaultEnvironments[i];
                        prefVal = prefEnum.Values.Find(p => p.ID == defaultSelection);
                        // A Restaurant default falls back to Multi-talker when only the latter was
                        // offered, which matches how frequent environments treat the two as one.
                        if (prefVal == null && defaultSelection == "Restaurant")
                        {
                            defaultSelection = "Multi-talker";
                            prefVal = prefEnum.Values.Find(p => p.ID == defaultSelection);
                        }
                        if (prefVal != null)
                        {
                            prefEnum.DefaultValue = prefVal;
                            prefEnum.Value = prefVal;
                        }
                        else //Just in case the above find didn't match any of the values passed in that exist in Fuse.
                        {
                            // The fallback is "None" when it was added, otherwise the first
                            // allowed environment, or null when nothing was allowed.
                            prefEnum.DefaultValue = prefEnum.Value = prefEnum.Values.FirstOrDefault();
                        }
                        this.ProgramPreferences.Add(prefEnum);
                    }
                }
            }
        }


        /// <summary>
        /// Gets the feature is may be enabled
        /// </summary>
        public bool IsEVFTEnabled { get { return _IsEVFTEnabled; } }

        /// <summary>
        /// Dictionary of the the default environment for index
        /// </summary>
        public Dictionary<short, string> DefaultEnvironments { get { return _DefaultEnvironments; } set { _DefaultEnvironments = value; } }
        /// <summary>
        /// Dictionary of the excluded environments for index
        /// </summary>
        public Dictionary<short, long> EnvironmetExcludes { get { return _EnvironmetExcludes; } set { _EnvironmetExcludes = value; } }
        /// <summary>
        /// Dictionary of the excluded environments (e.g. Pediatric Research features) for index
        /// </summary>
        public Dictionary<short, List<string>> PresetEnvironmentExcludes { get { return _PresetEnvironmentExcludes; } set { _PresetEnvironmentExcludes = value; } }
        /// <summary>
        /// Dictionary of the included environments for index
        /// </summary>
        public Dictionary<short, List<string>> PresetEnvironmentIncludes { get { return _PresetEnvironmentIncludes; } set { _PresetEnvironmentIncludes = value; } }        

        /// <summary>
        /// The Prefereneces for the environments are exposed via
        /// the property
        /// </summary>
        public List<PreferenceEnum> ProgramPreferences { get { return this._ProgramPreferences; } set { this._ProgramPreferences = value; } }
        /// <summary>
        /// Fitting Rule Id
        /// </summary>
        public Int32 FittingRuleID { get { return _FittingRuleID; } set { this._FittingRuleID = value; InitializeFittingRules(); } }
        /// <summary>
        /// Targetrule
        /// </summary>
        public PreferenceEnum TargetRule { get { return this._TargetRule; } set { this._TargetRule = value; } }
        /// <summary>
        /// Preselected environment for the Age Group
        /// </summary>
        public List<Environment> FrequentEnvironments { get { return _FrequentEnvironments; } }
        /// <summary>
        /// Program names for the binding in the UI
        /// </summary>
        public ObservableCollection<ObjectName> ProgramNames { get { return _ProgramNames; } }
        /// <summary>
        /// hearing instrument list for the ui binding
        /// </summary>
        public ObservableCollection<ObjectName> HearingInstrumentNames { get { return _HearingInstrumentNames; } }
        /// <summary>
        /// HearingInstrument Option preferences
        /// </summary>
        public List<PreferenceBool> HearingInstrumentOptions { get { return this._HearingInsrtumentOptionPreferences; } set { this._HearingInsrtumentOptionPreferences = value; } }

        /// <summary>
        /// Determines if more then two dais are in the age group defaults environment preferences
        /// </summary>
        /// <returns></returns>
        public bool IsMorethanTwoDaiSelected()
        {
            bool found = false;
            int count = 0;
            // Both "DAI" and "DAIPlusM" count. For example, two DAI programs and one DAIPlusM
            // program give 3, which is more than 2, so the result is true.
            foreach (PreferenceEnum pEnum in this.ProgramPreferences)
            {
                if (pEnum.Value != null)
                {
                    if (pEnum.Value.ID == "DAIPlusM" || pEnum.Value.ID == "DAI")
                    {
                        count++;
                    }
                }
            }
            if (count > 2)
            {
                found = true;
            }

            return found;
        }

        /// <summary>
        /// Determines if any values in the defaults are modified
        /// </summary>
        /// <returns></returns>
        public bool IsModified()
        {
            // Checks stop at the first difference, in this order: target rule, programs, frequent
            // environment features, instrument options. TargetRule must be non-null here.
            if (TargetRule.DefaultValue != TargetRule.Value)
            {
                return true;
            }

            if (ProgramPreferences.Where(pref => !pref.IsDefaultSameAsValue()) != null)
            {
                // Any program whose value differs from its default counts as a modification.
                int count = ProgramPreferences.Where(pref => !pref.IsDefaultSameAsValue()).Count();
                if (count > 0)
                {
                    return true;
                }
            }
            bool isModified = false;
            // Find in which frequent environment, a change is made to environment feature by user
            foreach (Environment env in this.FrequentEnvironments)
            {
                foreach (string featureId in env.Features.Keys)
                {
                    Feature envFeature = env.Features[featureId];
                    if (envFeature.DefaultFeatureValue != envFeature.Value)
                    {
                        isModified = true;
                        break;
                    }
                }
                // Stops the outer loop once one changed feature is found.
                if (isModified) { break; }
            }
            if (!isModified)
            {
                // Find if any changes are done in HearingInstrumentOptions
                foreach (PreferenceBool hearingInstOption in this.HearingInstrumentOptions)
                {
                    if (!hearingInstOption.IsDefaultSameAsValue())
                    {
                        isModified = true;
                        break;
                    }
                }
            }
            return isModified;
        }
        /// <summary>
        /// On cancel action, changes made will be updated to its default values
        /// </summary>
        public void CancelChanges()
        {   
            // Each of the four groups IsModified checks is reset to the defaults recorded at
            // setup. Feature defaults come from SetEnvironmentFeatureDefaultValues.
            if (TargetRule.DefaultValue != TargetRule.Value)
            {
                TargetRule.Value = TargetRule.DefaultValue;
            }

            foreach (PreferenceEnum pref in ProgramPreferences)
            {
                if (!pref.IsDefaultSameAsValue())
                {
                    pref.Value = pref.DefaultValue;
                }   
            }

            foreach (PreferenceBool hearingInstOption in this.HearingInstrumentOptions)
            {
                if (!hearingInstOption.IsDefaultSameAsValue())
                {
                    hearingInstOption.Value = hearingInstOption.DefaultValue;
                }
            }

            // Find in which frequent environment, a change is made to environment feature by user
            foreach (Environment env in this.FrequentEnvironments)
            {
                foreach (string featureId in env.Features.Keys)
                {
                    Feature envFeature = env.Features[featureId];
                    if (envFeature.DefaultFeatureValue != envFeature.Value)
                    {
                        envFeature.Value = envFeature.DefaultFeatureValue;                        
                    }
                }                
            }
        }

        /// <summary>
        /// Gets the specified environment's feature based on environment name and feature id
        /// </summary>
        public Feature GetEnvironmentFeature(string environmentName, string featureID)
        {
            Feature envFeature = null;

            // The environment is matched on ID, not on display name, and only among
            // FrequentEnvironments.
            Environment env = FrequentEnvironments.Find(ev => ev.ID == environmentName);
            // Returns null when the environment or the feature is missing, so callers must check
            // before use.
            if (env != null && env.ContainsFeatureWithId(featureID))
            {               
                envFeature = env.Features[featureID];
            }

            return envFeature;
        }
    }

}
