using CyveZo.Ratatosk.Exceptions;

namespace CyveZo.Ratatosk.Helpers
{
    /// <summary>
    /// The scenario settings: for each <see cref="Scenario"/> name (optionally prefixed by a product configuration variant)
    /// the layout item rules it keeps, and further named lists. They are the Ratatosk settings of the production assembly.
    /// </summary>
    public class ScenarioSettings
    {
        private const string SettingsAssemblyName = "CyveZo.Ratatosk.Production";

        private readonly RatatoskSettings settings;

        public ScenarioSettings()
            : this(false)
        {
        }

        /// <param name="allowMissing">When true, missing settings give an empty store, so that every key is reported as not found.</param>
        public ScenarioSettings(bool allowMissing)
        {
            settings = RatatoskConfiguration.TryGetSettings(SettingsAssemblyName);
            if (settings == null && !allowMissing)
            {
                throw new ConfigurationErrorsException("Unable to load settings from assembly=" + SettingsAssemblyName);
            }
        }

        public T Value<T>(string key)
        {
            if (settings == null || !settings.ContainsKey(key))
            {
                throw new ConfigurationErrorsException("Unable to find key with id=" + key);
            }
            return settings.Value<T>(key);
        }
    }
}
