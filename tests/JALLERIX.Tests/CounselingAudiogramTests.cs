using System;
using System.Collections.Generic;
using System.Linq;
using CyveZo.Fuse2.Controls.Chart.Support;
using CyveZo.Fuse2.Counseling.Models;
using CyveZo.Fuse2.Counseling.ViewModels;
using CyveZo.Fuse2.StringService;
using CyveZo.Fuse3.Configuration.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;
using OxyPlot;
using Prism.Regions;
using Xunit;
using Fake = JALLERIX.Tests.LandingPageViewModelTests.Fake;
using IFittingRuleHandler = CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces.IFittingAPIFittingRuleHandler;
using IHostHandler = CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces.IFittingAPIHostHandler;
using ILogger = CyveZo.Fuse3.Logging.Interfaces.ICyveZoLogger;

namespace JALLERIX.Tests
{
    public class CounselingAudiogramTests
    {
        private static AudiogramCurve Curve(AudiogramCurveType type, params (short f, double dB)[] points)
        {
            var curve = new AudiogramCurve(type);
            foreach (var p in points)
            {
                curve.CurvePoints.Add(new AudiogramPoint(p.f, p.dB));
            }
            return curve;
        }

        [Fact]
        public void EachEarShowsItsMeasuredCurvesWithAdultEquivalentsHearingAreaAndHostAirConduction()
        {
            var right = new Audiogram(EarSide.Right);
            right.SetConventionalACCurve(Curve(AudiogramCurveType.AirConduction, (2000, 60), (500, 20), (1000, 40)));
            right.SetConventionalLDLCurve(Curve(AudiogramCurveType.UCL, (1000, 100)));
            var host = new Audiogram(EarSide.Right);
            host.SetConventionalACCurve(Curve(AudiogramCurveType.AirConduction, (1000, 50)));

            var session = Fake.Of<IFittingAPISessionPropertiesHandler>(new()
            {
                ["get_RightAudiogram"] = _ => right, ["get_LeftAudiogram"] = _ => null,
                ["get_HostRightAudiogram"] = _ => null, ["get_HostLeftAudiogram"] = _ => null,
            });
            // Only the air conduction has an adult equivalent here.
            var rules = Fake.Of<IFittingRuleHandler>(new()
            {
                ["GetAdultEquivalentHearingLoss"] = a => (AudiogramCurveType)a[1] == AudiogramCurveType.AirConduction ? Curve(AudiogramCurveType.AirConduction, (1000, 45)) : null,
            });
            var hostHandler = Fake.Of<IHostHandler>(new() { ["get_AudiogramRight"] = _ => host, ["get_AudiogramLeft"] = _ => null });

            var vm = new AudiogramViewModel(new StringServiceManager(), null, null, Fake.Of<ILogger>(), Fake.Of<IConfigMan>(), session, rules, null, hostHandler);
            vm.OnNavigatedTo(new NavigationContext(null, new Uri("AudiogramView", UriKind.Relative)));

            Assert.Equal(new[] { AudiogramCurveType.AirConduction, AudiogramCurveType.AdultEquivalentConventional, AudiogramCurveType.UCL, AudiogramCurveType.HearingArea, AudiogramCurveType.AirConduction },
                vm.RightCurves.OfType<IAudiogramCurve>().Select(c => c.Type));
            Assert.Equal(new short[] { 500, 1000, 2000 }, vm.RightCurves[0].CurvePoints.Select(p => p.Frequency));
            Assert.Empty(vm.LeftCurves);
            Assert.Equal(AudiogramStatus.AirConduction | AudiogramStatus.AdultEquivalentAirConduction | AudiogramStatus.UnComfortableLevel | AudiogramStatus.HearingArea | AudiogramStatus.HostAirConduction,
                vm.RightAudiogramStatus);
            // Measured and host curves show at first, the adult equivalents start hidden.
            Assert.True(vm.DisplayAC && vm.DisplayUCL && vm.DisplayHostAC);
            Assert.False(vm.DisplayAdultEquivalentAC || vm.DisplayBoneConduction);

            // A chosen sample audiogram fills each ear's hearing area.
            vm.SelectedSampleAudiogram = new SampleAudiogram { ID = "Age", SampleValues = Curve(AudiogramCurveType.AirConduction, (500, 10), (4000, 35)) };
            Assert.Equal(new short[] { 500, 4000 }, vm.RightCurves.OfType<IAudiogramCurve>().Single(c => c.Type == AudiogramCurveType.HearingArea).CurvePoints.Select(p => p.Frequency));
        }

        [Fact]
        public void AClickOnTheAudiogramSnapsToTheNearestAudiometricFrequencyAndFiveDecibels()
        {
            // The axes the audiogram charts build (AudiogramChart.InitializePlotModel).
            var model = new ChartPlotModel();
            model.Axes.Add(new FrequencyAxis(125, 8000, true, "Hz", OxyColors.Black));
            model.Axes.Add(new DecibelAxis(false, -10, 120, "dB", OxyColors.Black, AxisTitlePosition.Middle, 10));
            using (var stream = new System.IO.MemoryStream())
            {
                new PdfExporter { Width = 400, Height = 400 }.Export(model, stream);
            }

            // Higher levels lie lower on the audiogram.
            Assert.True(model.YAxis.Transform(100) > model.YAxis.Transform(0));
            var point = model.GenerateAdjustedPoint(model.XAxis.Transform(1400), model.YAxis.Transform(42));
            Assert.Equal(new DataPoint(1500, 40), point);
            point = model.GenerateAdjustedPoint(model.XAxis.Transform(700), model.YAxis.Transform(58));
            Assert.Equal(new DataPoint(750, 60), point);
        }
    }
}
