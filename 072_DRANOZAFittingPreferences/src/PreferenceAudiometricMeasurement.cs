namespace DRANOZA.Fitting.Preferences
{
	using CyveZo.XPlatform.Common;
	using CyveZo.XPlatform.FittingRules.Interfaces;
	using System.Runtime.Serialization;

	/// <summary>
	/// Defines the <see cref="PreferenceAudiometricMeasurement" />
	/// </summary>
	[DataContract(Name = "PreferenceAudiometricMeasurement", Namespace = Constants.PEDIATRICS_NAMESPACE)]
	public class PreferenceAudiometricMeasurement : IPreferenceAudiometricMeasurement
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
		/// Gets or sets the AudiometricMeasurement
		/// </summary>
		[DataMember]
		public AudiometricMeasurement AudiometricMeasurement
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
