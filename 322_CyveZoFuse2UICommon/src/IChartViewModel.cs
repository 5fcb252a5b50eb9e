/*
 * Describes a chart view model: an observable set of curves with clear and update operations by
 * curve type and input level, axis bounds and labels, the ear side shown, and flags for editing
 * and enabled state.
 */
namespace CyveZo.Fuse2.UICommon
{
    using System.Collections.ObjectModel;
    using CyveZo.XPlatform.Common;
    using CyveZo.XPlatform.Curves;

    public interface IChartViewModel : IBaseViewModel
    {
        ObservableCollection<ICurve> Curves { get; }

        int DecibleAxisStepSize { get; set; }

        string HorizontalAxisText { get; set; }

        bool IsEnabled { get; set; }

        bool IsNordic { get; set; }

        double MaximumYAxis { get; set; }

        double MinimumYAxis { get; set; }

        EarSide Side { get; set; }

        string VerticalAxisText { get; set; }

        bool IsEditable { get; set; }

        void ClearCurve(CurveType curveType, InputLevel level);

        void ClearCurves();

        void ClearCurves(CurveType curveType);

        void UpdateCurve(IDomainCurve curve);

        void UpdateCurves(ObservableCollection<ICurve> curves);
    }
}
