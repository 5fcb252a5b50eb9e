// Stand-in for the old non-generic linear-algebra API (see Vector.cs): the real matrix.
using System;
using System.Globalization;
using System.Linq;

namespace MathNet.Numerics.LinearAlgebra
{
    [Serializable]
    public partial class Matrix
    {
        private readonly Matrix<double> _data;

        public Matrix() : this(0, 0) { }

        public Matrix(int rows, int columns) : this(Matrix<double>.Build.Dense(rows, columns)) { }

        internal Matrix(Matrix<double> data)
        {
            _data = data;
        }

        internal Matrix<double> Data => _data;

        public int RowCount => _data.RowCount;

        public int ColumnCount => _data.ColumnCount;

        public double this[int row, int column]
        {
            get => _data[row, column];
            set => _data[row, column] = value;
        }

        public static Matrix CreateFromColumns(System.Collections.Generic.IList<Vector> columns) => new Matrix(Matrix<double>.Build.DenseOfColumnVectors(columns.Select(c => c.Data)));

        public static Matrix Create(double[,] values) => new Matrix(Matrix<double>.Build.DenseOfArray(values));

        public static Matrix Zeros(int rows, int columns) => new Matrix(rows, columns);

        public static Matrix Identity(int rows, int columns) => new Matrix(Matrix<double>.Build.DenseDiagonal(rows, columns, 1.0));

        public double[,] CopyToArray() => _data.ToArray();

        public void SetRowVector(Vector row, int rowIndex) => _data.SetRow(rowIndex, row.Data);

        public Vector GetRowVector(int rowIndex) => new Vector(_data.Row(rowIndex));

        public Vector GetColumnVector(int columnIndex) => new Vector(_data.Column(columnIndex));

        /// <summary>Formats as a MATLAB matrix, rows separated by ';', e.g. "[1 2;3 4]".</summary>
        public string ToMatlabString() =>
            "[" + string.Join(";", _data.EnumerateRows().Select(r => string.Join(" ", r.Select(Vector.Format)))) + "]";

        /// <summary>Reads a MATLAB matrix such as "[1 2;3 4]".</summary>
        public static Matrix ParseMatlabString(string text)
        {
            var rows = text.Trim().TrimStart('[').TrimEnd(']').Split(';', StringSplitOptions.RemoveEmptyEntries)
                .Select(r => Matlab.SplitElements(r).Select(s => double.Parse(s, CultureInfo.InvariantCulture)).ToArray())
                .ToArray();
            return new Matrix(Matrix<double>.Build.DenseOfRowArrays(rows));
        }

        public CholeskyDecomposition CholeskyDecomposition => new CholeskyDecomposition(this);

        /// <summary>The 2-norm, the largest singular value.</summary>
        public double Norm2() => _data.L2Norm();

        public static Matrix operator +(Matrix a, Matrix b) => new Matrix(a._data + b._data);
        public static Matrix operator -(Matrix a, Matrix b) => new Matrix(a._data - b._data);
        public static Matrix operator *(Matrix a, double b) => new Matrix(a._data * b);
        public static Matrix operator *(double a, Matrix b) => new Matrix(b._data * a);
        public static Matrix operator *(Matrix a, Matrix b) => new Matrix(a._data * b._data);

        public override string ToString() => ToMatlabString();
    }
}
