using System.Collections.Generic;
using System.Linq;
using CyveZo.Fuse.Common;

namespace CyveZo.Fuse.Library.RealEarMeasurement.Common
{
	/// <summary>
	/// Encapsulation of the CruveCollection with Auto rem specifications for dictating the order in which the curves should appear
	/// </summary>
	public class AutoRemCurveCollection
	{
		/// <summary>
		/// The index constants follow curve order, so GetMostRecent treats a higher index as the
		/// later stage.
		/// </summary>
		public const int Target = 0;
		public const int TubeCalibration = 1;
		public const int Reur = 2;
		public const int Reir = 3;
		private readonly Dictionary<int, SysCurve> _Curves = new Dictionary<int, SysCurve>();
		private static readonly SysCurve _EmptyCurve = new SysCurve();

		/// <summary>
		/// Returns an empty closed curve.  This curve is Union compliant.
		/// </summary>
		public static SysCurve EmptyCurve
		{
			// Returns a clone so callers cannot change the shared empty instance.
			get { return _EmptyCurve.Clone(); }
		}

		/// <summary>
		/// Gets or sets the <see cref="CyveZo.Fuse.Common.SysCurve"/> at the specified index for this instance.
		/// </summary>
		public SysCurve this[int index]
		{
			get
			{
				// A missing index returns a fresh empty curve and does not store it; only the
				// setter adds entries.
				return !_Curves.ContainsKey(index) ?
					EmptyCurve :
					_Curves[index];
			}

			set { _Curves[index] = value; }
		}

		/// <summary>
		/// Gets the most recent saved curves.
		/// </summary>
		public SysCurve MostRecent
		{
			get { return GetMostRecent(); }
		}

		/// <summary>
		/// Gets the curves.
		/// </summary>
		/// <value>The curves.</value>
		public IEnumerable<SysCurve> Curves
		{
			get { return _Curves.Values; }
		}

		/// <summary>
		/// Removes the curve.
		/// </summary>
		/// <param name="curveId">The curve identifier.</param>
		public virtual void RemoveCurve(int curveId)
		{
			if (_Curves.ContainsKey(curveId))
				_Curves.Remove(curveId);
		}

		/// <summary>
		/// Removes the curves.
		/// </summary>
		/// <param name="curveIds">The curve ids.</param>
		public virtual void RemoveCurves(params int[] curveIds)
		{
			foreach (var curveId in curveIds)
			{
				RemoveCurve(curveId);
			}
		}

		/// <summary>
		/// Determines whether [contains curve] [the specified curve].
		/// </summary>
		/// <param name="curveType">Type of the curve.</param>
		/// <returns></returns>
		public virtual bool DoesCurveExist(int curveType)
		{
			// Matches on each curve's Type, not on its dictionary key, so it can disagree with the
			// indexer.
			return _Curves.Any(x => (int)x.Value.Type == curveType);
		}

		/// <summary>
		/// Determines whether [contains curves] [the specified curve ids].
		/// </summary>
		/// <param name="curveIds">The curve ids.</param>
		/// <returns></returns>
		public virtual bool DoCurvesExist(params int[] curveIds)
		{
			// An empty argument list returns true.
			bool result = true;

			foreach (var curveId in curveIds)
			{
				result &= DoesCurveExist(curveId);
			}

			return result;
		}

		/// <summary>
		/// Clears this instance.
		/// </summary>
		public virtual void Clear()
		{
			_Curves.Clear();
		}

		/// <summary>
		/// Gets the most recent.
		/// </summary>
		/// <returns></returns>
		protected virtual SysCurve GetMostRecent()
		{
			// Searches from Reir down to Target and returns the first stored curve; keys outside
			// 0..3 are never returned.
			for (int i = Reir; i >= Target; i--)
				if (_Curves.ContainsKey(i))
					return _Curves[i];

			return EmptyCurve;
		}
	}
}
