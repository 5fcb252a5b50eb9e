/*
 * Gathers the table-driven StandardFeatureProperty entries of a blackboard component and derives
 * summary values from them. The sfProperties setter replaces every such entry in the component's
 * property list, while decoders and encoders are built from whichever entries have them.
 * LoadConfigurableProperties loads each entry's stored settings, then recomputes the BLE command
 * offset, the maximum command id, the global BLE feature names and a map from environment to
 * preset to feature names. It writes these into four blackboard properties that
 * ConstructProperties creates, so that method must have run first. SaveConfigurableProperties
 * stores each entry's settings under the blackboard's program id.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace CyveZo.Ratatosk.Product
{
	/// <summary>
	/// StandardFeatureComponent is identical to FeatureComponent except that StandardFeatureComponent is table-driven.
	/// </summary>
	[Property("MaxNumFeaturesPerEnvironment", typeof(short), DefaultValue = 4, FromConfiguration = true, MinValue = 0,
	Description = "Defines the maximum number of distinct features that can appear in any given environment.")]
	public class StandardFeatureComponent : BlackboardComponent
	{
		// For updating from configuration
		[ConfigurationProperty]
		internal StandardFeatureProperty[] sfProperties
		{
			// A new array is built on each read, so editing the returned array does not change the
			// property list.
			get { return properties.OfType<StandardFeatureProperty>().ToArray(); }
			set
			{
				var globalBleNames = new List<string>();
				// Only StandardFeatureProperty entries are removed; for a null value none are
				// added back and GlobalBleFeatures becomes empty.
				properties.RemoveAll((p) => p is StandardFeatureProperty);
				if (value != null)
				{
					foreach (var prop in value)
					{
						prop.Parent = this;
						properties.Add(prop);
						if (prop.IsGlobalBleFeature) globalBleNames.Add(prop.Name);
					}
				}

				GlobalBleFeatures = globalBleNames.ToArray();
			}
		}

		protected override IEnumerable<BlackboardProperty> ConstructProperties()
		{
			// Need only the general stuff
			var addlProps = new[]
			{
				BlackboardProperty.CreateProperty(new PropertyAttribute("MaximumCommandId", typeof(short)) { DefaultValue = MaximumCommandId }),
				BlackboardProperty.CreateProperty(new PropertyAttribute("BleCommandOffset", typeof(short)) { DefaultValue = BleCommandOffset }),
				BlackboardProperty.CreateProperty(new PropertyAttribute("GlobalBleFeatures", typeof(string[])) { DefaultValue = GlobalBleFeatures }),
				BlackboardProperty.CreateProperty(new PropertyAttribute("StdFeaturesMapping", typeof(Dictionary<string, Dictionary<string, string[]>>)) { DefaultValue = BleFeaturesPerEnvironment })
			};

			// The four summary properties take as defaults the values current when this runs.
			return base.ConstructProperties().Union(addlProps);
		}

		protected override Dictionary<string, List<PropertyDecoder>> ConstructDecoders()
		{
			// ToDictionary throws ArgumentException if two entries with decoders share a Name.
			return sfProperties
				.Where((p) => p.decoder != null)
				.ToDictionary((p) => p.Name, (p) => { return new List<PropertyDecoder> { p.decoder }; });
		}

		protected override List<PropertyEncoder> ConstructEncoders()
		{
			return sfProperties.Where((p) => p.encoder != null).Select((pe) => (PropertyEncoder)pe.encoder).ToList();
		}

		/// <summary>
		/// Constructs a new instance of the StandardFeatureComponent class.
		/// </summary>
		private StandardFeatureComponent()
		{
			// Starting at short.MaxValue lets the first BLE-enabled feature's lower
			// InitialCommandId replace it; with no BLE-enabled feature it stays 32767.
			BleCommandOffset = short.MaxValue;
			BleFeaturesPerEnvironment = new Dictionary<string, Dictionary<string, string[]>>();
		}

		public short BleCommandOffset { get; private set; }
		public short MaximumCommandId { get; private set; }
		public string[] GlobalBleFeatures { get; private set; }
		public Dictionary<string, Dictionary<string, string[]>> BleFeaturesPerEnvironment { get; private set; }

		/// <summary>
		/// Static, so every instance shares one dictionary; enabling BLE on a property stores this
		/// same reference.
		/// </summary>
		internal static Dictionary<string, string[]> GeneralEnvironments { get; set; }

		public override void SaveConfigurableProperties()
		{
			base.SaveConfigurableProperties();
			foreach (StandardFeatureProperty sfp in sfProperties)
				sfp.SaveConfigurableProperties(Blackboard.ProgramId);
		}

		public override void LoadConfigurableProperties(Guid programId)
		{
			base.LoadConfigurableProperties(programId);
			// Only the environment map is cleared here; BleCommandOffset and MaximumCommandId are
			// not reset, so repeated loads can only lower or raise them.
			BleFeaturesPerEnvironment.Clear();
			foreach (StandardFeatureProperty sfp in sfProperties)
			{
				sfp.LoadConfigurableProperties(programId);
				// Example: a BLE feature mapped to ids 10..12 and a non-BLE one mapped to 5..7
				// give offset 10 and maximum 12.
				if (sfp.IsBleEnabled && sfp.InitialCommandId < BleCommandOffset) BleCommandOffset = sfp.InitialCommandId;
				if (sfp.FinalCommandId > MaximumCommandId) MaximumCommandId = sfp.FinalCommandId;

				if (sfp.SupportedEnvironments != null)
				{
					foreach (var envKey in sfp.SupportedEnvironments.Keys)
					{
						if (!BleFeaturesPerEnvironment.ContainsKey(envKey)) BleFeaturesPerEnvironment.Add(envKey, new Dictionary<string, string[]>());
						Dictionary<string, string[]> presetMapping = BleFeaturesPerEnvironment[envKey];
						if (sfp.SupportedEnvironments[envKey] != null)
						{
							foreach (var presetKey in sfp.SupportedEnvironments[envKey])
							{
								// Example: features A then B both listing preset P1 under
								// environment E give P1→{A} after A and P1→{A,B} after B, in
								// sfProperties order.
								if (!presetMapping.ContainsKey(presetKey)) presetMapping.Add(presetKey, new string[] { sfp.Name });
								else
								{
									// The arrays are rebuilt instead of appended.
									List<string> newValues = new List<string>(presetMapping[presetKey]);
									newValues.Add(sfp.Name);
									presetMapping[presetKey] = newValues.ToArray();
								}
							}
						}
					}
				}
			}

			// Recomputed from the flags just loaded, replacing what the sfProperties setter set.
			GlobalBleFeatures = sfProperties.Where((p) => p.IsGlobalBleFeature).Select((p) => p.Name).ToArray();

			// The indexer needs the four properties added by ConstructProperties to be present on
			// the blackboard.
			Blackboard.Properties["MaximumCommandId"].Value = MaximumCommandId;
			Blackboard.Properties["BleCommandOffset"].Value = BleCommandOffset;
			Blackboard.Properties["GlobalBleFeatures"].Value = GlobalBleFeatures;
			Blackboard.Properties["StdFeaturesMapping"].Value = BleFeaturesPerEnvironment;

			Blackboard.Properties["MaximumCommandId"].Parent = this;
			Blackboard.Properties["BleCommandOffset"].Parent = this;
			Blackboard.Properties["GlobalBleFeatures"].Parent = this;
			Blackboard.Properties["StdFeaturesMapping"].Parent = this;
		}
	}
}
