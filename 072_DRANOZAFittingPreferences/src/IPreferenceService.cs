using System.Collections.Generic;
using System.Threading.Tasks;

namespace DRANOZA.Fitting.Preferences
{
    /// <summary>
    /// Central store that merges preferences from the registered providers and saves them back.
    /// </summary>
    public interface IPreferenceService
    {
        /// <summary>
        /// Check if the preference service has any registered preference providers.
        /// </summary>
        bool HasProviders { get; }
        /// <summary>
        /// Add a preference provider
        /// </summary>
        /// <param name="preferenceSource"></param>
        /// <returns></returns>
        IPreferenceService AddPreferenceProvider(IPreferenceProvider preferenceSource);
        /// <summary>
        /// Add a conditional preference provider
        /// </summary>
        /// <param name="conditionalPreferenceProvider"></param>
        /// <returns></returns>
        IPreferenceService AddConditionalPreferenceProvider(IConditionalPreferenceProvider conditionalPreferenceProvider);
        /// <summary>
        /// Load all preferences
        /// </summary>
        /// <returns>All loaded and available preferences.</returns>
        Task<IEnumerable<Preference>> LoadPreferences();
        /// <summary>
        /// Load all conditional preferences
        /// </summary>
        Task LoadConditionalPreferences();
        /// <summary>
        /// Save given list of preferences, only modified preferences will be saved
        /// </summary>
        /// <param name="preferences"></param>
        Task SavePreferences(IEnumerable<Preference> preferences);
        /// <summary>
        /// Save loaded preferences
        /// </summary>
        Task SavePreferences();
        /// <summary>
        /// Get a specific preference by (prefences) key.
        /// </summary>
        /// <param name="key"></param>
        /// <returns>A loaded preference by given key.</returns>
        Preference GetPreference(string key);
        /// <summary>
        /// Get all preferences associated with given keys
        /// </summary>
        /// <param name="keys"></param>
        /// <returns></returns>
        IEnumerable<Preference> GetPreferences(string[] keys);
        /// <summary>
        /// Returns all loaded preferences.
        /// </summary>
        /// <returns></returns>
        List<Preference> GetPreferences();
        /// <summary>
        /// Add a preference to loaded preferences
        /// </summary>
        /// <param name="preference"></param>
        void AddPreference(Preference preference);
        /// <summary>
        /// Remove preference from loaded preferences
        /// </summary>
        /// <param name="key"></param>
        void RemovePreference(string key);
        /// <summary>
        /// Check if a given preference is missing or represents a true boolean value.
        /// </summary>
        /// <param name="key"></param>
        /// <returns>True if preference is missing or has a true value. Note that "0" expresses false and "1" expresses true</returns>
        bool IsPreferenceNullOrTrue(string key);
        /// <summary>
        /// Get a type converted value to preference with given key
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="key"></param>
        /// <returns></returns>
        T GetValue<T>(string key);
        /// <summary>
        /// Cancel the edting of preferences.
        /// Reset the EditValue to the current Value of loaded Preferences
        /// </summary>
        /// <param name="preferences"></param>
        Task CancelEdit(IEnumerable<Preference> preferences);

        /// <summary>
        /// Remains null until LoadPediatricPreferences runs with a pediatric provider set.
        /// </summary>
        IPediatricsPreferences PediatricsPreferences { get; set; }

        /// <summary>
        /// Only one pediatric provider is kept; a later call replaces it.
        /// </summary>
        IPreferenceService AddPediatricPreferenceProvider(IPediatricPreferenceProvider pediatricPreferenceProvider);
        Task LoadPediatricPreferences();
        Task SavePediatricPreferences();

        /// <summary>
        /// Ensures the correct textualy presentation of rules in UI
        /// </summary>
        void ProcessPediatricDefaultTargetRule(bool initialize = false);

        /// <summary>
        /// Maps a rule type to its shared name, folding a pediatric variant into its adult one.
        /// </summary>
        string GetFittingRulePostFix(string type);

        /// <summary>
        /// Saves both rule preferences, modified or not.
        /// </summary>
        Task SaveTargetRulePreferences();

        /// <summary>
        /// Ids of the preferences that are parameters of the target rule.
        /// </summary>
        List<string> TargetRuleParametersPreferencesIDs { get; }

        /// <summary>
        /// Call before ProcessPediatricDefaultTargetRule, which only works on values of the wrapped
        /// type.
        /// </summary>
        void InitializeTargetRules();

        /// <summary>
        /// Clean the preferences that are read only value and overwritten during every startup.
        /// </summary>
        void CleanUserPreferences();
        /// <summary>
        /// This will update the IsCloudActive preference if any remote options have been changed
        /// </summary>
        Task UpdateCloudStatePreference();
    }
}
