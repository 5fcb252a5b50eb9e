using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace CyveZo.Ratatosk.Product
{
	#region Encoder
	/// <summary>
	///  StandardFeaturePropertyEncoder encodes a StandardFeatureProperty.
	/// </summary>
	internal class StandardFeaturePropertyEncoder : PropertyEncoder
	{
		/// <summary>
		/// Constructs a new instance of StandardFeaturePropertyEncoder.
		/// </summary>
		internal StandardFeaturePropertyEncoder(StandardFeatureProperty underlyingProperty)
			: base(typeof(DspCommand))
		{
			this.underlyingProperty = underlyingProperty;
			PropertyNames = new[] { underlyingProperty.Name };
		}

		public override string ToString()
		{
			if (underlyingProperty == null) return base.ToString();
			return PropertyNames[0];
		}

		/// <summary>
		/// Encodes a value.
		/// </summary>
		/// <param name="values">The values to encode; only the first is used.</param>
		/// <returns>The encoded value.</returns>
		protected internal override object Encode(object[] values)
		{
			// An empty array is reported as ArgumentNullException.
			if (values.Length == 0) throw new ArgumentNullException("value");
			object val = values[0];
			// Bool properties accept any value that Convert.ToBoolean accepts, such as the string
			// "True".
			if (underlyingProperty.Type == typeof(bool)) val = Convert.ToBoolean(val);
			if (!underlyingProperty.Type.IsAssignableFrom(val.GetType()))
				throw new ArgumentException(string.Format("Argument type {0} is not compatible with property '{1}' of type {2}.", underlyingProperty.Type, underlyingProperty.Name, val.GetType()));
			if (!underlyingProperty.encodings.ContainsKey(val))
				throw new ArgumentOutOfRangeException(string.Format("The value '{0}' is not allowed for property '{1}'.", val, underlyingProperty.Name));

			// The command carries every command id of the property, so the receiver knows the full
			// set the feature uses.
			return new DspCommand(underlyingProperty.encodings[val], underlyingProperty.IsBlocking, underlyingProperty.IsBleEnabled,
				underlyingProperty.encodings.Select((n) => n.Value).ToList());
		}

		private readonly StandardFeatureProperty underlyingProperty;
	}
	#endregion

	#region Decoder
	/// <summary>
	///  StandardFeaturePropertyDecoder decodes a hearing instrument property.
	/// </summary>
	internal class StandardFeaturePropertyDecoder : PropertyDecoder
	{
		/// <summary>
		/// Constructs a new instance of StandardFeaturePropertyDecoder.
		/// </summary>
		/// <param name="mappings">The list of mappings to use for the decoder.</param>
		public StandardFeaturePropertyDecoder(IDictionary<short, object> mappings, string name)
			: base(typeof(ReadOnlyCollection<DspCommand>), typeof(object))
		{
			// The mappings are copied, so later changes to the property's decodings do not reach
			// this decoder.
			this.mappings = new Dictionary<short, object>(mappings);
			PropertyName = name;
		}

		public override object Decode(object data)
		{
			if (data == null) throw new ArgumentNullException("data");
			var dspData = data as ReadOnlyCollection<DspCommand>;
			if (data as ReadOnlyCollection<DspCommand> == null) throw new SynchronizationException("Data should have been a collection of DspCommands.");

			// Custom commands are skipped; the first command whose id is mapped decides the
			// result, and null is returned when none match.
			return dspData.Where((dspCommand) => !dspCommand.IsCustom && mappings.ContainsKey(dspCommand.Id))
				.Select((dspCommand) => mappings[dspCommand.Id]).FirstOrDefault();
		}

		private readonly Dictionary<short, object> mappings;
	}
	#endregion
}
