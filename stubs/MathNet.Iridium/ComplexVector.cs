// Stand-in for the old non-generic linear-algebra API (see Vector.cs): the complex vector.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace MathNet.Numerics.LinearAlgebra
{
    [Serializable]
    public partial class ComplexVector : IVector<System.Numerics.Complex>
    {
        private readonly Vector<System.Numerics.Complex> _data;

        public ComplexVector(int length) : this(Vector<System.Numerics.Complex>.Build.Dense(length)) { }

        public ComplexVector(System.Numerics.Complex[] values) : this(Vector<System.Numerics.Complex>.Build.DenseOfArray((System.Numerics.Complex[])values.Clone())) { }

        public ComplexVector(IVector<System.Numerics.Complex> values) : this(Vector<System.Numerics.Complex>.Build.DenseOfEnumerable(values)) { }

        internal ComplexVector(Vector<System.Numerics.Complex> data)
        {
            _data = data;
        }

        public int Length => _data.Count;

        public System.Numerics.Complex this[int index]
        {
            get => _data[index];
            set => _data[index] = value;
        }

        public ComplexVector this[int[] indexes]
        {
            get => new ComplexVector(indexes.Select(n => _data[n]).ToArray());
            set
            {
                for (var n = 0; n < indexes.Length; n++)
                {
                    _data[indexes[n]] = value[n];
                }
            }
        }

        /// <summary>The real parts.</summary>
        public Vector Real() => new Vector(_data.Real());

        public static ComplexVector operator +(ComplexVector a, ComplexVector b) => new ComplexVector(a._data + b._data);
        public static ComplexVector operator -(ComplexVector a, ComplexVector b) => new ComplexVector(a._data - b._data);
        public static ComplexVector operator -(ComplexVector a) => new ComplexVector(-a._data);
        public static ComplexVector operator *(ComplexVector a, double b) => new ComplexVector(a._data * b);
        public static ComplexVector operator *(double a, ComplexVector b) => new ComplexVector(b._data * a);

        /// <summary>Element by element product, as MATLAB's .*</summary>
        public static ComplexVector operator *(ComplexVector a, ComplexVector b) => new ComplexVector(a._data.PointwiseMultiply(b._data));
        public static ComplexVector operator *(ComplexVector a, Vector b) => a * ToComplex(b);
        public static ComplexVector operator *(Vector a, ComplexVector b) => ToComplex(a) * b;

        /// <summary>Element by element quotient, as MATLAB's ./</summary>
        public static ComplexVector operator /(ComplexVector a, ComplexVector b) => new ComplexVector(a._data.PointwiseDivide(b._data));
        public static ComplexVector operator /(ComplexVector a, Vector b) => a / ToComplex(b);
        public static ComplexVector operator /(ComplexVector a, double b) => new ComplexVector(a._data / b);

        private static ComplexVector ToComplex(Vector v) => new ComplexVector(v.Select(x => new System.Numerics.Complex(x, 0)).ToArray());

        public static ComplexVector Zeros(int length) => new ComplexVector(length);

        public System.Numerics.Complex[] CopyToArray() => _data.ToArray();

        /// <summary>Formats as a MATLAB row vector, e.g. "[1+2i 3-0.5i]".</summary>
        public string ToMatlabString() => "[" + string.Join(" ", _data.Select(Format)) + "]";

        /// <summary>Reads a MATLAB row vector of complex numbers such as "[1+2i 3-0.5i -2i 4]".</summary>
        public static ComplexVector ParseMatlabString(string text) =>
            new ComplexVector(Matlab.SplitElements(text).Select(ParseComplex).ToArray());

        private static string Format(System.Numerics.Complex c) =>
            Vector.Format(c.Real) + (c.Imaginary < 0 || double.IsNegative(c.Imaginary) ? "-" : "+") + Vector.Format(Math.Abs(c.Imaginary)) + "i";

        private static System.Numerics.Complex ParseComplex(string s)
        {
            s = s.Trim();
            if (!s.EndsWith("i") && !s.EndsWith("j"))
            {
                return new System.Numerics.Complex(double.Parse(s, CultureInfo.InvariantCulture), 0);
            }
            s = s.Substring(0, s.Length - 1);
            // The imaginary part starts at the last sign that is not the exponent's.
            var split = 0;
            for (var n = s.Length - 1; n > 0; n--)
            {
                if ((s[n] == '+' || s[n] == '-') && char.ToLowerInvariant(s[n - 1]) != 'e')
                {
                    split = n;
                    break;
                }
            }
            var imaginary = s.Substring(split);
            var real = split == 0 ? 0.0 : double.Parse(s.Substring(0, split), CultureInfo.InvariantCulture);
            var im = imaginary == "+" || imaginary == "" ? 1.0 : imaginary == "-" ? -1.0 : double.Parse(imaginary, CultureInfo.InvariantCulture);
            return new System.Numerics.Complex(real, im);
        }

        public override bool Equals(object obj) => obj is ComplexVector v && _data.Equals(v._data);

        public override int GetHashCode() => _data.GetHashCode();

        public IEnumerator<System.Numerics.Complex> GetEnumerator() => _data.Enumerate().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
