/*
 * Adds a second curve collection to an audiogram chart; Curves2 and each method ending in 2 mirror
 * the inherited single-curve members one for one.
 */
namespace CyveZo.Fuse2.UICommon
{
    using System.Collections.ObjectModel;
    using CyveZo.XPlatform.Common;
    using CyveZo.XPlatform.Curves;

    public interface IDualAudiogramChartViewModel : IAudiogramChartViewModel
    {
        ObservableCollection<ICurve> Curves2 { get; }

        void ClearCurve2(CurveType curveType, InputLevel level);

        void ClearCurves2();

        void ClearCurves2(CurveType curveType);

        void UpdateCurve2(IDomainCurve curve);

        void UpdateCurves2(ObservableCollection<ICurve> curves);
    }
}
