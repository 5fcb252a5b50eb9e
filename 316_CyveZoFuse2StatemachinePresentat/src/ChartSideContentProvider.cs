/*
 * Pairs each ear's side view with a chart view model and exposes the shared chart data provider to
 * subclasses. The constructor fixes the Side of each chart to Left or Right. InitializeAsync runs
 * the base initialization first and then initializes the chart for that side. AddSideContents
 * appends the side's chart after the base contents, and Dispose releases both charts after the
 * base has been disposed.
 */
using System;
using System.Threading.Tasks;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.Shared.Common.Validation;
using CyveZo.XPlatform.Common;
using CyveZo.Fuse2.UICommon;

namespace CyveZo.Fuse2.StatemachinePresentation.ViewModels
{
    public interface IChartSideContentProvider : ISideContentProvider
    {
        IChartDataProvider ChartDataProvider { get; }

        IChartViewModel LeftChartViewModel { get; set; }

        IChartViewModel RightChartViewModel { get; set; }

        IChartViewModel GetSideChartViewModel(EarSide side);
    }

    public class ChartSideContentProvider : SideContentProvider, IChartSideContentProvider
    {
        public IChartDataProvider ChartDataProvider { get; }
        public IChartViewModel LeftChartViewModel { get; set; }
        public IChartViewModel RightChartViewModel { get; set; }

        public ChartSideContentProvider(
            IChartDataProvider chartDataProvider,
            ISideViewModel rightSideViewModel,
            ISideViewModel leftSideViewModel,
            IComponentFactory componentFactory,
            IChartViewModel rightChartViewModel, 
            IChartViewModel leftChartViewModel) : base(rightSideViewModel, leftSideViewModel,
            componentFactory)
        {
            // Only these three arguments are checked here, and the chart Side values are set right
            // after, so null charts would fail at once.
            ArgumentValidator.VerifyParamsNonNull(chartDataProvider, leftChartViewModel, rightChartViewModel);

            LeftChartViewModel = leftChartViewModel;
            RightChartViewModel = rightChartViewModel;
            LeftChartViewModel.Side = EarSide.Left;
            RightChartViewModel.Side = EarSide.Right;

            ChartDataProvider = chartDataProvider;
        }

        /// <summary>
        /// Any side other than Left, including Both or None, initializes the right chart. The
        /// method is virtual so subclasses can load curves once the chart is ready.
        /// </summary>
        protected virtual async Task InitializeChartAsync(EarSide side)
        {
            if (side == EarSide.Left)
            {
                await LeftChartViewModel.InitializeAsync();
                    
            }
            else
            {
                await RightChartViewModel.InitializeAsync();
            }
        }

        protected override void AddSideContents(EarSide side)
        {
            base.AddSideContents(side);
            var sideVm = GetSideViewModel(side);

            // The chart is added after the base contents, so it appears after whatever the base
            // placed for that side.
            sideVm.AddContent(GetSideChartViewModel(side));
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            LeftChartViewModel.Dispose();
            RightChartViewModel.Dispose();
        }

        public override async Task InitializeAsync(EarSide side, ObjectName title,
            ProductInformation productInformation, ObjectName? serialNumberTitle = null, ObjectName? firmwareVersionTitle = null)
        {
            await base.InitializeAsync(side, title, productInformation, serialNumberTitle, firmwareVersionTitle);
            await InitializeChartAsync(side);
        }

        public IChartViewModel GetSideChartViewModel(EarSide side)
        {
            // The side must pass VerifySingleEarSide, and any value other than Left then maps to
            // the right chart.
            ArgumentValidator.VerifySingleEarSide(side);
            return side == EarSide.Left ? LeftChartViewModel : RightChartViewModel;
        }
    }
}
