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
