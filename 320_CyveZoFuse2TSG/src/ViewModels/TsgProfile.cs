using CyveZo.Fuse3.DomainSupport;

namespace CyveZo.Fuse2.TSG.ViewModels
{
    /// <summary>
    /// Filter edges of a TSG preset; a member's name is the value id of the range features, its
    /// value the frequency in Hz.
    /// </summary>
    public enum Frequency
    {
        Off = 0,
        F500Hz = 500,
        F750Hz = 750,
        F2000Hz = 2000,
        F6000Hz = 6000,
        F8000Hz = 8000,
    }

    /// <summary>
    /// A TSG preset: the profile value it is chosen by, its range and its noise level.
    /// </summary>
    public class TsgProfile
    {
        public FeatureValue FeatureValue { get; set; }
        public Frequency RangeMin { get; set; }
        public Frequency RangeMax { get; set; }
        public short NoiseLevel { get; set; }
    }
}
