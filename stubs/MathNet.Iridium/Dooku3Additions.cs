// Stand-in for the old non-generic linear-algebra API (see Vector.cs): the members the Dooku3
// DFS calibration record calls, each handing its work to MathNet.Numerics.
namespace MathNet.Numerics.LinearAlgebra
{
    public partial class Matrix
    {
        public static Matrix Transpose(Matrix m) => new Matrix(m.Data.Transpose());
    }

    public static partial class Matlab
    {
        /// <summary>The matrix's values, column by column, as one vector (Matlab's m(:)).</summary>
        public static Vector reshape(Matrix m) => new Vector(m.Data.ToColumnMajorArray());
    }
}
