using System.Collections.Generic;
using System.Threading.Tasks;
using CyveZo.Fuse3.AutomatedPreference.Interfaces.Models;

namespace CyveZo.Fuse3.AutomatedPreference.Interfaces
{
    /// <summary>
    /// Records the values chosen for preferences across sessions and tells when one value has
    /// been chosen often enough to become the preference.
    /// </summary>
    public interface IAutomatedPreferenceService
    {
        string Brand { get; }

        string FilePath { get; }

        Task Initialize(string brand, string filePath, int sampleSize, int minimumSessionCount, int percentage);

        void AddToAutomatedPreferences(string preferenceId, string valueId);

        IAutomatedPreferencesItemModel? GetAutomatedPreferencesItemModel(string preferenceId);

        List<string> GetThresholdReachedPreferences();

        bool IsThresholdReached(string preferenceId);

        bool IsThresholdReached(string preferenceId, ref string valueId);

        Task SaveAutomatedPreferences(string encryptionKey);

        bool GetIsPreferencesChanged();

        Task SetIsPreferencesChanged(bool isPreferencesChanged);
    }
}
