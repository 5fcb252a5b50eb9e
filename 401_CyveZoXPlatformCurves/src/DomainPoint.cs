using System;

namespace CyveZo.XPlatform.Curves
{
    /// <summary>
    /// A point of a <see cref="DomainCurve"/>; a point made with only its frequency holds no value (NaN).
    /// Points sort by frequency.
    /// </summary>
    public class DomainPoint : IPoint, IComparable<DomainPoint>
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

        public int CompareTo(DomainPoint other)
        {
            return other == null ? 1 : Frequency.CompareTo(other.Frequency);
        }
    }
}
