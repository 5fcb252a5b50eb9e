// Stand-in for the old non-generic linear-algebra API (see Vector.cs): the members the Dooku3
// MIE blending calls, each handing its work to MathNet.Numerics.
using System.Collections.Generic;
using System.Linq;

namespace MathNet.Numerics.LinearAlgebra
{
    public partial class Vector
    {
        public Vector(List<double> values) : this(values.ToArray()) { }
    }

    public static partial class Matlab
    {
        /// <summary>The indexes of the non-zero elements.</summary>
        public static int[] find(IVector<double> v) => Enumerable.Range(0, v.Length).Where(n => v[n] != 0).ToArray();

        public static double mean(double[] v) => v.Average();
    }
}
