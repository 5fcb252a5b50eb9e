/*
 * Contract for a chart of curves for one ear and REM data type. It has axis limits, an enabled
 * flag and a shared context. Callers can add, replace, look up and remove points on the measured
 * curve, each point keyed by a short frequency.
 */
using System;
using System.Collections.ObjectModel;

using CyveZo.Fuse2.Pediatrics.Support;
using CyveZo.Fuse2.UICommon;
using CyveZo.XPlatform.Curves;

namespace CyveZo.Fuse2.Pediatrics.ViewModels
{
    public interface IChartViewModel : IBaseViewModel
    {
        #region Properties

        ObservableCollection<ICurve> Curves { get; }

        CurveType CurveType { get; set; }

        ISideREMType SideREMType { get; set; }

        bool IsEnabled { get; set; }

        double MaximumXAxis { get; set; }

        double MaximumYAxis { get; set; }

        double MinimumXAxis { get; set; }

        double MinimumYAxis { get; set; }

        /// <summary>
        /// Both callbacks are properties the owner assigns; one takes a single point and the other
        /// a whole set of points.
        /// </summary>
        Action<IPoint> OnChartCurvePointChanged { get; set; }

        Action<System.Collections.Generic.IEnumerable<IPoint>> OnChartCurvePointsChanged { get; set; }

        IPediatricsContext RegionContext { get; set; }

        #endregion

        #region Methods

        void AddPointToMeasuredCurve(short frequency, double intensity);

        void ReplacePointToMeasuredCurve(short frequency, double intensity);

        IPoint GetMeasuredPointByFrequency(short frequency);

        void RemovePointFromMeasuredCurve(short frequency);

        #endregion
    }
}
