using CyveZo.XPlatform.Curves;
using DRANOZA.Fitting.Computations;
using Xunit;

namespace DRANOZA.Tests
{
    /// <summary>
    /// Slopes of an audiogram per octave, from the fitting computations.
    /// </summary>
    public class AudiogramSlopeTests
    {
        [Fact]
        public void SlopesFollowTheOctaveSteps()
        {
            var curve = new AudiogramCurve();
            curve[500] = 20;
            curve[1000] = 30;
            curve[2000] = 50;
            curve[4000] = 70;

            var slopes = new AudiogramSlopeCalculator(curve, false);

            Assert.Equal(50.0 / 3, slopes.GetAverageSlope(), 3);
            Assert.Equal(20, slopes.GetMaxSlopeAtOrAboveFreq(1000), 3);
            Assert.Throws<System.ArgumentException>(() => new AudiogramSlopeCalculator(new AudiogramCurve { [500] = 20 }));
        }
    }
}
