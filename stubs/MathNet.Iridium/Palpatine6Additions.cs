// Stand-in for the old non-generic linear-algebra API (see Vector.cs): the members the Palpatine6
// DFS parts call, each handing its work to MathNet.Numerics.
using System.Linq;

namespace MathNet.Numerics.LinearAlgebra
{
    public partial class Vector
    {
        /// <summary>This vector followed by the elements of b.</summary>
        public Vector valcat(IVector<double> b) => Matlab.valcat(this, b);
    }

    public static partial class Matlab
    {
        /// <summary>The smaller of a and b at each index.</summary>
        public static Vector min(IVector<double> a, IVector<double> b) => new Vector(a.Zip(b, System.Math.Min).ToArray());
    }
}
