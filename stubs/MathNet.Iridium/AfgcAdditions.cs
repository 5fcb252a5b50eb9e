// Stand-in for the old non-generic linear-algebra API (see Vector.cs): the members the Dooku2/Dooku3
// AFGC and DFS initialization parts call, each handing its work to MathNet.Numerics.
using System.Linq;

namespace MathNet.Numerics.LinearAlgebra
{
    public partial class Vector
    {
        /// <summary>The base raised to each element.</summary>
        public static Vector operator ^(double a, Vector b) => new Vector(b.Select(x => System.Math.Pow(a, x)).ToArray());
    }

    public partial class Matrix
    {
        public static Matrix Ones(int rows, int columns) => new Matrix(Matrix<double>.Build.Dense(rows, columns, 1.0));
    }

    public static partial class Matlab
    {
        /// <summary>The larger of a and b at each index.</summary>
        public static Vector max(IVector<double> a, IVector<double> b) => new Vector(a.Zip(b, System.Math.Max).ToArray());

        public static ComplexVector freqz(double[] b, double[] a, IVector<double> w) => freqz(new Vector(b), new Vector(a), w);
    }
}
