// Stand-in for the old non-generic linear-algebra API (see Vector.cs): the members the Dooku3
// DFS calibration record and AFGC modeller call, each handing its work to MathNet.Numerics.
using System.Linq;

namespace MathNet.Numerics.LinearAlgebra
{
    public partial class Matrix
    {
        public static Matrix Transpose(Matrix m) => new Matrix(m.Data.Transpose());

        /// <summary>The rows the slice names, in its order.</summary>
        public Matrix this[slice rows] => new Matrix(Matrix<double>.Build.DenseOfRowVectors(rows.Select(r => _data.Row(r))));
    }

    public partial class ComplexVector
    {
        public static ComplexVector operator *(MathNet.Numerics.Complex a, ComplexVector b) => new ComplexVector(b._data * new System.Numerics.Complex(a.Real, a.Imag));
    }

    public static partial class Matlab
    {
        /// <summary>The matrix's values, column by column, as one vector (Matlab's m(:)).</summary>
        public static Vector reshape(Matrix m) => new Vector(m.Data.ToColumnMajorArray());

        /// <summary>The columns of b to the right of a's.</summary>
        public static Matrix horzcat(Matrix a, Matrix b) => new Matrix(a.Data.Append(b.Data));
    }
}
