/*
 * Builds the per-ear audiogram charts: after the base chart setup for a side, it adds audiogram
 * curves and fitting ranges to that side's chart through the shared chart data provider. Per-side
 * predicates help decide which of these steps run. Each chart is tagged with its ear in the
 * constructor, and initialization reads that tag to choose predicates and product information.
 */
using System;
using System.Threading.Tasks;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.Shared.Common.Validation;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;

namespace CyveZo.Fuse2.StatemachinePresentation.ViewModels
{
    public class AudiogramChartSideContentProvider : ChartSideContentProvider, IAudiogramChartSideContentProvider
    {
        /// <summary>
        /// The defaults make every side get audiogram curves and fitting ranges; reassign these to
        /// change that per side.
        /// </summary>
        public Func<EarSide, bool> ShouldAddAudiogramCurvesForSide { get; set; } = (EarSide x) => true;
        public Func<EarSide, bool> ShouldAddInstrumentAudiogramCurvesForSide { get; set; } = (EarSide x) => false;
        public Func<EarSide, bool> ShouldAddFittingRangesForSide { get; set; } = (EarSide x) => true;

        public AudiogramChartSideContentProvider(IChartDataProvider chartDataProvider,
                                                 ISideViewModel rightSideViewModel, 
                                                 ISideViewModel leftSideViewModel, 
                                                 IComponentFactory componentFactory,
                                                 IAudiogramChartViewModel rightChartViewModel,
                                                 IAudiogramChartViewModel leftChartViewModel)
            : base(chartDataProvider, rightSideViewModel, leftSideViewModel, componentFactory, rightChartViewModel, leftChartViewModel)
        {
            ArgumentValidator.VerifyParamsNonNull(leftChartViewModel, rightChartViewModel);

            // Each chart is tagged with its ear here, and InitializeChartForAsync reads that Side
            // to pick predicates and product information.
            leftChartViewModel.Side = EarSide.Left;
            rightChartViewModel.Side = EarSide.Right;        
        }
        protected override async Task InitializeChartAsync(EarSide side)
        {
            await base.InitializeChartAsync(side);

            // Any side other than Left, including Both or None, initializes the right chart.
            if (side == EarSide.Left)
            {
                await InitializeChartForAsync(LeftChartViewModel);
            }
            else
            {
                await InitializeChartForAsync(RightChartViewModel);
            }
        }
        private async Task InitializeChartForAsync(IChartViewModel chartViewModel)
        {
            ArgumentValidator.VerifyNonNull(chartViewModel);

            // Curves are added when the predicate allows it or the side has a valid session
            // audiogram; with the default predicate returning true, the data provider check never
            // runs because the OR short-circuits.
            if (ShouldAddAudiogramCurvesForSide.Invoke(chartViewModel.Side) || ChartDataProvider.CheckIfIsValidSessionAudiogram(chartViewModel.Side))
            {
                // ConfigureAwait(true) resumes on the captured context, so the fitting-range
                // update below runs back on that context.
                await ChartDataProvider.AddAudiogramCurvesForSide(chartViewModel).ConfigureAwait(true);
            }

            if (ShouldAddFittingRangesForSide.Invoke(chartViewModel.Side))
            {
                // If no product information is set for the side, the null-conditional passes a
                // null calibration to UpdateFittingRanges.
                ChartDataProvider.UpdateFittingRanges(GetAudiogramChartViewModel(chartViewModel.Side), GetProductInformation(chartViewModel.Side)?.DeviceCalibration);
            }
        }

        public IAudiogramChartViewModel GetAudiogramChartViewModel(EarSide side)
        {
            // The as cast yields null when the side's chart is not an audiogram chart, and the
            // callers here pass that result straight to the data provider.
            return GetSideChartViewModel(side) as IAudiogramChartViewModel;
        }

        public Task UpdateAudiogramCurvesForChart(IChartViewModel chartViewModel, IAudiogram audiogram)
        {
            return ChartDataProvider.UpdateAudiogramCurvesForAudiogram(chartViewModel, audiogram);
        }

        public void UpdateFittingRangesForSide(EarSide side, IDeviceCalibration deviceCalibration)
        {
            // The side goes through VerifySingleEarSide before the chart lookup, unlike
            // InitializeChartAsync, which sends any non-Left side to the right chart.
            ArgumentValidator.VerifySingleEarSide(side);
            ChartDataProvider.UpdateFittingRanges(GetAudiogramChartViewModel(side), deviceCalibration);
        }
    }
}
