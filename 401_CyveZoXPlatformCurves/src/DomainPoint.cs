using System;

namespace CyveZo.XPlatform.Curves
{
    /// <summary>
    /// A point of a <see cref="DomainCurve"/>; a point made with only its frequency holds no value (NaN).
    /// </summary>
    public class DomainPoint : IPoint
    {
        public DomainPoint()
            : this(0)
        {
        }

        public DomainPoint(short frequency)
            : this(frequency, double.NaN)
        {
        }

        public DomainPoint(short frequency, double intensity)
        {
            Frequency = frequency;
            Intensity = intensity;
        }

        public short Frequency { get; set; }

        public double Intensity { get; set; }
    }
}
