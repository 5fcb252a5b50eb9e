/*
 * Value type grouping a melody name with its Freq, A, B and Offset values.
 */
namespace CyveZo.Fuse.DomainFeatures
{
    public struct MelodyCalculationInfo
    {
        public string MelodyName;
        public double Freq;
        public double A;
        public double B;
        public double Offset;
    }  
}
