/*
 * Builds Curve objects either from parallel frequency and gain lists or from matrix text parsed by
 * Matrix.ParseMatlabString. The builders that fill data directly load points into a SortedList
 * keyed by frequency, so each curve's points come out in ascending frequency order. A repeated
 * frequency makes SortedList.Add throw ArgumentException.
 */
using MathNet.Numerics.LinearAlgebra;

using CyveZo.Ratatosk.Numeric;

using System.Linq;
using System.Collections.Generic;



namespace CyveZo.Algorithm.Dooku2
{
    public class CurveHelper
    {
        public static Curve CreateCurve(IList<double> freq, IList<double> gain)
        {
            SortedList<double, double> data = new SortedList<double, double>();

            for (var i = 0; i < freq.Count; i++)
            {
                // Pairs values by index: freq {1000, 500} with gain {3, 6} gives the points 500 to
                // 6 and 1000 to 3. Extra gain entries are ignored, and a shorter gain list throws.
                data.Add(freq[i], gain[i]);
            }
            return (new Curve(data));
        }

        public static Curve CreateCurve(IEnumerable<int> freq, IList<double> gain)
        {
            return CreateCurve(freq.ToVector(), gain);
        }

        public static Curve CreateCurve(IList<int> freq, IList<int> gain)
        {
            return CreateCurve(freq.ToVector(), gain.ToVector());
        }

        public static Curve[] CreateCurve(string matrix)
        {
            if (matrix == null)
            {
                return null;
            }

            var mx = Matrix.ParseMatlabString(matrix);

            var curveList = new List<Curve>();

            // Row 0 holds the frequencies and each later row holds one curve. A 3×4 matrix yields
            // 2 curves of 4 points, and a one-row matrix yields an empty array.
            for (var r = 0; r < mx.RowCount - 1; r++)
            {
                SortedList<double, double> data = new SortedList<double, double>();

                for (var c = 0; c < mx.ColumnCount; c++)
                {
                    data.Add(mx[0, c], mx[r + 1, c]);
                }

                curveList.Add(new Curve(data));
            }

            return curveList.ToArray();
        }

        public static Curve[] CreateCurve(int[] gainFrequencyHandles, string matrix)
        {
            if (matrix == null)
            {
                return null;
            }

            var mx = Matrix.ParseMatlabString(matrix);

            var curveList = new List<Curve>();

            for (var r = 0; r < mx.RowCount; r++)
            {
                SortedList<double, double> data = new SortedList<double, double>();

                for (var c = 0; c < mx.ColumnCount; c++)
                {
                    // Unlike the overload above, every row is a curve, and column c takes its
                    // frequency from gainFrequencyHandles[c]. The handle array needs at least
                    // ColumnCount entries.
                    data.Add(gainFrequencyHandles[c], mx[r, c]);
                }

                curveList.Add(new Curve(data));
            }

            return curveList.ToArray();
        }

        public static Curve CreateCurve(
            KeyValuePair<double, double>[] freq)
        {
            return CreateCurve(
                freq.Select(s => s.Key).ToArray(),
                freq.Select(s => s.Value).ToArray());
        }
    }
}
