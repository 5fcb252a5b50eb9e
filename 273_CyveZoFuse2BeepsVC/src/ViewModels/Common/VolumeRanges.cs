/*
 * Holds the minimum and maximum of a low range and a high range as integers, all four starting at
 * zero.
 */
namespace CyveZo.Fuse2.BeepsVC.ViewModels.Common
{
    public class VolumeRanges
    {
        public int LowRangeMin { get; set; }
        public int LowRangeMax { get; set; }
        public int HighRangeMin { get; set; }
        public int HighRangeMax { get; set; }

        public VolumeRanges()
        {
            LowRangeMin = 0;
            LowRangeMax = 0;
            HighRangeMin = 0;
            HighRangeMax = 0;
        }
    }
}
