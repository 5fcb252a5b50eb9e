using System.Collections.Generic;

namespace CyveZo.Fuse.UI.FittingControls
{
    /// <summary>
    /// The gain grid's column frequencies for each handle count. Seventeen handles are the third
    /// octaves from 160 to 6300 Hz; the others are the standard sets, each of its size.
    /// </summary>
    internal static class HandlesConstants
    {
        public static readonly IEnumerable<double> SeventeenHandleFrequencies = new double[] { 160, 200, 250, 315, 400, 500, 630, 800, 1000, 1250, 1600, 2000, 2500, 3150, 4000, 5000, 6300 };
        public static readonly IEnumerable<double> FourteenHandleFrequencies = new double[] { 250, 400, 500, 630, 800, 1000, 1250, 1600, 2000, 2500, 3150, 4000, 5000, 6300 };
        public static readonly IEnumerable<double> TwelveHandleFrequencies = new double[] { 250, 400, 500, 800, 1000, 1250, 1600, 2000, 2500, 3150, 4000, 6300 };
        public static readonly IEnumerable<double> TenHandleFrequencies = new double[] { 250, 500, 750, 1000, 1500, 2000, 2500, 3000, 4000, 6000 };
        public static readonly IEnumerable<double> NineHandleFrequencies = new double[] { 250, 500, 750, 1000, 1500, 2000, 3000, 4000, 6000 };
        public static readonly IEnumerable<double> EightHandleFrequencies = new double[] { 250, 500, 1000, 1500, 2000, 3000, 4000, 6000 };
        public static readonly IEnumerable<double> SevenHandleFrequencies = new double[] { 250, 500, 1000, 2000, 3000, 4000, 6000 };
        public static readonly IEnumerable<double> SixHandleFrequencies = new double[] { 250, 500, 1000, 2000, 4000, 6000 };
        public static readonly IEnumerable<double> FourHandleFrequencies = new double[] { 250, 1000, 3000, 6000 };
        public static readonly IEnumerable<double> ThreeHandleFrequencies = new double[] { 250, 1000, 6000 };
        public static readonly IEnumerable<double> TwoHandleFrequencies = new double[] { 250, 6000 };
    }
}
