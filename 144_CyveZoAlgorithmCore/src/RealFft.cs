using MathNet.Numerics.IntegralTransforms;
using MathNet.Numerics.LinearAlgebra;

namespace CyveZo.Algorithm.Core
{
    /// <summary>
    /// Fourier transform of a real signal of a fixed even length, its spectrum packed in the same length:
    /// [Re X(0), Re X(1), Im X(1), ..., Re X(N/2 - 1), Im X(N/2 - 1), Re X(N/2)].
    /// </summary>
    public class RealFft
    {
        private readonly int length;

        public RealFft(int length)
        {
            this.length = length;
        }

        /// <summary>
        /// In place, the packed spectrum becomes its signal x(n) = sum over k of X(k) e^(2 pi i k n / N), not divided by N
        /// (the callers scale it, with their window).
        /// </summary>
        public void BackwardTransform(double[] data)
        {
            var spectrum = new System.Numerics.Complex[length];
            spectrum[0] = data[0];
            spectrum[length / 2] = data[length - 1];
            for (var k = 1; k < length / 2; k++)
            {
                spectrum[k] = new System.Numerics.Complex(data[2 * k - 1], data[2 * k]);
                spectrum[length - k] = System.Numerics.Complex.Conjugate(spectrum[k]);
            }

            Fourier.Inverse(spectrum, FourierOptions.InverseExponent | FourierOptions.NoScaling);
            for (var n = 0; n < length; n++)
            {
                data[n] = spectrum[n].Real;
            }
        }

        public void BackwardTransform(Vector data)
        {
            var values = (double[])data;
            BackwardTransform(values);
            for (var n = 0; n < length; n++)
            {
                data[n] = values[n];
            }
        }
    }
}
