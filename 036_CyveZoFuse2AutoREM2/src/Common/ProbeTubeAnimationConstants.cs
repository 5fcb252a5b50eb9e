/*
 * Fixed numeric positions for the probe tube animation. The dictionary keys run from 2000 to
 * 10000, the same span as PeakPositionStart to DipPositionEnd. Both keys and slider values rise
 * together, from 0 to 340, so a larger key never maps to a smaller slider position.
 */
using System.Collections.Generic;

namespace CyveZo.Fuse2.AutoREM2.Common
{
    public static class ProbeTubeAnimationConstants
    {
        #region Fields
        public static readonly double StartPosition = 0;

        public static readonly double PeakPositionStart = 2000;
        public static readonly double PeakPositionEnd = 3150;

        public static readonly double DipPositionStart = 3000;
        public static readonly double DipPositionEnd = 10000;

        public static readonly double DipPositionTarget = 5000;
        public static readonly double DipIdentifier = -3;

        public static readonly double MinimumPeak = 9;

        public static readonly Dictionary<double, double> DipPositionsOnAnimationSlider = new()
        {
            { 2000,  0},  {2500, 50},
            { 3000, 100}, {4000, 140}, {4700, 180},
            { 5000, 290}, {5500, 300}, {6300, 310},
            { 8000, 320}, {10000, 340},
        };

        #endregion
    }
}
