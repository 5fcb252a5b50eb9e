using CyveZo.Algorithm.Dooku3;
using Xunit;

namespace Algorithm.Dooku23.Tests
{
    public class HighFrequencyShifterTests
    {
        [Fact]
        public void ModeSelectsShiftAndBandsplitAndRegistersGiveTheShift()
        {
            var serializer = new HighFrequencyShifterConfigSerializer();
            var config = new[] { serializer.FromString("Off:Off;High (2000 Hz)"), serializer.FromString("Moderate:50 Hz;High (2000 Hz)") };

            HighFrequencyShifter.SetHighFrequencyShifterMode("Moderate", config, out var bandsplit, out var shift);
            Assert.Equal("High (2000 Hz)", bandsplit);
            Assert.Equal("50 Hz", shift);

            HighFrequencyShifter.ConvertPhsrotToFrequencyShift(20000, true, 10, 256, out var hertz);
            Assert.Equal(2000, hertz, 6);
            HighFrequencyShifter.ConvertPhsrotToFrequencyShift(20000, false, 10, 256, out hertz);
            Assert.Equal(0, hertz);
        }
    }
}
