namespace DRANOZA.Fitting.Preferences
{
	using CyveZo.XPlatform.Common;
	using CyveZo.XPlatform.Curves;
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Runtime.Serialization;

	/// <summary>
	/// Defines the <see cref="PreferenceCurve" />
	/// </summary>
	[DataContract(Name = "PreferenceCurve", Namespace = Constants.PEDIATRICS_NAMESPACE)]
	public class PreferenceCurve : IPreferenceCurve
	{
		/// <summary>
		/// Gets or sets the CurveType
		/// </summary>
		[DataMember]
		public CurveType CurveType
		{
			get; set;
		}

		/// <summary>
		/// Gets or sets the SoundInputLevel
		/// </summary>
		[DataMember]
		public InputLevel SoundInputLevel
		{
			get; set;
		}

		/// <summary>
		/// Gets or sets the CurvePoints
		/// </summary>
		[DataMember]
		public List<IPreferencePoint> CurvePoints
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
			// Curves are equal only if type, input level and points match pairwise by position, so
			// the same points in a different order compare unequal.
			bool isEqual = false;

			PreferenceCurve _preferenceCurve = obj as PreferenceCurve;
			isEqual = _preferenceCurve != null &&
				this.CurveType == _preferenceCurve.CurveType &&
				this.SoundInputLevel == _preferenceCurve.SoundInputLevel;

			if (isEqual)
			{
				// Important Notes -
				// This logic assumes that the sequece of the items in the list is the same. 
				// Hence we need to ensure that the order of the items does not change at any point of time.

				if (this.CurvePoints == null && _preferenceCurve.CurvePoints == null)
				{
					// XmlFile.Curves == null == Current.Curves
					isEqual = isEqual && true;
				}
				else if ((this.CurvePoints != null && _preferenceCurve.CurvePoints == null) ||
					(this.CurvePoints == null && _preferenceCurve.CurvePoints != null))
				{
					// XmlFile.Curves == null != current.Curves
					// XmlFile.Curves != null != current.Curves
					isEqual = false;
				}
				else if (this.CurvePoints != null && _preferenceCurve.CurvePoints != null)
				{
					if (this.CurvePoints.Count != _preferenceCurve.CurvePoints.Count)
					{
						// The count of curve points are not equal, hence we can't do further comparison.
						isEqual = false;
					}
					else
					{
						// Compare XmlFile.Curves with Current.Curves.
						for (int i = 0; i < this.CurvePoints.Count; i++)
						{
							// A null point at index i makes the curves unequal even when the other
							// curve also has null there.
							isEqual = isEqual && (this.CurvePoints[i]?.Equals(_preferenceCurve.CurvePoints[i]) ?? false);
							if (!isEqual)
							{
								break;
							}
						}
					}
				}
			}

			return isEqual;
		}

		/// <summary>
		/// The GetHashCode
		/// </summary>
		/// <returns>The <see cref="int"/></returns>
		public override int GetHashCode()
		{
			var hashCode = 854880725;
			hashCode = hashCode * -1521134295 + CurveType.GetHashCode();
			hashCode = hashCode * -1521134295 + SoundInputLevel.GetHashCode();
			hashCode = hashCode * -1521134295 + (CurvePoints == null ? 0 : CurvePoints.Count);
			return hashCode;
		}
	}
}
