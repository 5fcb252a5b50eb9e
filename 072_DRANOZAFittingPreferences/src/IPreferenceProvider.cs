using System.Collections.Generic;
using System.Threading.Tasks;

namespace DRANOZA.Fitting.Preferences
{
    /// <summary>
    /// One source of preferences, merged in registration order when loading.
    /// </summary>
    public interface IPreferenceProvider
    {
        /// <summary>
        /// Load preferences from the underlying source
        /// </summary>
        /// <returns>Loaded preferences</returns>
        Task<List<Preference>> LoadPreferences();
        /// <summary>
        /// Save modified preferences to the underlying source
        /// </summary>
        /// <param name="preferences"></param>
        Task SavePreferences(IEnumerable<Preference> preferences);

        /// <summary>
        /// Reset the EditValue to the current Value of the preference
        /// </summary>
        /// <param name="modifiedPreferences"></param>
        Task ResetEditValue(IEnumerable<Preference> modifiedPreferences);

        /// <summary>
        /// Removes the given preference Ids from this source.
        /// </summary>
        void CleanPreferences(List<string> preferencesToBeCleaned);

        /// <summary>
        /// Location of the source; the service uses it to find the user file.
        /// </summary>
        string Path { get; }
    }
}
