using CyveZo.Fuse.Common;
using CyveZo.Fuse.UI.ExpressFit.ViewModels;
using Xunit;

namespace Fuse.Tests
{
    /// <summary>
    /// The express fit's steps (255) by the window state asked for and the product's power bands.
    /// </summary>
    public class ExpressFitTests
    {
        [Fact]
        public void OnlyThreePowerBandProductsKeepCalibrationAndAutoRem()
        {
            var full = ExpressFitSteps.Verify(ExpressFitWindowState.ExpressFitFull, PowerBands.ThreePowerBands_506580);
            Assert.True(ExpressFitSteps.CalibratesDFS(full) && ExpressFitSteps.RunsAutoREM(full));

            var noCalibration = ExpressFitSteps.Verify(ExpressFitWindowState.ExpressFitNoCalibration, PowerBands.ThreePowerBands_507090);
            Assert.False(ExpressFitSteps.CalibratesDFS(noCalibration));
            Assert.True(ExpressFitSteps.RunsAutoREM(noCalibration));

            var twoBands = ExpressFitSteps.Verify(ExpressFitWindowState.ExpressFitFull, PowerBands.TwoPowerBands_5080);
            Assert.Equal(ExpressFitWindowState.ExpressFitNoAutoREM, twoBands);
            Assert.True(ExpressFitSteps.CalibratesDFS(twoBands));
            Assert.False(ExpressFitSteps.RunsAutoREM(twoBands));

            Assert.Equal(ExpressFitWindowState.ExpressFitBasic, ExpressFitSteps.Verify(ExpressFitWindowState.ExpressFitNoCalibration, PowerBands.OnePowerBand_50));
        }
    }
}
