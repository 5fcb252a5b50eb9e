namespace DRANOZA.Fitting.Preferences
{
	using CyveZo.XPlatform.Common;
	using CyveZo.XPlatform.Curves;
	using System.Collections.Generic;
	using System.Runtime.Serialization;

	/// <summary>
	/// Defines the <see cref="PreferenceRealEarInputs" />
	/// </summary>
	[DataContract(Name = "PreferenceAudiogramInputs", Namespace = Constants.PEDIATRICS_NAMESPACE)]
	public class PreferenceRealEarInputs : IPreferenceRealEarInputs
	{
		/// <summary>
		/// Gets or sets the StringID
		/// </summary>
		[DataMember]
		public string StringID
		{
			get; set;
		}

		/// <summary>
		/// Gets or sets the DefaultAcousticTransformProcedure
		/// </summary>
		[DataMember]
		public Acoustic_Transform_Procedures? DefaultAcousticTransformProcedure
		{
			get; set;
		}

		/// <summary>
		/// Gets or sets the AcousticTransformProcedures
		/// </summary>
		[DataMember]
		public List<IPreferenceAcousticTransformProcedures> AcousticTransformProcedures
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
