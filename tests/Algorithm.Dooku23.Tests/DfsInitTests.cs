using System.Collections.Generic;
using CyveZo.Algorithm.Dooku2;
using CyveZo.Ratatosk.Numeric;
using Xunit;

namespace Algorithm.Dooku23.Tests
{
    public class DfsInitTests
    {
        [Fact]
        public void MeasurementNoiseIsHeldWithinTheDspRangeAndTheCalibrationLimit()
        {
            // 100 dB SPL at the DSP level 2^19: full scale (2^23 - 1) is about 124 dB SPL.
            DfsInit.TruncateNoiseAmplitude(130, null, 100, 524288, 2000, out var amplitude);
            Assert.Equal(124, amplitude);

            var limit = new Curve(new SortedList<double, double> { { 1000, 90 }, { 2000, 110 } });
            DfsInit.TruncateNoiseAmplitude(130, limit, 100, 524288, 2000, out amplitude);
            Assert.Equal(110, amplitude);

            DfsInit.TruncateNoiseAmplitude(-50, limit, 100, 524288, 2000, out amplitude);
            Assert.Equal(-14, amplitude);
        }
    }
}
