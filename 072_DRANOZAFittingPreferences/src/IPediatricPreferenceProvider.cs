/*
 * Asynchronous load and save of the single pediatric preference object used by the preference
 * service.
 */
using System.Threading.Tasks;

namespace DRANOZA.Fitting.Preferences
{
    public interface IPediatricPreferenceProvider
    {
        Task<PediatricsPreferences> LoadPreferences();
        Task SavePreferences(PediatricsPreferences pediatricsPreferences);
    }
}
