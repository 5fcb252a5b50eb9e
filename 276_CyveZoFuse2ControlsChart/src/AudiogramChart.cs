using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using OxyPlot;
using OxyPlot.Series;
using CyveZo.Fuse2.Controls.Chart.Series;
using CyveZo.Fuse2.Controls.Chart.Support;
using CyveZo.XPlatform.Curves;

namespace CyveZo.Fuse2.Controls.Chart
{
    /// <summary>
    /// Base of the audiogram charts: one series per audiogram curve type, marked by ear
    /// (Direction) and by each point's masking. A click on a plottable chart adds a point to the
    /// curve of CurrentCurveType, masked as CurrentMaskingMode.
    /// </summary>
    public abstract class AudiogramChart : Chart
    {
        private CrossHairs _CrossHairs;

        public static readonly DependencyProperty DirectionProperty =
            DependencyProperty.Register("Direction", typeof(Direction), typeof(AudiogramChart), new PropertyMetadata(Direction.Right));

        public Direction Direction
        {
            get { return (Direction)GetValue(DirectionProperty); }
            set { SetValue(DirectionProperty, value); }
        }

        public static readonly DependencyProperty InSituBrushProperty =
            DependencyProperty.Register("InSituBrush", typeof(SolidColorBrush), typeof(AudiogramChart), new PropertyMetadata(new SolidColorBrush(Color.FromArgb(255, 138, 138, 92))));

        public SolidColorBrush InSituBrush
        {
            get { return (SolidColorBrush)GetValue(InSituBrushProperty); }
            set { SetValue(InSituBrushProperty, value); }
        }

        public static readonly DependencyProperty AdultEquivalentSeriesBrushProperty =
            DependencyProperty.Register("AdultEquivalentSeriesBrush", typeof(SolidColorBrush), typeof(AudiogramChart), new PropertyMetadata(new SolidColorBrush(Color.FromArgb(255, 138, 138, 92))));

        public SolidColorBrush AdultEquivalentSeriesBrush
        {
            get { return (SolidColorBrush)GetValue(AdultEquivalentSeriesBrushProperty); }
            set { SetValue(AdultEquivalentSeriesBrushProperty, value); }
        }

        public static readonly DependencyProperty AdultEquivalentInSituSeriesBrushProperty =
            DependencyProperty.Register("AdultEquivalentInSituSeriesBrush", typeof(SolidColorBrush), typeof(AudiogramChart), new PropertyMetadata(new SolidColorBrush(Color.FromArgb(255, 138, 138, 92))));

        public SolidColorBrush AdultEquivalentInSituSeriesBrush
        {
            get { return (SolidColorBrush)GetValue(AdultEquivalentInSituSeriesBrushProperty); }
            set { SetValue(AdultEquivalentInSituSeriesBrushProperty, value); }
        }

        public static readonly DependencyProperty CurrentCurveTypeProperty =
            DependencyProperty.Register("CurrentCurveType", typeof(AudiogramCurveType), typeof(AudiogramChart), new PropertyMetadata(AudiogramCurveType.AirConduction));

        public AudiogramCurveType CurrentCurveType
        {
            get { return (AudiogramCurveType)GetValue(CurrentCurveTypeProperty); }
            set { SetValue(CurrentCurveTypeProperty, value); }
        }

        public static readonly DependencyProperty CurrentMaskingModeProperty =
            DependencyProperty.Register("CurrentMaskingMode", typeof(MaskingMode), typeof(AudiogramChart), new PropertyMetadata(MaskingMode.None));

        public MaskingMode CurrentMaskingMode
        {
            get { return (MaskingMode)GetValue(CurrentMaskingModeProperty); }
            set { SetValue(CurrentMaskingModeProperty, value); }
        }

        internal override void BuildChartSeries()
        {
            ChartSeries = new List<LineSeries> { new AirConductionSeries(LinearSeriesBrush, Direction, AudiogramCurveType.AirConduction) };
        }

        internal override void InitializePlotModel()
        {
            PlotModel = new ChartPlotModel(IsPlottable, PostUpdateAction);
            PlotModel.Axes.Add(new FrequencyAxis(125, 8000, true, FrequencyText, SolidColorBrushToOxyColor(XAxisForeground)));
            PlotModel.Axes.Add(new DecibelAxis(IsAxisFlipped, MinimumDecibel, MaximumDecibel, DecibleText, SolidColorBrushToOxyColor(YAxisForeground), AxisTitlePosition, DecibleAxisStepSize));
            PlotModel.PointAddedForSeriesAction = OnPointAdded;
        }

        internal override void InitializeChart()
        {
            base.InitializeChart();
            UpdateCurrentSeries();
        }

        /// <summary>
        /// The first series of the curve's type. Curves that are no audiogram curves have none.
        /// </summary>
        internal override LineSeries GetCurveSeriesFromPlotModel(ICurve curve)
        {
            return curve is IAudiogramCurve audiogramCurve
                ? ChartSeries?.OfType<AudiogramSeries>().FirstOrDefault(s => s.CurveType == audiogramCurve.Type)
                : null;
        }

        /// <summary>
        /// Runs after a plot update that asked for it (a mouse edit or Refresh(true)).
        /// </summary>
        internal virtual void PostUpdateAction()
        {
            UpdateMarkerElementsForCurve(Curves?.OfType<IAudiogramCurve>().FirstOrDefault(c => c.Type == CurrentCurveType));
        }

        internal MaskingMode GetMaskingModeForCurvePoint(IAudiogramPoint point)
        {
            if (point == null)
            {
                return MaskingMode.None;
            }

            return point.IsMasked
                ? (point.IsNoResponse ? MaskingMode.MaskedAndNoResponse : MaskingMode.Masked)
                : (point.IsNoResponse ? MaskingMode.NoResponse : MaskingMode.None);
        }

        internal IEnumerable<LineSeries> GetAudiogramSeriesCollection(params AudiogramCurveType[] curveTypes)
        {
            return ChartSeries?.OfType<AudiogramSeries>().Where(s => curveTypes.Contains(s.CurveType)).ToList<LineSeries>();
        }

        internal void UpdateMarkerElementsForCurves()
        {
            Curves?.ToList().ForEach(UpdateMarkerElementsForCurve);
        }

        /// <summary>
        /// One marker per plotted point, chosen by the masking of the curve's point at that
        /// frequency.
        /// </summary>
        internal void UpdateMarkerElementsForCurve(ICurve curve)
        {
            if (curve?.CurvePoints != null && GetCurveSeriesFromPlotModel(curve) is AudiogramSeries series)
            {
                series.MarkerElements.Clear();
                foreach (DataPoint point in series.Points.ToList())
                {
                    var curvePoint = curve.CurvePoints.OfType<IAudiogramPoint>().FirstOrDefault(p => p.Frequency == (short)point.X);
                    series.UpdateMarkerElementForPoint(GetMaskingModeForCurvePoint(curvePoint), point);
                }
            }
        }

        protected void MoveCrossHairsToDataPoint(DataPoint point, string crossHairTooltip)
        {
            if (_CrossHairs == null)
            {
                _CrossHairs = new CrossHairs(this);
                AddOverlay(_CrossHairs);
            }

            _CrossHairs.MoveToDataPoint(point, crossHairTooltip);
        }

        /// <summary>
        /// A point drawn into the current series goes into the curve of CurrentCurveType (replacing
        /// the point at its frequency), masked as CurrentMaskingMode.
        /// </summary>
        private void OnPointAdded(LineSeries series, DataPoint point)
        {
            var curve = Curves?.OfType<IAudiogramCurve>().FirstOrDefault(c => c.Type == CurrentCurveType);
            if (curve?.CurvePoints == null)
            {
                return;
            }

            var existing = curve.CurvePoints.FirstOrDefault(p => p.Frequency == (short)point.X);
            if (existing != null)
            {
                curve.CurvePoints.Remove(existing);
            }

            int index = curve.CurvePoints.Count(p => p.Frequency < (short)point.X);
            curve.CurvePoints.Insert(index, new AudiogramPoint((short)point.X, point.Y,
                CurrentMaskingMode == MaskingMode.Masked || CurrentMaskingMode == MaskingMode.MaskedAndNoResponse,
                CurrentMaskingMode == MaskingMode.NoResponse || CurrentMaskingMode == MaskingMode.MaskedAndNoResponse));
        }

        private void UpdateCurrentSeries()
        {
            if (PlotModel != null)
            {
                PlotModel.CurrentSeries = ChartSeries?.OfType<AudiogramSeries>().FirstOrDefault(s => s.CurveType == CurrentCurveType);
            }
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            switch (e.Property.Name)
            {
                case "CurrentCurveType":
                    UpdateCurrentSeries();
                    break;

                case "Direction":
                    ChartSeries?.OfType<AudiogramSeries>().ToList().ForEach(s => s.Direction = Direction);
                    PlotModel?.Refresh(true);
                    break;

                default:
                    base.OnPropertyChanged(e);
                    break;
            }
        }
    }
}
