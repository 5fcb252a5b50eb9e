// Stand-in for the old non-generic linear-algebra API (see Vector.cs): the members the Dooku2
// frequency lowering calls, each handing its work to MathNet.Numerics.
using System;
using System.Linq;

namespace MathNet.Numerics.LinearAlgebra
{
    public partial class Vector
    {
        public Vector Add(double b) => this + b;

        public Vector Subtract(IVector<double> b) => new Vector(_data - ToData(b));

        /// <summary>Multiplies each element by the element of b at its index, in place.</summary>
        public void ArrayMultiplyInplace(IVector<double> b) => _data.PointwiseMultiply(ToData(b), _data);

        /// <summary>The one-column matrix of the elements.</summary>
        public Matrix ToColumnMatrix() => new Matrix(_data.ToColumnMatrix());
    }

    public partial class Matrix
    {
        public static Matrix Zeros(int size) => new Matrix(size, size);

        /// <summary>The square matrix with the elements on its diagonal.</summary>
        public static Matrix Diagonal(IVector<double> diagonal) => new Matrix(Matrix<double>.Build.DenseOfDiagonalArray(diagonal.ToArray()));

        public static Matrix Create(double[][] rows) => new Matrix(Matrix<double>.Build.DenseOfRowArrays(rows));

        public static explicit operator double[][](Matrix m) => m._data.ToRowArrays();

        public Matrix Clone() => new Matrix(_data.Clone());

        /// <summary>The rows firstRow..lastRow and the columns firstColumn..lastColumn, all inclusive.</summary>
        public Matrix GetMatrix(int firstRow, int lastRow, int firstColumn, int lastColumn) =>
            new Matrix(_data.SubMatrix(firstRow, lastRow - firstRow + 1, firstColumn, lastColumn - firstColumn + 1));

        /// <summary>X with this * X = b (least squares where this is not square).</summary>
        public Matrix Solve(Matrix b) => new Matrix(_data.Solve(b._data));
    }

    public partial class ComplexMatrix
    {
        public static ComplexMatrix Identity(int rows, int columns) => new ComplexMatrix(Matrix<System.Numerics.Complex>.Build.DenseDiagonal(rows, columns, System.Numerics.Complex.One));
    }

    public partial class ComplexVector
    {
        /// <summary>The elements themselves, not a copy: an in-place transform of the array changes the vector.</summary>
        public static explicit operator System.Numerics.Complex[](ComplexVector v) => v._data.AsArray() ?? v._data.ToArray();
    }

    public static partial class Matlab
    {
        public static Vector log(IVector<double> v) => new Vector(v.Select(x => Math.Log(x)).ToArray());

        public static Vector cumsum(IVector<double> v)
        {
            var sum = 0.0;
            return new Vector(v.Select(x => sum += x).ToArray());
        }

        public static double median(IVector<double> v) => Statistics.Statistics.Median(v);
    }
}
