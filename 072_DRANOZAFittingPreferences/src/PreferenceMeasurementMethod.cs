namespace DRANOZA.Fitting.Preferences
{
	using CyveZo.XPlatform.Common;
	using CyveZo.XPlatform.Curves;
	using CyveZo.XPlatform.FittingRules.Interfaces;
	using System.Collections.Generic;
	using System.Runtime.Serialization;

	/// <summary>
	/// Defines the <see cref="PreferenceMeasurementMethod" />
	/// </summary>
	[DataContract(Name = "PreferenceMeasurementMethod", Namespace = Constants.PEDIATRICS_NAMESPACE)]
	public class PreferenceMeasurementMethod : IPreferenceMeasurementMethod
	{
		/// <summary>
		/// Gets or sets the MeasurementMethod
		/// </summary>
		[DataMember]
		public MeasurementMethod MeasurementMethod
		{
			get; set;
		}

		/// <summary>
		/// Gets or sets the StringID
		/// </summary>
		[DataMember]
		public string StringID
		{
			get; set;
		}

		/// <summary>
		/// Gets or sets the DefaultTransducer
		/// </summary>
		[DataMember]
		public Transducer DefaultTransducer
		{
			get; set;
		}

		/// <summary>
		/// Gets or sets the DefaultAudiometricMeasurement
		/// </summary>
		[DataMember]
		public AudiometricMeasurement? DefaultAudiometricMeasurement
		{
			get; set;
		}

		/// <summary>
		/// Gets or sets the Transducers
		/// </summary>
		[DataMember]
		public List<IPreferenceTransducer> Transducers
		{
			get; set;
		}

		/// <summary>
		/// Gets or sets the AudiometricMeasurements
		/// </summary>
		[DataMember]
		public List<IPreferenceAudiometricMeasurement> AudiometricMeasurements
		{
			get; set;
		}

		/// <summary>
		/// Gets or sets the DefaultRECDAcousticTransformProcedures
		/// </summary>
		[DataMember]
		public Acoustic_Transform_Procedures DefaultRECDAcousticTransformProcedures
		{
			get; set;
		}

		/// <summary>
		/// Gets or sets the DefaultREUGAcousticTransformProcedures
		/// </summary>
		[DataMember]
		public Acoustic_Transform_Procedures DefaultREUGAcousticTransformProcedures
		{
			get; set;
		}

		/// <summary>
		/// Gets or sets the Name
		/// </summary>
		[IgnoreDataMember]
		public ObjectName Name
		{
			get; set;
		}
	}
}
