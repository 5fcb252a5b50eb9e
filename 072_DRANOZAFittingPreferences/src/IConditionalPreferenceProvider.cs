using System.Collections.Generic;
using System.Threading.Tasks;

namespace DRANOZA.Fitting.Preferences
{
    /// <summary>
    /// Supplies values that depend on the host machine; they only update preferences that are
    /// already loaded.
    /// </summary>
    public interface IConditionalPreferenceProvider
    {
        /// <summary>
        /// Load preferences that should be dependent on the current running host 
        /// </summary>
        /// <returns></returns>
        Task<IEnumerable<Preference>> LoadHostPreferences();
    }
}
