// Stand-in for the old Fourier transformation API (MathNet.Numerics.Transformations) that the
// frequency lowering synthesis matrix calls; the work is handed to MathNet.Numerics' Fourier.
using System;
using MathNet.Numerics.IntegralTransforms;

namespace MathNet.Numerics.Transformations
{
    /// <summary>The sign of the exponent and the scaling of a transform, as flags.</summary>
    [Flags]
    public enum TransformationConvention
    {
        Default = 0,
        InverseExponent = 1,
        AsymmetricScaling = 2,
        NoScaling = 4
    }

    public class ComplexFourierTransformation
    {
        private readonly FourierOptions _options;

        public ComplexFourierTransformation(TransformationConvention convention)
        {
            _options = (convention.HasFlag(TransformationConvention.InverseExponent) ? FourierOptions.InverseExponent : FourierOptions.Default)
                | (convention.HasFlag(TransformationConvention.AsymmetricScaling) ? FourierOptions.AsymmetricScaling : FourierOptions.Default)
                | (convention.HasFlag(TransformationConvention.NoScaling) ? FourierOptions.NoScaling : FourierOptions.Default);
        }

        /// <summary>Transforms the samples in place.</summary>
        public void TransformForward(System.Numerics.Complex[] samples) => Fourier.Forward(samples, _options);
    }
}
