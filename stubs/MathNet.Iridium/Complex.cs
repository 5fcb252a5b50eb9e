// Stand-in for the old complex number type of the non-generic linear-algebra API
// (MathNet.Numerics.Complex, with Real and Imag) that the Palpatine6 directional calibration
// filter design calls; it holds a System.Numerics.Complex and hands the arithmetic to it.
namespace MathNet.Numerics
{
    public struct Complex
    {
        private readonly System.Numerics.Complex value;

        public Complex(double real, double imag)
        {
            value = new System.Numerics.Complex(real, imag);
        }

        public double Real => value.Real;

        public double Imag => value.Imaginary;

        public static implicit operator Complex(double real) => new Complex(real, 0);

        public static implicit operator Complex(System.Numerics.Complex value) => new Complex(value);

        public static Complex operator +(Complex a, Complex b) => new Complex(a.value + b.value);

        public static Complex operator *(Complex a, Complex b) => new Complex(a.value * b.value);

        public static Complex operator /(Complex a, double b) => new Complex(a.Real / b, a.Imag / b);

        private Complex(System.Numerics.Complex value)
        {
            this.value = value;
        }
    }
}

namespace MathNet.Numerics.LinearAlgebra
{
    using System.Linq;

    public partial class ComplexVector
    {
        public ComplexVector(MathNet.Numerics.Complex[] values) : this(values.Select(c => new System.Numerics.Complex(c.Real, c.Imag)).ToArray()) { }

        public static explicit operator MathNet.Numerics.Complex[](ComplexVector v) => v._data.Select(c => new MathNet.Numerics.Complex(c.Real, c.Imaginary)).ToArray();
    }
}
