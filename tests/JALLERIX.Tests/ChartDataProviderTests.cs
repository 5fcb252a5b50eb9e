using CyveZo.Fuse2.StatemachinePresentation.ViewModels;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;
using Xunit;
using Fake = JALLERIX.Tests.LandingPageViewModelTests.Fake;

namespace JALLERIX.Tests
{
    public class ChartDataProviderTests
    {
        [Fact]
        public void ASessionAudiogramIsValidWithDataOrInSituCurvesAndBothEarsOnlyWhenEachIs()
        {
            var session = Fake.Of<IFittingAPISessionPropertiesHandler>(new()
            {
                ["get_RightAudiogram"] = _ => new Audiogram(EarSide.Right) { UsingInSituCurves = true },
                ["get_LeftAudiogram"] = _ => new Audiogram(EarSide.Left),
            });
            var provider = new ChartDataProvider(session, Fake.Of<IFittingAPIDfsCalibrationHandler>());

            Assert.True(provider.CheckIfIsValidSessionAudiogram(EarSide.Right));
            Assert.False(provider.CheckIfIsValidSessionAudiogram(EarSide.Left));
            Assert.False(provider.CheckIfIsValidSessionAudiogram(EarSide.Both));
        }
    }
}
