/*
 * Converts pediatrics preference curves and points to the domain curve and point types and back.
 * Curve conversion copies the curve type and input level, then passes the point list to the list
 * converter. The list converter turns each point into its counterpart through the single-point
 * converter. Every converter returns null for null input, and the list converters drop null
 * entries, so an output list can be shorter than its input.
 */
using CyveZo.XPlatform.Curves;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace DRANOZA.Fitting.Preferences
{
	/// <summary>
	/// Defines the <see cref="PediatricsPreferencesExtentions" />
	/// </summary>
	public static class PediatricsPreferencesExtentions
	{
		/// <summary>
		/// The ConvertToPreferenceCurve
		/// </summary>
		/// <param name="domainCurve">The domainCurve<see cref="IDomainCurve"/></param>
		/// <returns>The <see cref="IPreferenceCurve"/></returns>
		public static IPreferenceCurve ConvertToPreferenceCurve(this IDomainCurve domainCurve)
		{
			IPreferenceCurve result = null;

			if (domainCurve != null)
			{
				// The domain curve is cast to ICurve to reach CurvePoints. A null point list
				// leaves the preference curve's CurvePoints null rather than an empty list.
				result = new PreferenceCurve()
				{
					CurveType = domainCurve.CurveType,
					SoundInputLevel = domainCurve.SoundInputLevel,
					CurvePoints = ((ICurve)domainCurve).CurvePoints?.ConvertToPreferencePoints()
				};
			}

			return result;
		}

		/// <summary>
		/// The ConvertToPreferencePoints
		/// </summary>
		/// <param name="domainPoints">The domainPoints<see cref="IList{IPoint}"/></param>
		/// <returns>The <see cref="List{IPreferencePoint}"/></returns>
		public static List<IPreferencePoint> ConvertToPreferencePoints(this IList<IPoint> domainPoints)
		{
			List<IPreferencePoint> result = null;

			if (domainPoints != null)
			{
				// An empty input list gives an empty list, not null, so callers can tell "no
				// points" from "no list".
				result = new List<IPreferencePoint>();
				foreach (var domainPoint in domainPoints)
				{
					// Null entries are skipped rather than kept as null, so three points with one
					// null give a two-item list.
					var prefPoint = domainPoint != null ? domainPoint.ConvertToPreferencePoint() : null;
					if (prefPoint != null)
					{
						result.Add(prefPoint);
					}
				}
			}

			return result;
		}

		/// <summary>
		/// The ConvertToPreferencePoint
		/// </summary>
		/// <param name="domainPoint">The domainPoint<see cref="IPoint"/></param>
		/// <returns>The <see cref="IPreferencePoint"/></returns>
		public static IPreferencePoint ConvertToPreferencePoint(this IPoint domainPoint)
		{
			PreferencePoint result = null;

			if (domainPoint != null)
			{
				// Frequency and Intensity are copied unchanged, with no range check or scaling.
				result = new PreferencePoint()
				{
					Frequency = domainPoint.Frequency,
					Intensity = domainPoint.Intensity
				};
			}

			return result;
		}

		/// <summary>
		/// The ConvertToDomainCurve
		/// </summary>
		/// <param name="preferenceCurve">The preferenceCurve<see cref="IPreferenceCurve"/></param>
		/// <returns>The <see cref="IDomainCurve"/></returns>
		public static IDomainCurve ConvertToDomainCurve(this IPreferenceCurve preferenceCurve)
		{
			IDomainCurve result = null;

			if (preferenceCurve != null)
			{
				result = new DomainCurve()
				{
					CurveType = preferenceCurve.CurveType,
					SoundInputLevel = preferenceCurve.SoundInputLevel
				};

				// Points are converted first and wrapped in an ObservableCollection only when the
				// result is non-null. When the preference curve has null CurvePoints, the new
				// DomainCurve keeps whatever CurvePoints its constructor set.
				IList<IPoint> points = preferenceCurve.CurvePoints?.ConvertToPoints();
				if (points != null)
				{
					((ICurve)result).CurvePoints = new ObservableCollection<IPoint>(points);
				}
			}

			// Null only when preferenceCurve is null; a curve with no points still yields a
			// DomainCurve.
			return result;
		}

		/// <summary>
		/// The ConvertToPoints
		/// </summary>
		/// <param name="preferencePoints">The preferencePoints<see cref="List{IPreferencePoint}"/></param>
		/// <returns>The <see cref="List{IPoint}"/></returns>
		public static List<IPoint> ConvertToPoints(this List<IPreferencePoint> preferencePoints)
		{
			List<IPoint> result = null;

			if (preferencePoints != null)
			{
				// Mirrors ConvertToPreferencePoints: empty input gives an empty list, and null
				// entries are dropped.
				result = new List<IPoint>();
				foreach (var prefPoint in preferencePoints)
				{
					IPoint domainPoint = prefPoint != null ? prefPoint.ConvertToPoint() : null;
					if (domainPoint != null)
					{
						result.Add(domainPoint);
					}
				}
			}

			return result;
		}

		/// <summary>
		/// The ConvertToPoint
		/// </summary>
		/// <param name="preferencePoint">The preferencePoint<see cref="IPreferencePoint"/></param>
		/// <returns>The <see cref="IPoint"/></returns>
		public static IPoint ConvertToPoint(this IPreferencePoint preferencePoint)
		{
			IPoint result = null;

			if (preferencePoint != null)
			{
				// This is the reverse of ConvertToPreferencePoint, copying Frequency and Intensity
				// into a new DomainPoint.
				result = new DomainPoint()
				{
					Frequency = preferencePoint.Frequency,
					Intensity = preferencePoint.Intensity
				};
			}

			return result;
		}
	}
}
