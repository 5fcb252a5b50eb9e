/*
 * Keeps one in-memory list of Preference objects, merged from registered providers and guarded by
 * a single lock, and answers lookups, typed reads and saves against it. LoadPreferences asks each
 * provider in registration order, merges the results into a copy of the current list, swaps that
 * copy in, initializes every entry and then aligns the two target-rule preferences.
 * LoadConditionalPreferences only overwrites Value and Values on ids that are already loaded, so
 * it has an effect only after LoadPreferences. Saves and edit resets send the same set of
 * preferences to every provider at once. Custom-rule moving in ProcessPediatricDefaultTargetRule
 * only sees values already wrapped as RulePrefValue, which InitializeTargetRules provides.
 */
using DRANOZA.Fitting.Preferences.Common;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.FittingRules.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace DRANOZA.Fitting.Preferences.Implementations
{
    public class PreferenceService : IPreferenceService
    {

        /// <summary>
        /// One lock for both lists; callers copy under it and then enumerate or await outside it,
        /// so provider calls never run while the lock is held.
        /// </summary>
        private readonly object _preferencesSync = new object();
        private const string _TargetRuleId = "TargetRule";
        private const string _PediatricRargetRuleId = "PediatricTargetRule";

        /// <summary>
        /// Kept in registration order; LoadPreferences applies providers in that order, so for a
        /// shared id the last provider's Value is the one that remains.
        /// </summary>
        private List<IPreferenceProvider> _PreferenceProviders = new List<IPreferenceProvider>();
        /// <summary>
        /// The whole list reference is replaced by LoadPreferences; lists already handed out by
        /// GetPreferences are separate lists holding the same Preference objects.
        /// </summary>
        private List<Preference> _Preferences = new List<Preference>();

        private IConditionalPreferenceProvider _ConditionalPreferenceProvider;
        private IPediatricPreferenceProvider _PediatricPreferenceProvider;

        private List<string> _TargetRuleParametersPreferencesIDs;

        public IPediatricsPreferences PediatricsPreferences { get; set; }

        public List<string> TargetRuleParametersPreferencesIDs
        {
            get
            {
                // ??= builds the list on first read and returns that same mutable instance
                // afterwards, so a caller's changes to it persist.
                return _TargetRuleParametersPreferencesIDs ??= new List<string>
                {
                    "Channels",
                    "Limiting",
                    "MicPosition",
                    "Orientation",
                    "ClientType",
                    "Depth",
                    "NL2Language"
                };
            }
        }
        public bool HasProviders { get { return _PreferenceProviders.Any(); } }

        public IPreferenceService AddPreferenceProvider(IPreferenceProvider preferenceSource)
        {
            lock (_preferencesSync)
            {
                _PreferenceProviders.Add(preferenceSource);
            }

            return this;
        }

        public IPreferenceService AddConditionalPreferenceProvider(IConditionalPreferenceProvider conditionalPreferenceProvider)
        {
            // A single slot: calling again replaces the earlier conditional provider instead of
            // adding a second one.
            _ConditionalPreferenceProvider = conditionalPreferenceProvider;
            return this;
        }

        public IPreferenceService AddPediatricPreferenceProvider(IPediatricPreferenceProvider pediatricPreferenceProvider)
        {
            _PediatricPreferenceProvider = pediatricPreferenceProvider;
            return this;
        }

        public Preference GetPreference(string key)
        {
            lock (_preferencesSync)
            {
                // Scans from the end because AddPreference allows duplicate ids; with two "X"
                // entries at index 2 and 5, the one at index 5 is returned.
                for (int i = _Preferences.Count - 1; i >= 0; i--)
                {
                    var p = _Preferences[i];

                    if (p.Id == key)
                    {
                        return p;
                    }
                }
            }

            return null;
        }

        public void AddPreference(Preference preference)
        {
            lock (_preferencesSync)
            {
                // No duplicate check is made; a second entry with the same Id shadows the first
                // for GetPreference, while both still appear in GetPreferences.
                _Preferences.Add(preference);
            }
        }

        public void RemovePreference(string key)
        {
            lock (_preferencesSync)
            {
                // Removes every entry with that id, duplicates included.
                _Preferences.RemoveAll(p => p.Id == key);
            }
        }

        public IEnumerable<Preference> GetPreferences(string[] keys)
        {
            lock (_preferencesSync)
            {
                // Materialized under the lock; the result follows _Preferences order rather than
                // the order of keys, and includes every duplicate of a matching id.
                return _Preferences.Where(p => keys.Contains(p.Id)).ToList();
            }
        }

        public List<Preference> GetPreferences()
        {
            lock (_preferencesSync)
            {
                return _Preferences.ToList();
            }
        }

        public bool IsPreferenceNullOrTrue(string key)
        {
            var preference = this.GetPreference(key);
            // A missing preference counts as true; any value except exactly "1" (for example "0",
            // "true" or "") counts as false.
            return preference == null || preference.Value == "1";
        }

        public T GetValue<T>(string key)
        {
            Preference preference = this.GetPreference(key);
            string preferenceValue = preference?.Value;
            // A missing preference and a null Value both give default(T): false for bool, 0 for
            // numbers, null for reference types.
            if (preferenceValue == null)
            {
                return default(T);
            }

            if (typeof(T) == typeof(bool))
            {
                // "1" and "0" map straight to bool; other text such as "True" falls through to
                // Convert.ChangeType, which parses "true"/"false" and throws a FormatException for
                // anything else, such as "2".
                if (preferenceValue == "1" || preferenceValue == "0")
                {
                    return (T)(object)(preferenceValue == "1");
                }
            }

            // For other types the stored string is converted, so GetValue<int> on "42" gives 42;
            // unparsable text throws instead of returning the default.
            return (T)Convert.ChangeType(preferenceValue, typeof(T));
        }

        public async Task<IEnumerable<Preference>> LoadPreferences()
        {
            List<Preference> combinedPreferences;

            lock (_preferencesSync)
            {
                // Starts from what is already loaded, so entries added earlier survive and are
                // merged with provider data rather than dropped.
                combinedPreferences = _Preferences.ToList();
            }

            List<IPreferenceProvider> providers;

            lock (_preferencesSync)
            {
                // Providers registered while this load is running are not seen in this pass.
                providers = _PreferenceProviders.ToList();
            }

            // repeat this for every provider
            foreach (var provider in providers)
            {
                // and load the preferences from this source
                var preferencesFromProvider = await provider.LoadPreferences().ConfigureAwait(false);

                // Matching entries are the same objects that _Preferences holds, so their Value
                // and Values change in place before the list swap below.
                ReconcilePreferences(combinedPreferences, preferencesFromProvider);
            }

            // the assignment is not thread-safe so we need a lock here also
            lock (_preferencesSync)
            {
                _Preferences = combinedPreferences;
            }

            List<Preference> snapshot;

            lock (_preferencesSync)
            {
                snapshot = _Preferences.ToList();
            }
            // Initialize runs on a thread-pool thread over a copied list, outside the lock.
            await Task.Run(() =>
            {
                foreach (var preference in snapshot)
                {
                    preference.Initialize();
                }
            }).ConfigureAwait(false);

            // After initialization the pediatric target rule is aligned with the standard rule
            // list, and initialize=true forces its Value to be reassigned and reinitialized.
            ProcessPediatricDefaultTargetRule(true);

            // Returns a separate list holding the same Preference objects that are now loaded.
            return snapshot;
        }

        public async Task LoadConditionalPreferences()
        {
            // With no conditional provider registered this is a no-op.
            if (_ConditionalPreferenceProvider == null)
            {
                return;
            }

            var hostPreferences = await this._ConditionalPreferenceProvider.LoadHostPreferences().ConfigureAwait(false);
            await Task.Run(() =>
            {
                foreach (var preference in hostPreferences)
                {
                    preference.Initialize();
                }
            }).ConfigureAwait(false);

            lock (_preferencesSync)
            {
                // Host preferences whose ids are not already loaded are dropped, never added.
                this.ReplacePreferences(this._Preferences, hostPreferences.ToList());
            }
        }

        public async Task LoadPediatricPreferences()
        {
            if (_PediatricPreferenceProvider != null)
            {
                // Without a pediatric provider, PediatricsPreferences keeps whatever it held
                // before.
                PediatricsPreferences = (PediatricsPreferences)await _PediatricPreferenceProvider.LoadPreferences().ConfigureAwait(false);
            }            
        }

        public Task SavePediatricPreferences()
        {
            // Saves only when the property holds the concrete PediatricsPreferences class; null or
            // any other implementation yields a completed task and nothing is saved.
            if (_PediatricPreferenceProvider != null && PediatricsPreferences is PediatricsPreferences pediatricsPreferences)
            {
                return _PediatricPreferenceProvider.SavePreferences(pediatricsPreferences);
            }

            return Task.CompletedTask;
        }

        private void RemoveEmptyFromValues(IEnumerable<Preference> preferences)
        {
            foreach (var preference in preferences)
            {
                preference.Values?.RemoveAll(v => v.Id == "Empty");

                if (preference.Value == "Empty")
                {
                    preference.Value = string.Empty;
                }
            }
        }

        public Task SavePreferences(IEnumerable<Preference> preferences)
        {
            // Only entries flagged IsModified are sent; every provider receives the same filtered
            // list and saves concurrently, and the returned task completes once all of them have
            // finished.
            var modified = preferences.Where(p => p.IsModified).ToList();

            List<IPreferenceProvider> providers;

            lock (_preferencesSync)
            {
                providers = _PreferenceProviders.ToList();
            }

            // With no providers, WhenAll over an empty sequence completes at once.
            return Task.WhenAll(providers.Select(p => p.SavePreferences(modified)));
        }

        public Task SavePreferences()
        {
            IEnumerable<Preference> modified;
            List<IPreferenceProvider> providers;

            lock (_preferencesSync)
            {
                // Unlike the overload above, this filters the loaded list, taking the snapshot
                // under the lock.
                modified = _Preferences.Where(p => p.IsModified).ToList();
                providers = _PreferenceProviders.ToList();
            }

            return Task.WhenAll(providers.Select(p => p.SavePreferences(modified)));
        }

        /// <summary>
        /// Only save preferences related to Target Rule. 
        /// </summary>
        /// <returns></returns>
        public Task SaveTargetRulePreferences()
        {
            IEnumerable<Preference> modified;
            List<IPreferenceProvider> providers;

            lock (_preferencesSync)
            {
                // Both rule preferences are selected by id without checking IsModified, so they
                // are sent even when unchanged, along with any duplicates of those ids.
                modified = _Preferences.Where(p => p.Id == _TargetRuleId || p.Id == _PediatricRargetRuleId).ToList();
                providers = _PreferenceProviders.ToList();
            }

            return Task.WhenAll(providers.Select(p => p.SavePreferences(modified)));
        }

        public void ProcessPediatricDefaultTargetRule(bool initialize = false)
        {
            var preferenceTargetRule = GetPreference(_TargetRuleId);
            var preferencePediatricTargetRule = GetPreference(_PediatricRargetRuleId);

            lock (_preferencesSync)
            {
                // Needs both rule preferences to have Values and the pediatric rule to have a
                // non-empty Value; otherwise nothing changes.
                if (preferenceTargetRule?.Values == null ||
                    preferencePediatricTargetRule?.Values == null ||
                    string.IsNullOrEmpty(preferencePediatricTargetRule.Value))
                {
                    return;
                }

                // If the pediatric selection, say "A", is also a standard rule value but is
                // missing from the pediatric list, that same value object is appended to the
                // pediatric list; Value is reassigned to "A" and reinitialized when it was missing
                // or on the initial load.
                var ruleValue = preferenceTargetRule.Values.FirstOrDefault(v => v.Id == preferencePediatricTargetRule.Value);
                if (ruleValue != null)
                {
                    var ruleValuePediatric = preferencePediatricTargetRule.Values.FirstOrDefault(v => v.Id == ruleValue.Id);
                    // Check if pediatricRule contains default rule, on first load need to make sure we set the preferences value to that rule
                    if (ruleValuePediatric == null)
                    {
                        preferencePediatricTargetRule.Values.Add(ruleValue);
                    }

                    if (ruleValuePediatric == null || initialize)
                    {
                        preferencePediatricTargetRule.Value = ruleValue.Id;
                        preferencePediatricTargetRule.Initialize();
                    }
                }

                // Find target rule that are custom
                PreferenceValue customPediatricRuleValue = null;
                // Only the first custom pediatric RulePrefValue is found, so a single rule moves
                // per call; plain PreferenceValue entries are never matched.
                foreach (var preference in preferenceTargetRule.Values)
                {
                    if (preference is RulePrefValue rulePreference &&
                        rulePreference.IsCustom &&
                        rulePreference.IsPediatricRuleValue)
                    {
                        customPediatricRuleValue = preference;
                        break;
                    }
                }

                if (customPediatricRuleValue != null)
                {
                    // Check if the custom rule is the selected one
                    var isSelected = preferenceTargetRule.Value == customPediatricRuleValue.Id;

                    // The rule is moved from the standard list into the pediatric list, so a later
                    // call no longer finds it among the standard values.
                    preferenceTargetRule.Values.Remove(customPediatricRuleValue);
                    preferencePediatricTargetRule.Values.Add(customPediatricRuleValue);

                    // We cannot set an empty value to the rule. This will cause the custom rule to fail loading.
                    // Rule has been updated that if movd to pediatric can not be selected again.
                    // Set to last rule that is nt custom in target rule list. 
                    if (isSelected)
                    {
                        // Falls back to the last non-custom RulePrefValue in the standard list; if
                        // there is none, Value keeps the id of the moved rule.
                        for (int i = preferenceTargetRule.Values.Count - 1; i >= 0; i--)
                        {
                            var preference = preferenceTargetRule.Values[i];
                            if (preference is RulePrefValue rulePreference &&
                                !rulePreference.IsCustom)
                            {
                                preferenceTargetRule.Value = rulePreference.Id;
                                preferenceTargetRule.Initialize();
                                break;
                            }
                        }
                    }
                }
            }
        }

        public Task CancelEdit(IEnumerable<Preference> preferences)
        {
            // Only preferences flagged IsModified are passed to every provider's ResetEditValue,
            // and all resets run concurrently.
            var modified = preferences.Where(p => p.IsModified).ToList();
            List<IPreferenceProvider> providers;

            lock (_preferencesSync)
            {
                providers = _PreferenceProviders.ToList();
            }

            return Task.WhenAll(providers.Select(p => p.ResetEditValue(modified)));
        }

        public string GetFittingRulePostFix(string type)
        {
            var typeValue = type;

            // Pediatric variants map to their base name, so "NAL_NL3_Pediatric" gives "NAL_NL3";
            // any other string, null included, is returned unchanged.
            switch(type)
            {
                case "NAL_NL2":
                case "NAL_NL2_Pediatric":
                    typeValue = "NAL_NL2"; 
                    break;
                case "NAL_NL3":
                case "NAL_NL3_Pediatric":
                    typeValue = "NAL_NL3";
                    break;
                default:
                    break;
            }
            return typeValue;
        }

        /// <summary>
        /// Clean the preferences that are stored in the User.pref
        /// </summary>
        public void CleanUserPreferences()
        {
            List<string> preferencesToBeCleaned = new List<string> { "TeleaudiologyStatus", "ShowLockToggle" };

            List<IPreferenceProvider> providers;
            lock (_preferencesSync)
            {
                providers = _PreferenceProviders.ToList();
            }

            // Takes the first provider whose Path contains "User.pref" (an ordinal, case-sensitive
            // match) and skips providers with a null Path; if none matches, nothing is cleaned.
            var userPreference = providers.FirstOrDefault(p => p.Path?.Contains("User.pref") ?? false);

            if (userPreference != null)
            {
                userPreference.CleanPreferences(preferencesToBeCleaned);
            }
        }

        /// <summary>
        /// Sets IsCloudActive preference based on if any of RFT/RFU are turned on or not
        /// </summary>
        /// <returns></returns>
        public Task UpdateCloudStatePreference()
        {
            // Each remote option counts only when its Allow flag reads true; a missing flag reads
            // as false.
            bool allowedRFT = GetValue<bool>("AllowRFT");
            bool allowedRFU = GetValue<bool>("AllowRFU");
            bool oldRFT = false;
            bool newRFT = false;
            bool oldRFU = false;
            bool newRFU = false;

            if (allowedRFT)
            {
                var preferenceRFT = this.GetPreference("RemoteFineTune");
                oldRFT = this.GetValue<bool>("RemoteFineTune");
                // The new state is the stored value ORed with a pending EditValue of "1", so it
                // can turn on here but never off: Value "0" with EditValue "1" gives old false and
                // new true.
                newRFT = oldRFT || preferenceRFT?.EditValue == "1";
            }

            if (allowedRFU)
            {
                var preferenceRFU = this.GetPreference("RemoteFirmwareUpdate");
                oldRFU = this.GetValue<bool>("RemoteFirmwareUpdate");
                newRFU = oldRFU || preferenceRFU?.EditValue == "1";
            }

            // Convert boolean values to integers
            long old = (oldRFT ? 1 : 0) | (oldRFU ? 2 : 0);
            long newRemoteValue = (newRFT ? 1 : 0) | (newRFU ? 2 : 0);
            
            // The masks use 1 for RFT and 2 for RFU: old RFT only gives 1, new RFT and RFU gives
            // 3, so the option counts as changed.
            bool remoteOptionchanged = old != newRemoteValue;            
            Preference preferenceIsCloudActive = this.GetPreference("IsCloudActive");
            // A stored value that is empty, "true" or "false" is discarded and rebuilt as an
            // integer mask; any other value, such as "3", is kept.
            if (string.IsNullOrEmpty(preferenceIsCloudActive?.Value) || preferenceIsCloudActive.Value == "false" || preferenceIsCloudActive.Value == "true")
            {
                this.RemovePreference("IsCloudActive");
                preferenceIsCloudActive = null;
            }
            if (preferenceIsCloudActive == null)
            {
                // A rebuilt preference starts with Value set to the old mask and forces a save,
                // even when the mask itself did not change.
                preferenceIsCloudActive = new Preference
                {
                    Id = "IsCloudActive",
                    NameId = new NameID() { Id = "IsCloudActive" },
                    Value = old.ToString(),
                    Type = PreferenceTypes.Integer,
                };
                this.AddPreference(preferenceIsCloudActive);
                remoteOptionchanged = true;
            }

            // The new mask is only staged in EditValue; Value still holds the old mask.
            preferenceIsCloudActive.EditValue = newRemoteValue.ToString();

            // The save writes every modified loaded preference, not only IsCloudActive.
            return remoteOptionchanged ? this.SavePreferences() : Task.CompletedTask;
        }
        #region Helper

        /// <summary>
        /// Wraps the values of the target rule preferences in RulePrefValue.
        /// </summary>
        public void InitializeTargetRules()
        {
            var preferenceTargetRule = GetPreference(_TargetRuleId);
            var preferencePediatricTargetRule = GetPreference(_PediatricRargetRuleId);
            lock (_preferencesSync)
            {

                if (preferenceTargetRule?.Values != null)
                {
                    // Builds a new list in which every non-RulePrefValue entry is wrapped and
                    // existing RulePrefValue entries are reused, so a repeat call wraps nothing
                    // twice.
                    preferenceTargetRule.Values = preferenceTargetRule.Values.Select(v => v is RulePrefValue ? v : (new RulePrefValue(v))).ToList<PreferenceValue>();
                }

                if (preferencePediatricTargetRule?.Values != null)
                {
                    preferencePediatricTargetRule.Values = preferencePediatricTargetRule.Values.Select(v => v is RulePrefValue ? v : (new RulePrefValue(v))).ToList<PreferenceValue>();
                }
            }
        }

        /// <summary>
        /// Replaced preferences, preferences will only update their value and lists but no new preferences will be added.
        /// This is used by conditional preferences, we want to align with already loaded preferences.
        /// This will help to ensure easier code for applications hosting the preferences.
        /// </summary>
        /// <param name="finalPreferences"></param>
        /// <param name="newPreferences"></param>
        private void ReplacePreferences(List<Preference> finalPreferences, List<Preference> newPreferences)
        {
            foreach (var preference in newPreferences)
            {
                // Only the first loaded entry with each id is updated.
                var finalPreference = finalPreferences.FirstOrDefault(p => p.Id == preference.Id);
                if (finalPreference != null)
                {
                    finalPreference.Value = preference.Value;
                    // Values is replaced by reference with the host list rather than merged,
                    // unlike ReconcilePreferences, which forms a union.
                    finalPreference.Values = preference.Values;
                }
            }
        }

        /// <summary>
        /// If a preference already exists. We union the preferences with new loaded one and update the value.
        /// </summary>
        /// <param name="combinedPreferences"></param>
        /// <param name="preferencesFromProvider"></param>
        private void ReconcilePreferences(List<Preference> combinedPreferences, List<Preference> preferencesFromProvider)
        {
            for (int i = 0; i < preferencesFromProvider.Count; i++)
            {
                var providerPreference = preferencesFromProvider[i];

                // Matches the first combined entry with the same id; the provider's Value
                // overwrites the existing one even when it is null.
                var existingPreference = combinedPreferences.FirstOrDefault(p => p.Id == providerPreference.Id);
                // check for duplicates
                if (existingPreference != null)
                {
                    existingPreference.Value = providerPreference.Value;
                    if (providerPreference.Values != null)
                    {
                        if (existingPreference.Values == null)
                        {
                            // Copied so the combined preference does not share the provider's
                            // list.
                            existingPreference.Values = new List<PreferenceValue>(providerPreference.Values);
                        }
                        else
                        {
                            // Union keeps the existing entries first, adds the provider's entries,
                            // and drops duplicates according to PreferenceValue equality.
                            existingPreference.Values = existingPreference.Values.Union(providerPreference.Values).ToList();
                        }
                    }

                    // The provider's own list is rewritten to point at the combined object, so
                    // both lists end up referencing the same entry.
                    preferencesFromProvider[i] = existingPreference;
                }
                else
                {
                    // New ids are appended in provider order, as the provider's object itself.
                    combinedPreferences.Add(providerPreference);
                }
            }
        }

        #endregion
    }
}
