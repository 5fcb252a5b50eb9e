// Stand-in for the old non-generic linear-algebra API (see Vector.cs): the complex matrix.
using System;
using System.Linq;


namespace MathNet.Numerics.LinearAlgebra
{
    [Serializable]
    public partial class ComplexMatrix
    {
        private readonly Matrix<System.Numerics.Complex> _data;

        public ComplexMatrix(int rows, int columns) : this(Matrix<System.Numerics.Complex>.Build.Dense(rows, columns)) { }

        internal ComplexMatrix(Matrix<System.Numerics.Complex> data)
        {
            _data = data;
        }

        internal Matrix<System.Numerics.Complex> Data => _data;

        public int RowCount => _data.RowCount;

        public int ColumnCount => _data.ColumnCount;

        public System.Numerics.Complex this[int row, int column]
        {
            get => _data[row, column];
            set => _data[row, column] = value;
        }

        /// <summary>The one-row matrix holding the vector.</summary>
        public static ComplexMatrix Create(IVector<double> row) =>
            new ComplexMatrix(Matrix<System.Numerics.Complex>.Build.DenseOfRowArrays(row.Select(x => new System.Numerics.Complex(x, 0)).ToArray()));

        public ComplexVector GetRowVector(int row) => new ComplexVector(_data.Row(row));

        public ComplexVector GetColumnVector(int column) => new ComplexVector(_data.Column(column));

        public void SetColumnVector(ComplexVector column, int columnIndex) => _data.SetColumn(columnIndex, column.CopyToArray());

        /// <summary>The matrix of the given rows.</summary>
        public ComplexMatrix GetMatrix(int[] rows) =>
            new ComplexMatrix(Matrix<System.Numerics.Complex>.Build.DenseOfRowVectors(rows.Select(r => _data.Row(r))));

        public ComplexMatrix GetMatrix(slice rows) => GetMatrix(rows.Indexes());

        /// <summary>Multiplies every element by the factor.</summary>
        public void MultiplyInplace(double factor) => _data.Multiply(factor, _data);

        /// <summary>Multiplies row (or, for a one-row matrix, column) n by the vector's element n.</summary>
        public void MultiplyInplace(IVector<double> factors) => Scale(factors.Select(x => new System.Numerics.Complex(x, 0)).ToArray(), _data);

        /// <summary>Multiplies row (or, for a one-row matrix, column) n by the vector's element n.</summary>
        public void MultiplyInplace(IVector<System.Numerics.Complex> factors) => Scale(factors.ToArray(), _data);

        /// <summary>Divides row (or, for a one-row matrix, column) n by the vector's element n.</summary>
        public ComplexMatrix ArrayDivide(IVector<System.Numerics.Complex> divisors)
        {
            var result = new ComplexMatrix(_data.Clone());
            Scale(divisors.Select(d => 1 / d).ToArray(), result._data);
            return result;
        }

        private void Scale(System.Numerics.Complex[] factors, Matrix<System.Numerics.Complex> target)
        {
            if (factors.Length == RowCount)
            {
                for (var r = 0; r < RowCount; r++)
                {
                    target.SetRow(r, _data.Row(r) * factors[r]);
                }
            }
            else
            {
                for (var c = 0; c < ColumnCount; c++)
                {
                    target.SetColumn(c, _data.Column(c) * factors[c]);
                }
            }
        }

        /// <summary>Re(A' A), A' the conjugate transpose: the normal matrix of the complex system solved for real unknowns.</summary>
        public Matrix realATxA(bool realPart)
        {
            var product = _data.ConjugateTranspose() * _data;
            return new Matrix(product.Map(c => c.Real));
        }

        /// <summary>Re(A' B.'), A' the conjugate and B.' the plain transpose; a vector B counts as one row.</summary>
        public Matrix realAconjxBdT(IVector<System.Numerics.Complex> b) => realAconjxBdT(Matlab.reshape(b, 1, b.Length));

        public Matrix realAconjxBdT(ComplexMatrix b) => new Matrix((_data.ConjugateTranspose() * b._data.Transpose()).Map(c => c.Real));

        internal ComplexMatrix Transpose(bool conjugate) => new ComplexMatrix(conjugate ? _data.ConjugateTranspose() : _data.Transpose());

        public static ComplexMatrix operator *(ComplexMatrix a, ComplexMatrix b) => new ComplexMatrix(a._data * b._data);

        public static ComplexMatrix operator *(ComplexMatrix a, double b) => new ComplexMatrix(a._data * b);

        public static ComplexMatrix operator *(ComplexMatrix a, Matrix b) => new ComplexMatrix(a._data * b.Data.Map(x => new System.Numerics.Complex(x, 0)));

        /// <summary>Multiplies row (or, for a one-row matrix, column) n by the vector's element n.</summary>
        public static ComplexMatrix operator *(ComplexMatrix a, Vector b)
        {
            var result = new ComplexMatrix(a._data.Clone());
            result.MultiplyInplace(b);
            return result;
        }

        /// <summary>Multiplies row (or, for a one-row matrix, column) n by the vector's element n.</summary>
        public static ComplexMatrix operator *(ComplexMatrix a, ComplexVector b)
        {
            var result = new ComplexMatrix(a._data.Clone());
            result.MultiplyInplace(b);
            return result;
        }
    }
}
