using CyveZo.XPlatform.Common;
using System;
using System.Runtime.Serialization;

namespace DRANOZA.Fitting.Preferences
{
	/// <summary>
	/// Defines the <see cref="PediatricsPreferences" />
	/// </summary>
	[DataContract(Name = "PediatricsPreferences", Namespace = Constants.PEDIATRICS_NAMESPACE)]
	public class PediatricsPreferences : IPediatricsPreferences
	{
		/// <summary>
		/// Gets or sets the Version
		/// </summary>
		[DataMember]
		public Version Version { get; private set; }

		/// <summary>
		/// Gets or sets the NHLToEHLCurve
		/// </summary>
		[DataMember]
		public IPreferenceCurve NHLToEHLCurve
		{
			get; set;
		}

		/// <summary>
		/// Gets or sets the PreferenceAudiogramInputs
		/// </summary>
		[DataMember]
		public IPreferenceAudiogramInputs PreferenceAudiogramInputs
		{
			get; set;
		}

		/// <summary>
		/// Gets or sets the PreferenceRECDInputs
		/// </summary>
		[DataMember]
		public IPreferenceRealEarInputs PreferenceRECDInputs
		{
			get; set;
		}

		/// <summary>
		/// Gets or sets the PreferenceREUGInputs
		/// </summary>
		[DataMember]
		public IPreferenceRealEarInputs PreferenceREUGInputs
		{
			get; set;
		}

		/// <summary>
		/// Gets or sets a value indicating whether IsModified
		/// </summary>
		[IgnoreDataMember]
		public bool IsModified
		{
			get; set;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="PediatricsPreferences"/> class.
		/// </summary>
		public PediatricsPreferences()
		{
			// Version has a private setter, so after construction only deserialization can replace
			// this value.
			this.Version = new Version(1, 0, 0, 0);
		}

		/// <summary>
		/// The UpdatePreferenceAudiogramInputs
		/// </summary>
		/// <param name="newPreferenceAudiogramInputs">The newPreferenceAudiogramInputs<see cref="IPreferenceAudiogramInputs"/></param>
		private void UpdatePreferenceAudiogramInputs(IPreferenceAudiogramInputs newPreferenceAudiogramInputs)
		{
			if (newPreferenceAudiogramInputs != null)
			{
				// With no current inputs, the incoming object is adopted by reference, so later
				// changes to either instance show in both.
				if (this.PreferenceAudiogramInputs == null)
				{
					this.PreferenceAudiogramInputs = newPreferenceAudiogramInputs;
					return;
				}

				// The default method is copied even when it is null, so a loaded file without a
				// default clears the current one.
				this.PreferenceAudiogramInputs.DefaultMeasurementMethod = newPreferenceAudiogramInputs.DefaultMeasurementMethod;
				if (this.PreferenceAudiogramInputs.PreferenceMeasurementMethods == null)
				{
					// With no current list, the incoming list is taken whole by reference and no
					// per-method merge happens.
					this.PreferenceAudiogramInputs.PreferenceMeasurementMethods = newPreferenceAudiogramInputs.PreferenceMeasurementMethods;
					return;
				}

				// Only methods already in the current list are updated; incoming methods with no
				// match are dropped, and the current list keeps its order and length.
				foreach (IPreferenceMeasurementMethod measurementMethod in this.PreferenceAudiogramInputs.PreferenceMeasurementMethods)
				{
					if (measurementMethod != null)
					{
						foreach (IPreferenceMeasurementMethod newMeasurementMethod in newPreferenceAudiogramInputs.PreferenceMeasurementMethods ?? Enumerable.Empty<IPreferenceMeasurementMethod>())
						{
							// Matching is by MeasurementMethod value and only the first incoming
							// match is used; a null incoming list matches nothing.
							if (newMeasurementMethod != null && newMeasurementMethod.MeasurementMethod == measurementMethod.MeasurementMethod)
							{
								measurementMethod.DefaultTransducer = newMeasurementMethod.DefaultTransducer;
								measurementMethod.DefaultAudiometricMeasurement = newMeasurementMethod.DefaultAudiometricMeasurement;
								break;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// The UpdatePreferenceRealEarInputs
		/// </summary>
		/// <param name="oldPreferenceRECDInputs">The oldPreferenceRECDInputs<see cref="IPreferenceRealEarInputs"/></param>
		/// <param name="newPreferenceRealEarInputs">The newPreferenceRealEarInputs<see cref="IPreferenceRealEarInputs"/></param>
		/// <returns>The <see cref="IPreferenceRealEarInputs"/></returns>
		private IPreferenceRealEarInputs UpdatePreferenceRealEarInputs(IPreferenceRealEarInputs oldPreferenceRECDInputs, IPreferenceRealEarInputs newPreferenceRealEarInputs)
		{
			if (newPreferenceRealEarInputs != null)
			{
				if (oldPreferenceRECDInputs == null)
				{
					return newPreferenceRealEarInputs;
				}

				// The current procedure list is kept when it exists; only the default procedure is
				// overwritten, and a null default overwrites too.
				oldPreferenceRECDInputs.DefaultAcousticTransformProcedure = newPreferenceRealEarInputs.DefaultAcousticTransformProcedure;
				if (oldPreferenceRECDInputs.AcousticTransformProcedures == null)
				{
					oldPreferenceRECDInputs.AcousticTransformProcedures = newPreferenceRealEarInputs.AcousticTransformProcedures;
				}
			}

			return oldPreferenceRECDInputs;
		}

		/// <summary>
		/// The UpdatePediatricsPreferences
		/// </summary>
		/// <param name="pediatricsPreferences">The pediatricsPreferences<see cref="IPediatricsPreferences"/></param>
		public void UpdatePediatricsPreferences(IPediatricsPreferences pediatricsPreferences)
		{
			if (pediatricsPreferences != null)
			{
				// The curve and the modified flag are replaced outright, including with null,
				// unlike the inputs, which are merged.
				this.NHLToEHLCurve = pediatricsPreferences.NHLToEHLCurve;
				this.IsModified = pediatricsPreferences.IsModified;

				this.UpdatePreferenceAudiogramInputs(pediatricsPreferences.PreferenceAudiogramInputs);
				// RECD and REUG are merged separately through the same helper, so each keeps its
				// own current list.
				this.PreferenceRECDInputs = this.UpdatePreferenceRealEarInputs(this.PreferenceRECDInputs, pediatricsPreferences.PreferenceRECDInputs);
				this.PreferenceREUGInputs = this.UpdatePreferenceRealEarInputs(this.PreferenceREUGInputs, pediatricsPreferences.PreferenceREUGInputs);
			}
		}
	}

	/// <summary>
	/// Defines the <see cref="PediatricsPreferencesDataContractResolver" />
	/// </summary>
	public class PediatricsPreferencesDataContractResolver : DataContractResolver
	{
		/// <summary>
		/// The TryResolveType
		/// </summary>
		/// <param name="type">The type<see cref="Type"/></param>
		/// <param name="declaredType">The declaredType<see cref="Type"/></param>
		/// <param name="knownTypeResolver">The knownTypeResolver<see cref="DataContractResolver"/></param>
		/// <param name="typeName">The typeName<see cref="System.Xml.XmlDictionaryString"/></param>
		/// <param name="typeNamespace">The typeNamespace<see cref="System.Xml.XmlDictionaryString"/></param>
		/// <returns>The <see cref="bool"/></returns>
		public override bool TryResolveType(Type type, Type declaredType, DataContractResolver knownTypeResolver, out System.Xml.XmlDictionaryString typeName, out System.Xml.XmlDictionaryString typeNamespace)
		{
			if (type == typeof(PreferenceCurve) ||
				type == typeof(PreferencePoint) ||
				type == typeof(PreferenceAudiogramInputs) ||
				type == typeof(PreferenceMeasurementMethod) ||
				type == typeof(PreferenceTransducer) ||
				type == typeof(PreferenceAudiometricMeasurement) ||
				type == typeof(PreferenceRealEarInputs) ||
				type == typeof(PreferenceAcousticTransformProcedures))
			{
				var dictionary = new System.Xml.XmlDictionary();
				// The name written is the CLR class name, not the DataContract Name, so renaming a
				// class changes the saved XML.
				typeName = dictionary.Add(type.Name);
				// Add namespace to the dictionary.
				typeNamespace = dictionary.Add(Constants.PEDIATRICS_NAMESPACE);
				return true;
			}
			else
			{
				return knownTypeResolver.TryResolveType(type, declaredType, null, out typeName, out typeNamespace);
			}
		}
		
		/// <summary>
		/// The ResolveName
		/// </summary>
		/// <param name="typeName">The typeName<see cref="string"/></param>
		/// <param name="typeNamespace">The typeNamespace<see cref="string"/></param>
		/// <param name="declaredType">The declaredType<see cref="Type"/></param>
		/// <param name="knownTypeResolver">The knownTypeResolver<see cref="DataContractResolver"/></param>
		/// <returns>The <see cref="Type"/></returns>
		public override Type ResolveName(string typeName, string typeNamespace, Type declaredType, DataContractResolver knownTypeResolver)
		{
			// Reading maps these names back to types; keep this list and the one in TryResolveType
			// the same, or a written type cannot be read back.
			if (typeNamespace == Constants.PEDIATRICS_NAMESPACE)
			{
				switch (typeName)
				{
					case "PreferenceCurve":
						{
							return typeof(PreferenceCurve);
						}
					case "PreferencePoint":
						{
							return typeof(PreferencePoint);
						}
					case "PreferenceAudiogramInputs":
						{
							return typeof(PreferenceAudiogramInputs);
						}
					case "PreferenceMeasurementMethod":
						{
							return typeof(PreferenceMeasurementMethod);
						}
					case "PreferenceTransducer":
						{
							return typeof(PreferenceTransducer);
						}
					case "PreferenceAudiometricMeasurement":
						{
							return typeof(PreferenceAudiometricMeasurement);
						}
					case "PreferenceRealEarInputs":
						{
							return typeof(PreferenceRealEarInputs);
						}
					case "PreferenceAcousticTransformProcedures":
						{
							return typeof(PreferenceAcousticTransformProcedures);
						}
					default:
						break;
				}
			}

			return knownTypeResolver.ResolveName(typeName, typeNamespace, declaredType, null);
		}
	}
}
