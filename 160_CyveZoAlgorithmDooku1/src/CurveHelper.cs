/*
 * Builds Curve objects from paired frequency and gain values, or parses a Matlab-format matrix
 * string into several curves. Each overload turns its input into doubles and collects the points
 * in a SortedList keyed by frequency, so every curve is ordered by frequency. A repeated frequency
 * makes SortedList.Add throw ArgumentException.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using MathNet.Numerics.LinearAlgebra;

using CyveZo.Ratatosk.Numeric;

namespace CyveZo.Algorithm.Dooku1
{
	public class CurveHelper
	{
		public static Curve CreateCurve(IList<double> freq, IList<double> gain)
		{
			var sortedList = new SortedList<double, double>();

			// The loop runs over freq.Count. A shorter gain list throws when it is indexed past
			// its end, and extra gain values are ignored.
			for (var i = 0; i < freq.Count; i++)
				sortedList.Add(freq[i], gain[i]);

			return new Curve(sortedList);
		}

		public static Curve CreateCurve(IEnumerable<int> freq, IList<double> gain)
		{
			return CreateCurve(freq.Select(s => (double)s).ToArray(), gain);
		}

		public static Curve CreateCurve(IList<int> freq, IList<int> gain)
		{
			return CreateCurve(freq.Select(Convert.ToDouble).ToArray(), gain.Select(Convert.ToDouble).ToArray());
		}

		#region Specialized Curve Creations

		/// <summary>
		/// Parse a Matrix into a Curve array
		/// </summary>
		public static Curve[] CreateCurve(int[] gainFrequencyHandles, string matrix)
		{
			// A null matrix gives null, not an empty array.
			if (matrix == null)
				return null;
			
			Matrix m = Matrix.ParseMatlabString(matrix);

			var curves = new List<Curve>();

			for (var row = 0; row < m.RowCount; row++)
			{
				var sortedList = new SortedList<double, double>();
				for (var col = 0; col < m.ColumnCount; col++)
					sortedList.Add(gainFrequencyHandles[col], m[row, col]);

				curves.Add(new Curve(sortedList));
			}

			return curves.ToArray();
		}

		/// <summary>
		/// Parse a Matrix into a Curve array
		/// </summary>
		public static Curve[] CreateCurve(string matrix)
		{
			if (matrix == null)
				return null;
			
			Matrix m = Matrix.ParseMatlabString(matrix);

			var curves = new List<Curve>();

			// Row 0 holds the frequencies shared by all curves, and each later row gives one
			// curve. A 3x4 matrix therefore yields two curves of four points each, and a
			// single-row matrix yields an empty array.
			for (var row = 0; row < m.RowCount - 1; row++)
			{
				var sortedList = new SortedList<double, double>();
				for (var col = 0; col < m.ColumnCount; col++)
					sortedList.Add(m[0, col], m[1 + row, col]);

				curves.Add(new Curve(sortedList));
			}

			return curves.ToArray();
		}

		/// <summary>
		/// Create a Curve from frequency/value pairs.
		/// </summary>
		public static Curve CreateCurve(KeyValuePair<double, double>[] freq)
		{
			return CreateCurve(freq.Select(s => s.Key).ToArray(), freq.Select(s => s.Value).ToArray());
		}

		#endregion
	}
}
