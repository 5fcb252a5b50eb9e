// Stand-in for the old non-generic linear-algebra API (see Vector.cs): the MATLAB-named helpers.
using System;
using System.Linq;

namespace MathNet.Numerics.LinearAlgebra
{
    public enum Interp1Type
    {
        nearest_linear,
        Linear,
        Pchip
    }

    public static partial class Matlab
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
        public static ComplexVector freqz(IVector<double> b, IVector<double> a, double[] w) => freqz(b, a, new Vector(w));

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

        public static bool isempty<T>(IVector<T> v) => v == null || v.Length == 0;

        public static bool isempty(int[] v) => v == null || v.Length == 0;

        public static int length(Matrix m) => Math.Max(m.RowCount, m.ColumnCount);

        /// <summary>Zero-based indexes of the true elements.</summary>
        public static int[] find(IVector<bool> v) => Enumerable.Range(0, v.Length).Where(n => v[n]).ToArray();

        public static bool all(IVector<bool> v) => v.All(b => b);

        public static double mean(IVector<double> v) => v.Average();

        public static Vector pow(IVector<double> v, double k) => new Vector(v.Select(x => Math.Pow(x, k)).ToArray());

        public static Vector pow(double b, IVector<double> v) => new Vector(v.Select(x => Math.Pow(b, x)).ToArray());

        public static Vector realpow(IVector<double> v, double k) => pow(v, k);

        public static Vector log10(IVector<double> v) => new Vector(v.Select(Math.Log10).ToArray());

        public static Vector sign(IVector<double> v) => new Vector(v.Select(x => (double)Math.Sign(x)).ToArray());

        public static Vector max(IVector<double> v, double a) => max(a, v);

        public static Vector min(IVector<double> v, double a) => min(a, v);

        public static Vector valcat(double first, IVector<double> rest) => valcat(new Vector(1, first), rest);

        public static Vector diag(Matrix m) => new Vector(m.Data.Diagonal());

        /// <summary>The square matrix with v on its k-th diagonal.</summary>
        public static Matrix diag(IVector<double> v, int k)
        {
            var n = v.Length + Math.Abs(k);
            var m = new Matrix(n, n);
            for (var i = 0; i < v.Length; i++)
            {
                m[k >= 0 ? i : i - k, k >= 0 ? i + k : i] = v[i];
            }
            return m;
        }

        public static Matrix eye(int n) => Matrix.Identity(n, n);

        /// <summary>The conjugate transpose, as MATLAB's ': the column of the conjugated elements.</summary>
        public static ComplexMatrix transpose(IVector<System.Numerics.Complex> v) =>
            new ComplexMatrix(Matrix<System.Numerics.Complex>.Build.DenseOfColumnArrays(v.Select(System.Numerics.Complex.Conjugate).ToArray()));

        /// <summary>The transpose, conjugated when asked.</summary>
        public static ComplexMatrix transpose(ComplexMatrix m, bool conjugate) => m.Transpose(conjugate);

        public static Matrix reshape(IVector<double> v, int rows, int columns) =>
            new Matrix(Matrix<double>.Build.Dense(rows, columns, v.ToArray()));

        public static ComplexMatrix reshape(IVector<System.Numerics.Complex> v, int rows, int columns) =>
            new ComplexMatrix(Matrix<System.Numerics.Complex>.Build.Dense(rows, columns, v.ToArray()));

        /// <summary>i times each element.</summary>
        public static ComplexVector real2imag(IVector<double> v) =>
            new ComplexVector(v.Select(x => new System.Numerics.Complex(0, x)).ToArray());

        public static ComplexMatrix exp(ComplexMatrix m) => new ComplexMatrix(m.Data.Map(System.Numerics.Complex.Exp));

        /// <summary>[a b]; an empty (null) part adds no columns.</summary>
        public static ComplexMatrix horzcat(ComplexMatrix a, ComplexMatrix b) =>
            a == null ? b : b == null ? a : new ComplexMatrix(a.Data.Append(b.Data));

        /// <summary>a:b, the whole numbers from a to b.</summary>
        public static Vector colon(int a, int b) => new Vector(Enumerable.Range(a, Math.Max(b - a + 1, 0)).Select(x => (double)x).ToArray());

        public static Vector round(IVector<double> v) => new Vector(v.Select(x => Math.Round(x, MidpointRounding.AwayFromZero)).ToArray());

        public static Vector exp(IVector<double> v) => new Vector(v.Select(Math.Exp).ToArray());

        /// <summary>The elements in reverse order.</summary>
        public static Vector fliplr(IVector<double> v) => new Vector(v.Reverse().ToArray());

        public static Vector floor(IVector<double> v) => new Vector(v.Select(Math.Floor).ToArray());

        public static Vector conv(double[] a, double[] b) => conv(new Vector(a), new Vector(b));

        public static Vector diff(double[] v) => diff(new Vector(v));

        /// <summary>Differences of neighbours: v[i+1] - v[i].</summary>
        public static Vector diff(IVector<double> v)
        {
            var result = new Vector(Math.Max(v.Length - 1, 0));
            for (var i = 0; i < result.Length; i++)
            {
                result[i] = v[i + 1] - v[i];
            }
            return result;
        }

        public static Vector conv(IVector<double> a, IVector<double> b)
        {
            var result = new Vector(a.Length + b.Length - 1);
            for (var i = 0; i < a.Length; i++)
            {
                for (var k = 0; k < b.Length; k++)
                {
                    result[i + k] += a[i] * b[k];
                }
            }
            return result;
        }

        /// <summary>The polynomial, highest power first, whose roots are r.</summary>
        public static ComplexVector poly(IVector<System.Numerics.Complex> r)
        {
            var c = new System.Numerics.Complex[r.Length + 1];
            c[0] = 1;
            var n = 0;
            foreach (var root in r)
            {
                n++;
                for (var k = n; k > 0; k--)
                {
                    c[k] -= root * c[k - 1];
                }
            }
            return new ComplexVector(c);
        }

        /// <summary>y = b(z)/a(z) applied to x, as MATLAB's filter (a[0] normalises).</summary>
        public static Vector filter(IVector<double> b, IVector<double> a, IVector<double> x)
        {
            var y = new Vector(x.Length);
            for (var n = 0; n < x.Length; n++)
            {
                var sum = 0.0;
                for (var k = 0; k < b.Length && k <= n; k++)
                {
                    sum += b[k] * x[n - k];
                }
                for (var k = 1; k < a.Length && k <= n; k++)
                {
                    sum -= a[k] * y[n - k];
                }
                y[n] = sum / a[0];
            }
            return y;
        }

        public static Vector filter(IVector<double> b, double a, IVector<double> x) => filter(b, new Vector(1, a), x);

        /// <summary>Frequency response of b(z)/a(z) at n points evenly spaced over [0, pi).</summary>
        public static ComplexVector freqz(IVector<double> b, IVector<double> a, int n) =>
            freqz(b, a, new Vector(Enumerable.Range(0, n).Select(k => Math.PI * k / n).ToArray()));

        public static ComplexVector freqz(IVector<double> b, double a, int n) => freqz(b, new Vector(1, a), n);

        /// <summary>
        /// The real FIR filter b of the given order (order + 1 taps) whose response at the
        /// angular frequencies w fits h best in the least-squares sense, each frequency weighted
        /// by weight.
        /// </summary>
        public static Vector invfreqz(IVector<System.Numerics.Complex> h, IVector<double> w, int order, double weight)
        {
            var taps = order + 1;
            var rows = w.Length;
            var system = Matrix<double>.Build.Dense(2 * rows, taps);
            var target = Vector<double>.Build.Dense(2 * rows);
            for (var r = 0; r < rows; r++)
            {
                for (var k = 0; k < taps; k++)
                {
                    system[r, k] = weight * Math.Cos(w[r] * k);
                    system[rows + r, k] = -weight * Math.Sin(w[r] * k);
                }
                target[r] = weight * h[r].Real;
                target[rows + r] = weight * h[r].Imaginary;
            }
            return new Vector(system.Solve(target));
        }

        /// <summary>Interpolation of y(x) at xi, x ascending.</summary>
        public static Vector interp1(IVector<double> x, IVector<double> y, IVector<double> xi, Interp1Type type)
        {
            var xs = x.ToArray();
            var ys = y.ToArray();
            switch (type)
            {
                case Interp1Type.Pchip:
                    var pchip = Interpolation.CubicSpline.InterpolatePchipSorted(xs, ys);
                    return new Vector(xi.Select(pchip.Interpolate).ToArray());
                case Interp1Type.Linear:
                    return new Vector(xi.Select(Interpolation.LinearSpline.InterpolateSorted(xs, ys).Interpolate).ToArray());
                default:
                    // Linear inside x, the nearest end value outside it.
                    var linear = Interpolation.LinearSpline.InterpolateSorted(xs, ys);
                    return new Vector(xi.Select(t => t <= xs[0] ? ys[0] : t >= xs[xs.Length - 1] ? ys[ys.Length - 1] : linear.Interpolate(t)).ToArray());
            }
        }

        public static Vector valcat(IVector<double> first, double last) => valcat(first, new Vector(1, last));
    }
}
