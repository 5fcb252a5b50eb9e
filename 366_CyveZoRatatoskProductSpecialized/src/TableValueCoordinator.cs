/*
 * Restricts the allowed values of one blackboard property according to the current value of
 * another. A Mapping links each serialized controlling value to a brace-delimited list of allowed
 * controlled values. The constructor seeds every possible controlling value with only the
 * controlled property's current value. Invoke looks up the entry for the controlling property's
 * current value and raises the domain change with the parsed list.
 */
namespace CyveZo.Ratatosk.Product.Specialized
{
	using System;
	using System.Collections.Generic;
	using CyveZo.Ratatosk;

	/// <summary>
	/// Value coordinator that governs the valid range of one property using the value of another property to find suitable ranges within a table.
	/// </summary>
	public class TableValueCoordinator : ValueDomainCoordinator
	{
		private string controllingParameter;

		[ConfigurationProperty]
		private Guid Id { get; set; }

		[ConfigurationProperty]
		private Dictionary<string, string> Mapping { get; set; }

		[ConfigurationProperty]
		public string ControllingParameter
		{
			get
			{
				return this.controllingParameter;
			}

			private set
			{
				this.controllingParameter = value;
				// Makes the controlling property the coordinator's only dependent property.
				base.DependentProperties = new string[] { this.controllingParameter };
			}
		}

		private TableValueCoordinator()
		{
		}

		public TableValueCoordinator(BlackboardProperty controlledParameter, BlackboardProperty controllingParameter)
			: this()
		{
			this.Id = Guid.NewGuid();
			base.PropertyName = controlledParameter.Name;
			this.ControllingParameter = controllingParameter.Name;

			string defaultCvalue = ValueSerializer.CreateSerializer(controlledParameter.Type).Serialize(controlledParameter.Value);

			this.Mapping = new Dictionary<string, string>();

			if (controllingParameter.PossibleValues != null)
			{
				foreach (string value in controllingParameter.PossibleValues)
				{
					// For example, if the controlled value serializes to "5", each controlling
					// value maps to "{5}"; a duplicate possible value throws on Add.
					this.Mapping.Add(value, "{" + defaultCvalue + "}");
				}
			}
		}

		public override void Invoke()
		{
			// Skips when neither the controlled property nor its "Actual"-prefixed name exists, or
			// when the controlling property is missing.
			if (!(base.Blackboard.Properties.ContainsKey(base.PropertyName) || base.Blackboard.Properties.ContainsKey("Actual" + base.PropertyName))
				|| !base.Blackboard.Properties.ContainsKey(this.ControllingParameter))
			{
				return;
			}

			if (this.Mapping == null || this.Mapping.Count == 0)
			{
				return;
			}

			var bbprop = base.Blackboard.Properties[this.ControllingParameter];
			string value = ValueSerializer.CreateSerializer(bbprop.Type).Serialize(bbprop.Value);
			// A controlling value with no Mapping entry makes the dictionary indexer throw
			// KeyNotFoundException.
			base.RaiseDomainChanged((string[])ArrayStringSerializer.FromString(this.Mapping[value],  typeof(string)));
		}

		public override ValueDomainCoordinator Clone()
		{
			var item = new TableValueCoordinator();
			item.PropertyName = base.PropertyName;
			item.Id = this.Id;
			item.identity = this.identity;
			// The clone shares the same Mapping dictionary instance.
			item.Mapping = this.Mapping;
			item.ControllingParameter = this.ControllingParameter;
			item.Parent = this.Parent;
			return item;
		}
	}
}
