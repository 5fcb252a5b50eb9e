using System.Collections.Generic;
using System.Linq;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Domain.DomainSupport.SessionServices.Interfaces;
using CyveZo.Fuse.Library.StringService;
using CyveZo.Fuse.UI.CustomChartBase;
using CyveZo.Fuse.UI.CustomControls.AudiogramDisplayOptions;
using CyveZo.Fuse.UI.CustomControls.TsgChart.Interfaces;
using CyveZo.Fuse.UI.CustomControls.TsgChart.ViewModels;
using Xunit;
using static Fuse.Tests.TalrelioTests;

namespace Fuse.Tests
{
    /// <summary>
    /// 253's curve selection options and TSG chart view model (their charts are WPF controls, so none is given here).
    /// </summary>
    public class CustomControlsTests
    {
        [Fact]
        public void TheAudiogramOptionsAreConventionalThenInSituAndNoneStartsSelectedWithoutACurveToShow()
        {
            var strings = FakeSession.With<IStringServiceManager>(new() { ["GetString"] = a => new ObjectName(0, "s" + a[0]) });
            var factory = new CurveSelectionFactory(strings);

            List<CurveSelection> options = factory.GetAllDisplayOptions();

            Assert.Equal(new[] { "s5834", "s5846" }, options.Select(o => o.OptionName.StringValue));
            // The conventional option is the default, but a selection holds only while the option has a curve.
            Assert.All(options, o => Assert.False(o.IsSelected || o.IsEnabled));
        }

        [Fact]
        public void ANewScaleGoesToBothSidesAndTheSameScaleAgainChangesNothing()
        {
            TsgChartSide Side() => new TsgChartSide(FakeSession.With<ITsgChartSessionService>(new()), FakeSession.With<IAudiogramsService>(new()), null);
            var viewModel = new TsgChartViewModel(null, Side(), Side());
            var changes = new List<string>();
            viewModel.PropertyChanged += (s, e) => changes.Add(e.PropertyName);

            viewModel.CurveView = TsgChartViewModel.CurveViews.DbSpl;
            viewModel.CurveView = TsgChartViewModel.CurveViews.Hl;
            viewModel.CurveView = TsgChartViewModel.CurveViews.Hl;

            Assert.Equal(new[] { "CurveView" }, changes);
            Assert.Equal(TsgChartViewModel.CurveViews.Hl, viewModel.Left.CurveView);
            Assert.Equal(TsgChartViewModel.CurveViews.Hl, viewModel.Right.CurveView);
        }

        [Fact]
        public void ALevelBelowZeroSnapsToTheNearestStep()
        {
            // The audiogram snaps a dragged point with 252's ChartMathLib: -10 dB at the top, 120 at the bottom, a pixel a dB.
            var props = new ChartCtrlProperties { MainChartHeight = 130, MinIntensity = -10, MaxIntensity = 120, YZeroOffset = 10,
                                                  YAxis_Top_dB = -10, YAxis_Bottom_dB = 120, dbSensistivityRange = 5 };

            Assert.Equal(ChartMathLib.ConvertdBToY(-5, props), ChartMathLib.ApplySensitivity(ChartMathLib.ConvertdBToY(-4, props), props));
        }
    }
}
