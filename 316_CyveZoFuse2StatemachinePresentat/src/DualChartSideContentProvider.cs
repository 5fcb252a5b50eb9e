/*
 * Extends the audiogram chart side provider so it works with dual chart view models for both ears.
 * After the base chart initialization, it loads the instrument audiogram curves into the second
 * curve set of that side's dual chart.
 */
using System.Threading.Tasks;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.Shared.Common.Validation;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.StatemachinePresentation.ViewModels
{
    public interface IDualChartSideContentProvider : IAudiogramChartSideContentProvider
    {
        IDualChartViewModel GetDualChartViewModel(EarSide side);
    }
    
    public class DualChartSideContentProvider : AudiogramChartSideContentProvider, IDualChartSideContentProvider
    {
        public DualChartSideContentProvider(IChartDataProvider chartDataProvider, ISideViewModel rightSideViewModel,
            ISideViewModel leftSideViewModel, IComponentFactory componentFactory,
            IDualChartViewModel rightChartViewModel,
            IDualChartViewModel leftChartViewModel) : base(chartDataProvider, rightSideViewModel, leftSideViewModel,
            componentFactory,
            rightChartViewModel, leftChartViewModel)
        {
        }

        public IDualChartViewModel GetDualChartViewModel(EarSide side)
        {
            // The "as" cast returns null if the side's chart is not an IDualChartViewModel. The
            // constructor accepts only dual charts.
            return GetAudiogramChartViewModel(side) as IDualChartViewModel;
        }

        protected override async Task InitializeChartAsync(EarSide side)
        {
            await base.InitializeChartAsync(side);
            // Curves are loaded only after the base initialization has finished, so they reach an
            // initialized chart.
            await ChartDataProvider.AddInstrumentAudiogramCurves2ForSide(GetDualChartViewModel(side));
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            RightChartViewModel?.Dispose();
            LeftChartViewModel?.Dispose();
        }
    }
}
