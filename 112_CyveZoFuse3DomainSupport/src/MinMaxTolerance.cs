/*
 * Holds a lower and upper bound as a pair of doubles.
 */
namespace CyveZo.Fuse3.DomainSupport
{
    public class MinMaxTolerance
    {
        public double Min { get; set; }
        public double Max { get; set; }
    }

}
