namespace CyveZo.Ratatosk.Numeric
{
    /// <summary>
    ///     A complex number for the algorithm libraries' frequency responses; the arithmetic is System.Numerics.Complex's.
    /// </summary>
    public struct Complex
    {
        private readonly System.Numerics.Complex value;

        public Complex(double real, double imaginary)
        {
            value = new System.Numerics.Complex(real, imaginary);
        }

        private Complex(System.Numerics.Complex value)
        {
            this.value = value;
        }

        public double Real => value.Real;

        public double Imag => value.Imaginary;

        /// <summary>The absolute value |z|.</summary>
        public double Modulus => value.Magnitude;

        public static Complex Exp(Complex z) => new Complex(System.Numerics.Complex.Exp(z.value));

        public static implicit operator Complex(double real) => new Complex(real, 0);

        public static implicit operator Complex(System.Numerics.Complex value) => new Complex(value);

        public static Complex operator +(Complex a, Complex b) => new Complex(a.value + b.value);

        public static Complex operator -(Complex a, Complex b) => new Complex(a.value - b.value);

        public static Complex operator *(Complex a, Complex b) => new Complex(a.value * b.value);

        public static Complex operator /(Complex a, Complex b) => new Complex(a.value / b.value);
    }
}
