/*
 * Extends the chart side provider with MSG and target curves for each ear, leaving out the side
 * that the session reports as the CROS transmitter. InitializeChartAsync turns on the MSG chart
 * for each remaining side the ShouldAddMsgCurvesForSide predicate accepts. It then loads MSG
 * curves and default target curves through the shared ChartDataProvider. Target curves per input
 * level are shown, hidden and tested on both charts. A target counts as shown only when the
 * matching curve exists and has points.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.Fuse3.Shared.Common.Validation;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;
using CyveZo.Fuse3.Logging.Interfaces;
using ILogger = CyveZo.XPlatform.Logging.Interfaces.ILogger;

namespace CyveZo.Fuse2.StatemachinePresentation.ViewModels
{
    public class MSGChartSideContentProvider : ChartSideContentProvider, IMSGChartSideContentProvider
    {
        private readonly IFittingAPISessionPropertiesHandler _SessionPropertiesHandler;
        /// <summary>
        /// Per-side filter consulted only during chart initialization; callers can replace it to
        /// suppress MSG curves on one ear.
        /// </summary>
        public System.Func<EarSide, bool> ShouldAddMsgCurvesForSide { get; set; } = x => true;  // default to add curves for both sides

        public MSGChartSideContentProvider(IFittingAPISessionPropertiesHandler sessionPropertiesHandler,
                                           IChartDataProvider chartDataProvider, 
                                           ISideViewModel rightSideViewModel, 
                                           ISideViewModel leftSideViewModel,
                                           IComponentFactory componentFactory,
                                           IMSGChartViewModel rightChartViewModel, 
                                           IMSGChartViewModel leftChartViewModel)
        : base(chartDataProvider, rightSideViewModel, leftSideViewModel, componentFactory, rightChartViewModel, leftChartViewModel)
        {
            _SessionPropertiesHandler = sessionPropertiesHandler;
            // Turns on item shadows for this chart provider, set once at construction.
            ShowShadowOnItems = true;
        }

        public IMSGChartViewModel GetMSGChartViewModelForSide(EarSide side)
        {
            // Returns null when the chart view model registered for the side is not an MSG chart
            // view model.
            return GetSideChartViewModel(side) as IMSGChartViewModel;
        }


        protected override async Task InitializeChartAsync(EarSide side)
        {
            await base.InitializeChartAsync(side);
            // CROS TX side should not have MSG chart.
            if (side == GetCrosTxSide())
                return;

            if (ShouldAddMsgCurvesForSide(side))
            {
                IMSGChartViewModel chartViewModel = GetMSGChartViewModelForSide(side);
                chartViewModel.IsMSGVisible = true;
                chartViewModel.IsEnabled = true;
                UpdateMsgCurves(side);
                // Passes null options, leaving the choice of which target curves to draw to the
                // data provider.
                ChartDataProvider.UpdateTargetCurves(GetMSGChartViewModelForSide(side), null);
            }
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            LeftChartViewModel?.Dispose();
            RightChartViewModel?.Dispose();
        }

        private EarSide GetCrosTxSide()
        {
            // Falls back to None when there is no session handler or it reports no side, so no
            // real ear matches and every side gets curves.
            return _SessionPropertiesHandler?.GetCrosTxSide() ?? EarSide.None;
        }

        public void UpdateMsgCurves(EarSide side)
        {
            ChartDataProvider.UpdateMsgCurves(GetMSGChartViewModelForSide(side));
        }

        public void UpdateTargetCurves(EarSide side, Dictionary<InputLevel, bool> targetCurvesOptions)
        {
            // Target updates for the CROS transmitter side are ignored, matching its lack of an
            // MSG chart.
            if (side == GetCrosTxSide())
                return;

            ChartDataProvider.UpdateTargetCurves(GetMSGChartViewModelForSide(side), targetCurvesOptions);
        }

        public void DisplayTargetCurve(InputLevel inputLevel)
        {
            DisplayTargetForSide(EarSide.Left, inputLevel);
            DisplayTargetForSide(EarSide.Right, inputLevel);
        }

        public void HideTargetCurve(InputLevel inputLevel)
        {
            IMSGChartViewModel leftChartViewModel = GetMSGChartViewModelForSide(EarSide.Left);
            IMSGChartViewModel rightChartViewModel = GetMSGChartViewModelForSide(EarSide.Right);

            if (IsTargetCurveDisplayedForSide(EarSide.Left, inputLevel))
            {
                ChartDataProvider.RemoveTargetCurve(leftChartViewModel, inputLevel);
                // After a target curve is removed the chart is switched back on; sides without
                // that curve are left untouched.
                leftChartViewModel.IsEnabled = true;
            }

            if (IsTargetCurveDisplayedForSide(EarSide.Right, inputLevel))
            {
                ChartDataProvider.RemoveTargetCurve(rightChartViewModel, inputLevel);
                rightChartViewModel.IsEnabled = true;
            }
        }

        public bool IsTargetCurveDisplayed(InputLevel inputLevel)
        {
            // True if either ear currently shows a populated target curve at this level.
            return IsTargetCurveDisplayedForSide(EarSide.Left, inputLevel) || IsTargetCurveDisplayedForSide(EarSide.Right, inputLevel);
        }

        private void DisplayTargetForSide(EarSide side, InputLevel inputLevel)
        {
            IMSGChartViewModel chartViewModel = GetMSGChartViewModelForSide(side);
            // Skips the add when the curve is already shown or when this is the CROS transmitter,
            // so repeated calls do not duplicate curves.
            if (!IsTargetCurveDisplayedForSide(side, inputLevel) && side != GetCrosTxSide())
            {
                ChartDataProvider.AddTargetCurve(chartViewModel, inputLevel);
            }
        }

        private bool IsTargetCurveDisplayedForSide(EarSide side, InputLevel inputLevel)
        {
            IMSGChartViewModel chartViewModel = GetMSGChartViewModelForSide(side);
            ICurve targetCurve = GetTargetCurve(chartViewModel, inputLevel);
            // A target curve with no points counts as not displayed, the same as a missing curve.
            return targetCurve?.CurvePoints?.Any() ?? false;
        }

        private ICurve GetTargetCurve(IMSGChartViewModel chartViewModel, InputLevel? inputLevel)
        {
            // Takes the first domain curve of type Target whose input level matches; other curve
            // types on the chart are ignored.
            return chartViewModel.Curves.OfType<IDomainCurve>().FirstOrDefault(x => x.CurveType == CurveType.Target && x.SoundInputLevel == inputLevel);
        }
    }
}
