/*
 * Holds the instrument's environments, keyed by EnvId, and publishes them through the shared
 * Environments property that other components read.
 */
using System.Collections.Generic;
using System.Linq;

namespace CyveZo.Ratatosk.Product.Environment {
	[IsDataDriven]
	[Property("Environments", typeof(Environment[]), IsShared = true, IsVisibleOn = "*", IsNotForPreset = true,
		Description = "All environments that this HI supports")]
	public class EnvironmentSettingsHandler : BlackboardComponent {
		private readonly Dictionary<short, Environment> environments = new Dictionary<short, Environment>();

		[ConfigurationProperty]
		public Environment[] Environments {
			// Returns a new array on each read.
			get { return environments.Values.ToArray(); }
			// Replaces all environments at once. EnvIds and names must be unique and names
			// non-empty, or it throws, leaving only the entries added before the bad one. A null
			// value just empties the set.
			internal set {
				environments.Clear();
				if (value == null) return;

				foreach (var environment in value) {
					if (environments.ContainsKey(environment.EnvId)) {
						throw new BlackboardException("An environment with EnvId={0} has already been defined.", environment.EnvId);
					}
					if (string.IsNullOrEmpty(environment.Name)) {
						throw new BlackboardException("Environment with EnvId={0} had an empty name.", environment.EnvId);
					}
					if (environments.Values.Any(e => e.Name == environment.Name)) {
						throw new BlackboardException("An environment with name '{0}' had already been added.", environment.Name);
					}

					environments.Add(environment.EnvId, environment);
				}

				// The original array, not the dictionary's copy, is pushed to the Environments
				// property when the component has one.
				var prop = properties.FirstOrDefault(p => p.Name.Equals("Environments"));
				if (prop != null) {
					prop.Value = value;
				}
			}
		}

    }
}
