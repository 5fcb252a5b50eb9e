/*
 * Describes one environment: an id, a short EnvId, a name, and a map from property names to their
 * allowed string values. Equality uses only EnvId and Name, so objects with different Id or
 * settings still count as equal.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace CyveZo.Ratatosk.Product.Environment {

	/// <summary>
	/// Defines the type used for defining an environment
	/// </summary>
	public class Environment {
		[ConfigurationProperty]
		public Guid Id { get; internal set; }

		[ConfigurationProperty]
		public short EnvId { get; internal set; }

		[ConfigurationProperty]
		public string Name { get; internal set; }

		[ConfigurationProperty]
		public Dictionary<string, string[]> PropertySetting { get; internal set; }

		public Environment() {
			PropertySetting = new Dictionary<string, string[]>();
		}


		public override bool Equals(object other) {
			var handle = other as Environment;
			return handle != null && handle.EnvId == EnvId && string.Equals(handle.Name, Name);
		}

		/// <summary>
		/// Combines the same two fields that Equals compares, so equal objects hash alike.
		/// </summary>
		public override int GetHashCode() {
			return EnvId ^ Name.GetHashCode();
		}

		/// <summary>
		/// Produces one header line, then one line per property with its allowed values serialized
		/// as a string array.
		/// </summary>
		public override string ToString() {
			var builder = new StringBuilder();
			builder.AppendLine(string.Format("Environment Name:{0}, EnvId:{1}", Name, EnvId));
			foreach (var kvp in PropertySetting) {
				builder.AppendLine("  Feature Name:" + kvp.Key + ",  Allowed Values:" + ValueSerializer.CreateSerializer(typeof(string[])).Serialize(kvp.Value));
			}

			return builder.ToString();
		}

	}
}
