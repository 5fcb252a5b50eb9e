/*
 * Keeps a program's CurrentEnvironmentId property and applies the matching environment's settings
 * to the program's blackboard. Setting the id runs TriggerCommand, which looks the id up in the
 * Environments property and calls SetEnvironment. The encoder and decoder map the id to and from
 * an EnvironmentVariable.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace CyveZo.Ratatosk.Product.Environment
{
	[Property("CurrentEnvironmentId", typeof(short), DefaultValue = 1,
		MinValue = -1, IsVisibleOn = "*", Description = "The current environment Id for this program.")]
	public class EnvironmentProgramHandler : BlackboardComponent
	{
		/// <summary>
		/// Only non-negative ids are checked, and only when the environments are known, so -1 and
		/// other negative ids pass.
		/// </summary>
		[PropertyValidator("CurrentEnvironmentId", "Environments")]
		public static void ValidateProgramName(short environmentId, Environment[] environments)
		{
			if (environmentId >= 0) {
				if (environments != null) {
					if (environments.All(env => env.EnvId != environmentId)) {
						throw new PropertyValidationException("The assigned CurrentEnvironmentId ({0}) does not match any environment.", environmentId);
					}
				}
			}
		}

		[Trigger("CurrentEnvironmentId")]
		public void TriggerCommand(short environmentId)
		{
			// -1 selects no environment, and an id with no matching environment is ignored as
			// well.
			if (environmentId == -1) return;

			var environments = Blackboard.Properties["Environments"].Value as Environment[];
			var env = environments == null ? null : environments.FirstOrDefault(env2 => env2.EnvId == environmentId);
			if (env != null) {
				SetEnvironment(env);
			}
		}

		[Hidden]
		public void SetEnvironment(Environment environment) {
			if (environment == null) throw new ArgumentNullException("environment");

			if (Blackboard.Properties.ContainsKey("OptimizationType")) {
				if ((Ratatosk.Product.OptimizationType) Blackboard.Properties["OptimizationType"].Value ==
				    Ratatosk.Product.OptimizationType.Off) {
					return;
				}
			}

			try {
				Blackboard.ShouldForcePropertyUpdate = true;
				foreach (var name in environment.PropertySetting.Keys.Where(n => Blackboard.Properties.ContainsKey(n))) {
					var serializer = ValueSerializer.CreateSerializer(Blackboard.Properties[name].Type);
					Blackboard.Properties[name].Value = serializer.Deserialize(environment.PropertySetting[name][0]);
				}
			}
			finally {
				Blackboard.ShouldForcePropertyUpdate = false;
			}
		}

		[PropertyEncoder("CurrentEnvironmentId")]
		public static EnvironmentVariable CurrentEnvironmentEncoder(short currentEnvironmentId) {
			return new EnvironmentVariable(currentEnvironmentId);
		}

		[PropertyDecoder("CurrentEnvironmentId")]
		public static short CurrentEnvironmentDecoder(ReadOnlyCollection<EnvironmentVariable> vars) {
			var variable = vars.FirstOrDefault();
			if (variable != null)
			{
				return variable.EnvironmentId;
			}
			return EnvironmentPreset.InvalidatedEnvironmentId;
		}
	}
}
