namespace DRANOZA.Fitting.Preferences
{
	using CyveZo.XPlatform.Curves;
	using CyveZo.XPlatform.FittingRules.Interfaces;
	using System.Collections.Generic;
	using System.Runtime.Serialization;

	/// <summary>
	/// Defines the <see cref="PreferenceAudiogramInputs" />
	/// </summary>
	[DataContract(Name = "PreferenceAudiogramInputs", Namespace = Constants.PEDIATRICS_NAMESPACE)]
	public class PreferenceAudiogramInputs : IPreferenceAudiogramInputs
	{
		/// <summary>
		/// Gets or sets the DefaultMeasurementMethod
		/// </summary>
		[DataMember]
		public MeasurementMethod? DefaultMeasurementMethod
		{
			get; set;
		}

		/// <summary>
		/// Gets or sets the PreferenceMeasurementMethods
		/// </summary>
		[DataMember]
		public List<IPreferenceMeasurementMethod> PreferenceMeasurementMethods
		{
			get; set;
		}
	}
}
