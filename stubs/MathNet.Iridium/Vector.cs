// Stand-in for the old non-generic linear-algebra API (MathNet Iridium: Vector, Matrix,
// ComplexVector, IVector<T> and the Matlab helpers) that the algorithm parts call and that the
// served MathNet.Numerics no longer has. It keeps only the members the parts call and hands the
// work to MathNet.Numerics.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace MathNet.Numerics.LinearAlgebra
{
    public interface IVector<T> : IEnumerable<T>
    {
        int Length { get; }
        T this[int index] { get; set; }
    }

    [Serializable]
    public partial class Vector : IVector<double>, IList<double>
    {
        private Vector<double> _data;

        public Vector() : this(0) { }

        public Vector(int length) : this(Vector<double>.Build.Dense(length)) { }

        public Vector(int length, double value) : this(Vector<double>.Build.Dense(length, value)) { }

        public Vector(double[] values) : this(Vector<double>.Build.DenseOfArray((double[])values.Clone())) { }

        public Vector(IVector<double> values) : this(Vector<double>.Build.DenseOfEnumerable(values)) { }

        internal Vector(Vector<double> data)
        {
            _data = data;
        }

        internal Vector<double> Data => _data;

        public int Length => _data.Count;

        public double this[int index]
        {
            get => _data[index];
            set => _data[index] = value;
        }

        public Vector this[slice indexes]
        {
            get => new Vector(indexes.Indexes().Select(n => _data[n]).ToArray());
            set
            {
                var target = indexes.Indexes();
                for (var n = 0; n < target.Length; n++)
                {
                    _data[target[n]] = value[n];
                }
            }
        }

        public Vector this[int[] indexes]
        {
            get => new Vector(indexes.Select(n => _data[n]).ToArray());
            set
            {
                for (var n = 0; n < indexes.Length; n++)
                {
                    _data[indexes[n]] = value[n];
                }
            }
        }

        /// <summary>Sets the elements where the mask is true.</summary>
        public double this[BoolVector mask]
        {
            set
            {
                for (var n = 0; n < mask.Length; n++)
                {
                    if (mask[n])
                    {
                        _data[n] = value;
                    }
                }
            }
        }

        /// <summary>Changes the length, new elements taking the value given.</summary>
        public void resize(int length, double value)
        {
            var old = _data.ToArray();
            var resized = Vector<double>.Build.Dense(length, value);
            for (var n = 0; n < Math.Min(length, old.Length); n++)
            {
                resized[n] = old[n];
            }
            _data = resized;
        }

        /// <summary>Changes the length, new elements being zero.</summary>
        public void resize(int length) => resize(length, 0.0);

        /// <summary>The largest absolute value.</summary>
        public double NormInf() => _data.InfinityNorm();

        /// <summary>The Euclidean norm.</summary>
        public double Norm() => _data.L2Norm();

        public static Vector Create(double[] values) => new Vector(values);

        public static Vector Zeros(int length) => new Vector(length);

        public static Vector Ones(int length) => new Vector(length, 1.0);

        public static double ScalarProduct(IVector<double> a, IVector<double> b) => ToData(a).DotProduct(ToData(b));

        public double[] CopyToArray() => _data.ToArray();

        public Vector Clone() => new Vector(_data.Clone());

        internal static Vector<double> ToData(IVector<double> v) =>
            v is Vector vector ? vector._data : Vector<double>.Build.DenseOfEnumerable(v);

        /// <summary>Formats as a MATLAB row vector, e.g. "[1 2.5 3]".</summary>
        public string ToMatlabString() => "[" + string.Join(" ", _data.Select(Format)) + "]";

        /// <summary>Reads a MATLAB row or column vector such as "[1 2.5 3]", "[1,2;3]" or "4".</summary>
        public static Vector ParseMatlabString(string text) =>
            new Vector(Matlab.SplitElements(text).Select(s => double.Parse(s, CultureInfo.InvariantCulture)).ToArray());

        internal static string Format(double value) => value.ToString("R", CultureInfo.InvariantCulture);

        public static implicit operator Vector(double[] values) => new Vector(values);

        public static explicit operator double[](Vector v) => v.CopyToArray();

        public static Vector operator +(Vector a, Vector b) => new Vector(a._data + b._data);
        public static Vector operator -(Vector a, Vector b) => new Vector(a._data - b._data);
        public static Vector operator -(Vector a) => new Vector(-a._data);
        public static Vector operator +(Vector a, double b) => new Vector(a._data + b);
        public static Vector operator -(Vector a, double b) => new Vector(a._data - b);
        public static Vector operator -(double a, Vector b) => new Vector(a - b._data);
        public static Vector operator +(double a, Vector b) => new Vector(b._data + a);
        public static Vector operator *(Vector a, double b) => new Vector(a._data * b);
        public static Vector operator *(double a, Vector b) => new Vector(b._data * a);
        public static Vector operator /(Vector a, double b) => new Vector(a._data / b);
        public static Vector operator /(double a, Vector b) => new Vector(a / b._data);

        /// <summary>Element by element product, as MATLAB's .*</summary>
        public static Vector operator *(Vector a, Vector b) => new Vector(a._data.PointwiseMultiply(b._data));

        /// <summary>Element by element quotient, as MATLAB's ./</summary>
        public static Vector operator /(Vector a, Vector b) => new Vector(a._data.PointwiseDivide(b._data));

        /// <summary>Element by element power, as MATLAB's .^</summary>
        public static Vector operator ^(Vector a, double b) => new Vector(a._data.PointwisePower(b));

        public static BoolVector operator >(Vector a, double b) => new BoolVector(a.Select(x => x > b).ToArray());
        public static BoolVector operator <(Vector a, double b) => new BoolVector(a.Select(x => x < b).ToArray());
        public static BoolVector operator >=(Vector a, double b) => new BoolVector(a.Select(x => x >= b).ToArray());
        public static BoolVector operator <=(Vector a, double b) => new BoolVector(a.Select(x => x <= b).ToArray());

        public static BoolVector operator >(Vector a, Vector b) => new BoolVector(a.Zip(b, (x, y) => x > y).ToArray());
        public static BoolVector operator <(Vector a, Vector b) => new BoolVector(a.Zip(b, (x, y) => x < y).ToArray());
        public static BoolVector operator >=(Vector a, Vector b) => new BoolVector(a.Zip(b, (x, y) => x >= y).ToArray());
        public static BoolVector operator <=(Vector a, Vector b) => new BoolVector(a.Zip(b, (x, y) => x <= y).ToArray());
        public static BoolVector operator ==(Vector a, double b) => new BoolVector(a.Select(x => x == b).ToArray());
        public static BoolVector operator !=(Vector a, double b) => new BoolVector(a.Select(x => x != b).ToArray());

        public override bool Equals(object obj) => obj is Vector v && _data.Equals(v._data);

        public override int GetHashCode() => _data.GetHashCode();

        public override string ToString() => ToMatlabString();

        public IEnumerator<double> GetEnumerator() => _data.Enumerate().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        int ICollection<double>.Count => Length;
        bool ICollection<double>.IsReadOnly => false;
        int IList<double>.IndexOf(double item) => Array.IndexOf(_data.ToArray(), item);
        bool ICollection<double>.Contains(double item) => _data.Contains(item);
        void ICollection<double>.CopyTo(double[] array, int arrayIndex) => _data.ToArray().CopyTo(array, arrayIndex);
        void IList<double>.Insert(int index, double item) => throw new NotSupportedException();
        void IList<double>.RemoveAt(int index) => throw new NotSupportedException();
        void ICollection<double>.Add(double item) => throw new NotSupportedException();
        void ICollection<double>.Clear() => throw new NotSupportedException();
        bool ICollection<double>.Remove(double item) => throw new NotSupportedException();
    }
}
