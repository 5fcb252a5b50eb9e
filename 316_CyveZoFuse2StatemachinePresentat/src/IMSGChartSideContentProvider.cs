/*
 * Extends the chart side provider with a per-side MSG chart lookup, a settable per-side predicate
 * for adding MSG curves, and per-side curve updates. Showing, hiding and querying a target curve
 * take only an input level and no side.
 */
using System;
using System.Collections.Generic;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.StatemachinePresentation.ViewModels
{
    public interface IMSGChartSideContentProvider : IChartSideContentProvider
    {
        IMSGChartViewModel GetMSGChartViewModelForSide(EarSide side);
        Func<EarSide, bool> ShouldAddMsgCurvesForSide { get; set; }
        void UpdateMsgCurves(EarSide side);
        void UpdateTargetCurves(EarSide side,Dictionary<InputLevel, bool> targetCurvesOptions);
        void DisplayTargetCurve(InputLevel inputLevel);
        void HideTargetCurve(InputLevel inputLevel);
        bool IsTargetCurveDisplayed(InputLevel inputLevel);
    }
}
