// Stand-in for the old non-generic linear-algebra API (see Vector.cs): the members the Dooku2
// directional calibration filter design calls, each handing its work to MathNet.Numerics.
using System;
using System.Collections.Generic;
using System.Linq;

namespace MathNet.Numerics.LinearAlgebra
{
    /// <summary>A matrix read and written element by element.</summary>
    public interface IMatrix<T>
    {
        T this[int row, int column] { get; set; }
    }

    public partial class Matrix : IMatrix<double>
    {
        /// <summary>The matrix of the given rows, filled column by column from the values.</summary>
        public Matrix(IVector<double> values, int rows) : this(Matrix<double>.Build.Dense(rows, values.Length / rows, values.ToArray())) { }

        public static ComplexMatrix operator *(System.Numerics.Complex a, Matrix b) => new ComplexMatrix(b.Data.Map(x => a * x));
    }

    public partial class ComplexVector
    {
        /// <summary>The complex vector of the real and imaginary parts.</summary>
        public static ComplexVector Create(IList<double> real, IList<double> imaginary) =>
            new ComplexVector(real.Zip(imaginary, (re, im) => new System.Numerics.Complex(re, im)).ToArray());

        public ComplexVector this[slice indexes] => new ComplexVector(indexes.Indexes().Select(n => _data[n]).ToArray());

        public ComplexVector Conjugate() => new ComplexVector(_data.Conjugate());

        /// <summary>The imaginary parts.</summary>
        public Vector Imag() => new Vector(_data.Imaginary());

        public static ComplexVector operator *(System.Numerics.Complex a, ComplexVector b) => new ComplexVector(b._data * a);

        public static ComplexVector operator +(ComplexVector a, double b) => new ComplexVector(a._data + b);
    }

    public partial class ComplexMatrix
    {
        public void SetRowVector(ComplexVector row, int rowIndex) => _data.SetRow(rowIndex, row.CopyToArray());

        /// <summary>The real parts.</summary>
        public Matrix Real() => new Matrix(_data.Real());

        /// <summary>The imaginary parts.</summary>
        public Matrix Imag() => new Matrix(_data.Imaginary());
    }

    public static partial class Matlab
    {
        public static Vector ones(int length) => Vector.Ones(length);

        public static int length(IVector<System.Numerics.Complex> v) => v.Length;

        /// <summary>The phase of each element, in (-pi, pi].</summary>
        public static Vector angle(IVector<System.Numerics.Complex> v) => new Vector(v.Select(c => c.Phase).ToArray());

        /// <summary>The phase with each jump of more than pi between neighbours taken out by whole turns of 2 pi.</summary>
        public static Vector unwrap(IVector<double> v)
        {
            var result = new Vector(v.Length);
            var turns = 0.0;
            for (var n = 0; n < v.Length; n++)
            {
                if (n > 0)
                {
                    var step = v[n] - v[n - 1];
                    if (Math.Abs(step) > Math.PI)
                    {
                        turns -= 2 * Math.PI * Math.Round(step / (2 * Math.PI), MidpointRounding.AwayFromZero);
                    }
                }
                result[n] = v[n] + turns;
            }
            return result;
        }

        public static ComplexVector valcat(IVector<System.Numerics.Complex> first, IVector<System.Numerics.Complex> second) => new ComplexVector(first.Concat(second).ToArray());

        public static ComplexVector valcat(IVector<System.Numerics.Complex> first, System.Numerics.Complex last) => new ComplexVector(first.Append(last).ToArray());

        /// <summary>The column matrix of the vector.</summary>
        public static Matrix transpose(IVector<double> v) => new Matrix(v, v.Length);

        /// <summary>[a; b]: the rows of b below those of a.</summary>
        public static Matrix vertcat(Matrix a, Matrix b) => new Matrix(a.Data.Stack(b.Data));

        public static ComplexVector exp(IVector<System.Numerics.Complex> v) => new ComplexVector(v.Select(System.Numerics.Complex.Exp).ToArray());

        public static ComplexVector roots(double[] coefficients) => roots(new Vector(coefficients));

        public static ComplexVector freqz(double[] b, double a, IVector<double> w) => freqz(new Vector(b), a, w);

        public static ComplexVector freqz(double[] b, double a, int n) => freqz(new Vector(b), a, n);

        public static ComplexVector freqz(IVector<double> b, double[] a, IVector<double> w) => freqz(b, new Vector(a), w);
    }
}
