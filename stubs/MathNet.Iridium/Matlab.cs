// Stand-in for the old non-generic linear-algebra API (see Vector.cs): the MATLAB-named helpers.
using System;
using System.Linq;

namespace MathNet.Numerics.LinearAlgebra
{
    public static class Matlab
    {
        internal static string[] SplitElements(string text) =>
            text.Replace('[', ' ').Replace(']', ' ').Split(new[] { ' ', ',', ';', '\t' }, StringSplitOptions.RemoveEmptyEntries);

        public static double log2(double x) => Math.Log2(x);

        public static int length(IVector<double> v) => v.Length;

        public static double sum(IVector<double> v) => v.Sum();

        /// <summary>Zero-based index of the largest element.</summary>
        public static int maxi(IVector<double> v) => Vector.ToData(v).MaximumIndex();

        public static bool any(IVector<bool> v) => v.Any(b => b);

        public static Vector sqrt(IVector<double> v) => new Vector(v.Select(Math.Sqrt).ToArray());

        public static Vector sin(IVector<double> v) => new Vector(v.Select(Math.Sin).ToArray());

        public static Vector cos(IVector<double> v) => new Vector(v.Select(Math.Cos).ToArray());

        public static Vector atan2(IVector<double> y, IVector<double> x) => new Vector(y.Zip(x, Math.Atan2).ToArray());

        /// <summary>Joins the vectors end to end.</summary>
        public static Vector valcat(params IVector<double>[] parts) => new Vector(parts.SelectMany(p => p).ToArray());

        public static Vector linspace(double first, double last, int count) => new Vector(Generate.LinearSpaced(count, first, last));

        /// <summary>Shifts the elements circularly by k places towards the end (k &lt; 0: towards the start).</summary>
        public static Vector circshift(IVector<double> v, int k)
        {
            var n = v.Length;
            var result = new Vector(n);
            for (var i = 0; i < n; i++)
            {
                result[(((i + k) % n) + n) % n] = v[i];
            }
            return result;
        }

        /// <summary>Linear interpolation of y(x) at xi, x ascending; points outside x give NaN, as in MATLAB.</summary>
        public static Vector interp1(IVector<double> x, IVector<double> y, IVector<double> xi)
        {
            var spline = Interpolation.LinearSpline.InterpolateSorted(x.ToArray(), y.ToArray());
            var low = x[0];
            var high = x[x.Length - 1];
            return new Vector(xi.Select(t => t < low || t > high ? double.NaN : spline.Interpolate(t)).ToArray());
        }

        /// <summary>Frequency response of b(z)/a at the normalised angular frequencies w (rad/sample).</summary>
        public static ComplexVector freqz(IVector<double> b, double a, IVector<double> w) =>
            freqz(b, new Vector(1, a), w);

        /// <summary>Frequency response of b(z)/a(z) at the normalised angular frequencies w (rad/sample).</summary>
        public static ComplexVector freqz(IVector<double> b, IVector<double> a, IVector<double> w) =>
            new ComplexVector(w.Select(f => Polyval(b, f) / Polyval(a, f)).ToArray());

        private static System.Numerics.Complex Polyval(IVector<double> c, double w)
        {
            var z = System.Numerics.Complex.Zero;
            for (var k = 0; k < c.Length; k++)
            {
                z += c[k] * System.Numerics.Complex.Exp(new System.Numerics.Complex(0, -w * k));
            }
            return z;
        }

        public static double max(IVector<double> v) => v.Max();

        public static double min(IVector<double> v) => v.Min();

        public static Vector max(double a, IVector<double> v) => new Vector(v.Select(x => Math.Max(a, x)).ToArray());

        public static Vector min(double a, IVector<double> v) => new Vector(v.Select(x => Math.Min(a, x)).ToArray());

        public static Vector abs(IVector<double> v) => new Vector(v.Select(Math.Abs).ToArray());

        public static Vector abs(IVector<System.Numerics.Complex> v) => new Vector(v.Select(c => c.Magnitude).ToArray());

        /// <summary>
        /// Roots of the polynomial whose coefficients are given highest power first, as MATLAB's
        /// roots: leading zeros are dropped and trailing zeros give roots at 0.
        /// </summary>
        public static ComplexVector roots(IVector<double> coefficients)
        {
            var c = coefficients.SkipWhile(x => x == 0).ToArray();
            var zeros = c.Reverse().TakeWhile(x => x == 0).Count();
            c = c.Take(c.Length - zeros).ToArray();
            var found = c.Length > 1 ? new Polynomial(c.Reverse().ToArray()).Roots() : new System.Numerics.Complex[0];
            return new ComplexVector(found.Concat(Enumerable.Repeat(System.Numerics.Complex.Zero, zeros)).ToArray());
        }
    }
}
