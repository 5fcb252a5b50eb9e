// Stand-in for the old non-generic linear-algebra API (see Vector.cs): its complex number with Real and Imag,
// converting both ways to System.Numerics.Complex, which the served MathNet.Numerics computes with.
namespace MathNet.Numerics
{
    public struct Complex
    {
        public Complex(double real, double imag)
        {
            Real = real;
            Imag = imag;
        }

        public double Real { get; }

        public double Imag { get; }

        public static Complex operator +(Complex a, Complex b) => new Complex(a.Real + b.Real, a.Imag + b.Imag);

        public static implicit operator System.Numerics.Complex(Complex value) => new System.Numerics.Complex(value.Real, value.Imag);

        public static implicit operator Complex(System.Numerics.Complex value) => new Complex(value.Real, value.Imaginary);
    }
}
