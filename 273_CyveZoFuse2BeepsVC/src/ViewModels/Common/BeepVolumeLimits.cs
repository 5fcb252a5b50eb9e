/*
 * Holds an integer minimum and maximum; the constructor takes min first.
 */
namespace CyveZo.Fuse2.BeepsVC.ViewModels.Common
{
    public class BeepVolumeLimits
    {
        public int Max { get; set; }
        public int Min { get; set; }

        public BeepVolumeLimits(int min, int max)
        {
            Min = min;
            Max = max;
        }
    }
}
