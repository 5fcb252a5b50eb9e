/*
 * Defines one table-driven feature setting whose allowed values map to short command ids.
 * Assigning Mapping builds the ordered value list, a two-way table between values and ids and, for
 * a non-empty mapping, an encoder and decoder; InitialCommandId and FinalCommandId report the
 * lowest and highest id. One constructor reads Name, Type and DefaultValue from a data row.
 * Per-program settings such as BLE enablement, preset exclusion, the global BLE flag, the default
 * value and supported environments are saved to and loaded from configuration custom data as
 * strings. Setting Value validates through Info, raises a change event and marks the blackboard
 * dirty.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CyveZo.Ratatosk.Product
{
	/// <summary>
	/// StandardFeatureProperty is a Property that defines sets of values.  Table-driven.
	/// </summary>
	[IsDataDriven]
	public class StandardFeatureProperty : BlackboardProperty
	{
		[ConfigurationProperty]
		internal Guid Id { get; private set; }
		[ConfigurationProperty]
		public bool IsBlocking { get; private set; }
		internal StandardFeaturePropertyEncoder encoder { get; set; }
		internal StandardFeaturePropertyDecoder decoder { get; set; }
		internal short InitialCommandId
		{
			// Yields 0 until a non-empty mapping has created an encoder; e.g. mapping {Off:20,
			// On:21} gives 20 here and 21 from FinalCommandId.
			get { return encoder == null ? (short)0 : Mapping.Values.Min(); }
		}
		internal short FinalCommandId
		{
			get { return encoder == null ? (short)0 : Mapping.Values.Max(); }
		}

		[ConfigurationProperty]
		internal Dictionary<string, short> Mapping
		{
			// Rebuilt from encodings on each read, with keys turned back into strings, so edits to
			// the returned dictionary are not kept.
			get { return encodings.Select((pair) => new KeyValuePair<string, short>(pair.Key.ToString(), pair.Value)).ToDictionary((p) => p.Key, (p) => p.Value); }
			set
			{
				values = new List<string>(value.Keys);
				if (values.Count != values.Distinct().Count())
					throw new ConfigurationException("Duplicates found in mapping for StandardFeatureProperty '{0}'.", Name);
				// Values are ordered by command id, so {On:21, Off:20} yields [Off, On] for Info
				// and PossibleValues.
				values.Sort((s1, s2) => value[s1].CompareTo(value[s2]));

				Info = PropertyInfos.FeaturePropertyInfo.CreatePropertyInfo(Type, values.ToArray());
				encodings.Clear();
				decodings.Clear();
				foreach (var str in value.Keys)
				{
					// Keys are trimmed before parsing; when two keys parse to the same value or
					// share an id, the first seen wins in that direction.
					object key = Info.Parse(str.Trim());
					short val = value[str];
					if (!encodings.ContainsKey(key)) encodings.Add(key, val);
					if (!decodings.ContainsKey(val)) decodings.Add(val, key);
				}

				// An empty mapping leaves any existing encoder and decoder in place.
				if (encodings.Count > 0)
				{
					encoder = new StandardFeaturePropertyEncoder(this);
					encoder.NotForPreset = IsNotForPreset;
					decoder = new StandardFeaturePropertyDecoder(decodings, Name);
				}

				PossibleValues = values;
			}
		}

		// BLE-enabled flag
		private bool isBleEnabled;
		public bool IsBleEnabled
		{
			get { return isBleEnabled; }
			set
			{
				// Blocking and BLE are exclusive, judged by IsBlocking at the moment this is set.
				if (value && IsBlocking) throw new BlackboardException("Property '{0}' cannot both be blocking and BLE enabled.", Name);
				// Enabling stores the shared static GeneralEnvironments reference, so writes
				// through SupportedEnvironments reach that dictionary; disabling sets null, which
				// the component's load skips.
				SupportedEnvironments = value ? StandardFeatureComponent.GeneralEnvironments : null;
				isBleEnabled = value;
			}
		}

		public bool IsGlobalBleFeature { get; set; }

		// Storage of the value
		private object value;
		internal PropertyInfos.FeaturePropertyInfo Info { get; private set; }
		private List<string> values = new List<string>();
		/// <summary>
		/// Internal because the encoder looks values up here to find their command ids.
		/// </summary>
		internal readonly Dictionary<object, short> encodings = new Dictionary<object, short>();
		private readonly Dictionary<short, object> decodings = new Dictionary<short, object>();

		/// <summary>
		/// Constructs a new instance of StandardFeatureProperty.
		/// </summary>
		private StandardFeatureProperty() { }

		private StandardFeatureProperty(System.Data.DataRow row)
			: base((string)row["Name"], Type.GetType((string)row["Type"]))
		{
			var defaultRaw = row["DefaultValue"];
			// A missing or DBNull default becomes an empty string, parsed by a property info built
			// with no value list.
			string defaultString = defaultRaw == null || defaultRaw == DBNull.Value ? string.Empty : defaultRaw.ToString();
			value = PropertyInfos.FeaturePropertyInfo.CreatePropertyInfo(Type, null).Parse(defaultString);
			DefaultValue = value;
		}

		internal override void SetValue(object valueToSet)
		{
			// Reference equality covers both values being null; an equal value returns early
			// unless an update is forced.
			if (!ShouldForceValueUpdate && (value == valueToSet || (value != null && value.Equals(valueToSet)))) return;

			try
			{
				this.value = Info.ValidateAndConvertValue(valueToSet);
				AlertOthers();
			}
			catch (ArgumentOutOfRangeException ex)
			{
				// Only ArgumentOutOfRangeException is rewrapped; other exceptions from validation
				// propagate unchanged.
				throw new PropertyValidationException("Property '{0}' had an illegal value: {1}", Name, ex.Message);
			}
		}

		public override object Value
		{
			get { return value; }
			set
			{
				Logger?.Trace($"{nameof(StandardFeatureProperty)}.{nameof(Value)} {ToShortString()}:> value: {value}");
				if (!ShouldForceValueUpdate && (this.value == value || (this.value != null && this.value.Equals(value))))
				{
					Logger?.Trace($"{nameof(StandardFeatureProperty)}.{nameof(Value)}:< {nameof(ShouldForceValueUpdate)} is false");
					return;
				}

				SetValue(value);
				RaiseChangeEvent();

				// Runs after the value is stored and the change event raised, unless
				// ShouldValueSetterNotUpdateFully is set.
				if (!ShouldValueSetterNotUpdateFully) Blackboard?.SetDirty(this);
				Logger?.Trace($"{nameof(StandardFeatureProperty)}.{nameof(Value)}:<");
			}
		}

		public override object DefaultValue
		{
			get { return base.DefaultValue; }
			internal set
			{
				// Values of another type, such as configuration strings, are parsed into Type via
				// ToString; e.g. "True" for a bool property becomes true.
				if (value != null && value.GetType() != Type) base.DefaultValue = PropertyInfos.FeaturePropertyInfo.CreatePropertyInfo(Type, null).Parse(value.ToString());
				else base.DefaultValue = value;
			}
		}

		public Dictionary<string, string[]> SupportedEnvironments { get; set; }

		public override bool Equals(object obj)
		{
			// Equality follows the held value: null matches only a null value, another property
			// matches by its value, and anything else by ToString text, so a value of 3 equals
			// "3".
			if (obj == null) return value == null;
			if (obj is StandardFeatureProperty) return Equals((obj as StandardFeatureProperty).value);
			return value != null && obj.ToString() == value.ToString();
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		internal void SaveConfigurableProperties(Guid programId)
		{
			// Cleared first so keys from an earlier save do not linger.
			Configuration.ClearCustomData<HearingInstrumentProgram, StandardFeatureProperty>(this, programId, Name);

			Configuration.SetCustomData<HearingInstrumentProgram, StandardFeatureProperty>(this, programId,
				new KeyValuePair<string, string>("DisplayName", Name),
				new KeyValuePair<string, string>("IsBleEnabled", IsBleEnabled.ToString()),
				new KeyValuePair<string, string>("IsNotForPreset", IsNotForPreset.ToString()),
				new KeyValuePair<string, string>("IsGlobalBleFeature", IsGlobalBleFeature.ToString()),
				SerializeEnvironmentMapping(),
				new KeyValuePair<string, string>("DefaultValue", DefaultValue.ToString()));
		}

		private KeyValuePair<string, string> SerializeEnvironmentMapping()
		{
			// Null, keyless, or all-null or all-empty arrays save as an empty string, which
			// DeserializeEnvironmentMapping reads back as an empty dictionary.
			if (SupportedEnvironments == null || SupportedEnvironments.Keys.Count == 0 ||
				SupportedEnvironments.Aggregate(0, (cnt, kp) => cnt + (kp.Value == null ? 0 : kp.Value.Length)) == 0)
			{
				return new KeyValuePair<string, string>("SupportedEnvironments", "");
			}
			else
			{
				var valueSerializer = ValueSerializer.CreateSerializer(typeof(string[]));
				IEnumerable<string> valueArray = SupportedEnvironments.Keys.Select(
						(k) => {
							return k + ":" + valueSerializer.Serialize(SupportedEnvironments[k]);
						});
				// Produces {env:array;env:array}; loading splits on ';', ':' and ',', so it
				// round-trips only when names contain none of these or braces and each serialized
				// array is comma-separated.
				return new KeyValuePair<string, string>("SupportedEnvironments", "{" + string.Join(";", valueArray.ToArray()) + "}");
			}
		}

		internal void LoadConfigurableProperties(Guid programId)
		{
			var customData = Configuration.GetCustomData<HearingInstrumentProgram, StandardFeatureProperty>(this, programId, Name).ToList();
			// With no stored data, nothing changes, including SupportedEnvironments.
			if (customData.Count == 0) return;

			// A missing key gives a default pair whose Value is null, which the IsNullOrEmpty
			// check skips.
			var kp = customData.FirstOrDefault((k) => k.Key == "IsBleEnabled");
			// Set before the environments: enabling swaps in the shared general map, which the
			// deserialization at the end then extends or overwrites.
			if (!string.IsNullOrEmpty(kp.Value)) IsBleEnabled = bool.Parse(kp.Value);

			kp = customData.FirstOrDefault((k) => k.Key == "IsNotForPreset");
			if (!string.IsNullOrEmpty(kp.Value))
			{
				IsNotForPreset = bool.Parse(kp.Value);
				// The encoder keeps its own copy of this flag from when Mapping was set, so it is
				// refreshed here.
				if (encoder != null) encoder.NotForPreset = IsNotForPreset;
			}

			kp = customData.FirstOrDefault((k) => k.Key == "IsGlobalBleFeature");
			if (!string.IsNullOrEmpty(kp.Value)) IsGlobalBleFeature = bool.Parse(kp.Value);

			kp = customData.FirstOrDefault((k) => k.Key == "DefaultValue");
			if (!string.IsNullOrEmpty(kp.Value)) DefaultValue = kp.Value;

			kp = customData.FirstOrDefault((k) => k.Key == "SupportedEnvironments");
			// Runs even when the key is missing; a null string replaces SupportedEnvironments with
			// an empty dictionary.
			DeserializeEnvironmentMapping(kp.Value);
		}

		private void DeserializeEnvironmentMapping(string s)
		{
			if (string.IsNullOrEmpty(s))
			{
				SupportedEnvironments = new Dictionary<string, string[]>();
				return;
			}

			if (!s.StartsWith("{") || !s.EndsWith("}"))
				throw new ConfigurationException("Standard feature '{0}' had an illegal value of '{1}' for the SupportedEnvironments.", Name, s);
			// Every brace is removed, not just the outer pair; e.g. "{Quiet:a, b;Noisy:c}" gives
			// Quiet→[a,b] and Noisy→[c] after trimming.
			var envStrings = s.Replace("{", string.Empty).Replace("}", string.Empty).Split(new char[] { ';' });
			// Existing entries are kept, and keys present in the text overwrite theirs.
			if (SupportedEnvironments == null) SupportedEnvironments = new Dictionary<string, string[]>();
			foreach (var envString in envStrings)
			{
				var ssPair = envString.Split(new char[] { ':' });
				// Each segment must hold exactly one colon, else the whole string is rejected.
				if (ssPair.Length != 2)
					throw new ConfigurationException("Standard feature '{0}' had an illegal value of '{1}' for the SupportedEnvironments.", Name, s);
				SupportedEnvironments[ssPair[0]] = ssPair[1].Split(new char[] { ',' }).Select((ss) => ss.Trim()).ToArray();
			}
		}

		public override string ToString()
		{
			return "StandardFeatureProperty:" + Name;
		}
	}
}
