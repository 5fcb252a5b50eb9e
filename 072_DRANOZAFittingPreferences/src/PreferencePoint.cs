namespace DRANOZA.Fitting.Preferences
{
	using System.Runtime.Serialization;

	/// <summary>
	/// Defines the <see cref="PreferencePoint" />
	/// </summary>
	[DataContract(Name = "PreferencePoint", Namespace = Constants.PEDIATRICS_NAMESPACE)]
	public class PreferencePoint : IPreferencePoint
	{
		/// <summary>
		/// Gets or sets the Frequency
		/// </summary>
		[DataMember]
		public short Frequency
		{
			get; set;
		}

		/// <summary>
		/// Gets or sets the Intensity
		/// </summary>
		[DataMember]
		public double Intensity
		{
			get; set;
		}

		/// <summary>
		/// The Equals
		/// </summary>
		/// <param name="obj">The obj<see cref="object"/></param>
		/// <returns>The <see cref="bool"/></returns>
		public override bool Equals(object obj)
		{
			// Intensity is compared with exact double equality, so values that differ by rounding
			// after conversion compare unequal.
			PreferencePoint _preferencePoint = obj as PreferencePoint;

			return _preferencePoint != null &&
				this.Frequency == _preferencePoint.Frequency &&
				this.Intensity == _preferencePoint.Intensity;
		}

		/// <summary>
		/// The GetHashCode
		/// </summary>
		/// <returns>The <see cref="int"/></returns>
		public override int GetHashCode()
		{
			var hashCode = 1958772339;
			hashCode = hashCode * -1521134295 + Frequency.GetHashCode();
			hashCode = hashCode * -1521134295 + Intensity.GetHashCode();
			return hashCode;
		}
	}
}
