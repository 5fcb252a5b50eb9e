using System.Collections.Generic;
using System.Linq;
using MathNet.Numerics.LinearAlgebra;
using CyveZo.Ratatosk.Numeric;

namespace CyveZo.Algorithm.Dooku3
{
    /// <summary>
    /// Builds curves from paired frequency and gain values.
    /// </summary>
    public static class CurveHelper
    {
        public static Curve CreateCurve(IList<double> freq, IList<double> gain)
        {
            var data = new SortedList<double, double>();
            for (var i = 0; i < freq.Count; i++)
            {
                data.Add(freq[i], gain[i]);
            }

            return new Curve(data);
        }

        public static Curve CreateCurve(IEnumerable<int> freq, IList<double> gain)
        {
            return CreateCurve(freq.Select(f => (double)f).ToList(), gain);
        }

        public static Curve CreateCurve(IList<int> freq, IList<int> gain)
        {
            return CreateCurve(freq.Select(f => (double)f).ToList(), gain.Select(g => (double)g).ToList());
        }

        /// <summary>
        /// Every row of the matrix is a curve; gainFrequencyHandles[c] is the frequency of column c.
        /// </summary>
        public static Curve[] CreateCurve(int[] gainFrequencyHandles, string matrix)
        {
            if (matrix == null)
            {
                return null;
            }

            var mx = Matrix.ParseMatlabString(matrix);
            var curves = new List<Curve>();
            for (var r = 0; r < mx.RowCount; r++)
            {
                var data = new SortedList<double, double>();
                for (var c = 0; c < mx.ColumnCount; c++)
                {
                    data.Add(gainFrequencyHandles[c], mx[r, c]);
                }

                curves.Add(new Curve(data));
            }

            return curves.ToArray();
        }
    }
}
