namespace DRANOZA.Fitting.Preferences
{
	using CyveZo.XPlatform.Common;
	using CyveZo.XPlatform.Curves;
	using System.Runtime.Serialization;

	/// <summary>
	/// Defines the <see cref="PreferenceAcousticTransformProcedures" />
	/// </summary>
	[DataContract(Name = "PreferenceTransducer", Namespace = Constants.PEDIATRICS_NAMESPACE)]
	public class PreferenceAcousticTransformProcedures : IPreferenceAcousticTransformProcedures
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
		/// Gets or sets the AcousticTransformProcedure
		/// </summary>
		[DataMember]
		public Acoustic_Transform_Procedures AcousticTransformProcedure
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
