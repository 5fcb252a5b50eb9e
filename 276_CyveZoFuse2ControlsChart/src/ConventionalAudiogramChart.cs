/*
 * Draws a conventional audiogram on an OxyPlot model, adding in-situ, bone conduction and comfort
 * level series and two fitting range bands, Open and Closed, on top of the base chart.
 * BuildChartSeries creates the series, InitializePlotModel hooks point, click and mouse-down
 * delegates into the model, and InitializeChartWithCurves fills the series from the curves and
 * then replots the bands. Changes to the range lists, band brushes or line brushes are routed
 * through OnPropertyChanged to replot or restyle only the affected series. Masking state for a
 * plotted point is always read back from the matching AudiogramCurve rather than from the series
 * points.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using OxyPlot;
using OxyPlot.Series;
using CyveZo.Fuse2.Controls.Chart.Series;
using CyveZo.Fuse2.Controls.Chart.Support;
using CyveZo.XPlatform.Curves;
using CyveZo.Fuse3.DomainSupport;

namespace CyveZo.Fuse2.Controls.Chart
{
    public class ConventionalAudiogramChart : AudiogramChart
    {
        #region Constants

        /// <summary>
        /// Used as the RangeID of the range series and matched ordinally in PlotRangeSeriesFor, so
        /// the Open and Closed series must be created with these exact strings.
        /// </summary>
        private const string OPEN = "Open";
        private const string CLOSED = "Closed";

        #endregion
        #region Properties

        /// <summary>
        /// Both band brushes share the same default colour until a caller sets them.
        /// </summary>
        public static readonly DependencyProperty OpenFittingRangeBrushProperty =
            DependencyProperty.Register(
                "OpenFittingRangeBrush",
                typeof(SolidColorBrush),
                typeof(ConventionalAudiogramChart),
                new PropertyMetadata(
                    new SolidColorBrush(Color.FromArgb(255, 138, 138, 92))));

        public SolidColorBrush OpenFittingRangeBrush
        {
            get { return (SolidColorBrush)GetValue(OpenFittingRangeBrushProperty); }
            set { SetValue(OpenFittingRangeBrushProperty, value); }
        }

        public static readonly DependencyProperty CloseFittingRangeBrushProperty =
            DependencyProperty.Register(
                "CloseFittingRangeBrush",
                typeof(SolidColorBrush),
                typeof(ConventionalAudiogramChart),
                new PropertyMetadata(
                    new SolidColorBrush(Color.FromArgb(255, 138, 138, 92))));

        public SolidColorBrush CloseFittingRangeBrush
        {
            get { return (SolidColorBrush)GetValue(CloseFittingRangeBrushProperty); }
            set { SetValue(CloseFittingRangeBrushProperty, value); }
        }

        /// <summary>
        /// Each FittingRangeValue gives a frequency with a min and max level; the list is drawn as
        /// one closed band outline.
        /// </summary>
        public static readonly DependencyProperty ClosedFittingRangeProperty =
            DependencyProperty.Register(
                "ClosedFittingRange",
                typeof(List<FittingRangeValue>),
                typeof(ConventionalAudiogramChart));

        public List<FittingRangeValue> ClosedFittingRange
        {
            get { return (List<FittingRangeValue>)GetValue(ClosedFittingRangeProperty); }
            set { SetValue(ClosedFittingRangeProperty, value); }
        }

        public static readonly DependencyProperty OpenFittingRangeProperty =
            DependencyProperty.Register(
                "OpenFittingRange",
                typeof(List<FittingRangeValue>),
                typeof(ConventionalAudiogramChart));

        public List<FittingRangeValue> OpenFittingRange
        {
            get { return (List<FittingRangeValue>)GetValue(OpenFittingRangeProperty); }
            set { SetValue(OpenFittingRangeProperty, value); }
        }

        public static readonly DependencyProperty IsEditableProperty =
            DependencyProperty.Register(
                "IsEditable",
                typeof(bool),
                typeof(ConventionalAudiogramChart),
                new PropertyMetadata(true));

        public bool IsEditable
        {
            get { return (bool)GetValue(IsEditableProperty); }
            set { SetValue(IsEditableProperty, value); }
        }

        /// <summary>
        /// Awaited on mouse down only while IsEditable is false; a null value means the click is
        /// ignored.
        /// </summary>
        public static readonly DependencyProperty IsReadOnlyActionProperty =
            DependencyProperty.Register(
                "IsReadOnlyAction",
                typeof(Func<Task>),
                typeof(ConventionalAudiogramChart));

        public Func<Task> IsReadOnlyAction
        {
            get { return (Func<Task>)GetValue(IsReadOnlyActionProperty); }
            set { SetValue(IsReadOnlyActionProperty, value); }
        }

        #endregion
        #region Method(s)

        static ConventionalAudiogramChart()
        {
            // Makes this chart type interactive by default without changing the default for other
            // Chart types.
            Chart.IsInteractiveProperty.OverrideMetadata(
                typeof(ConventionalAudiogramChart),
                new PropertyMetadata(true));
        }

        internal override void InitializeChartWithCurves()
        {
            // Every LineSeries is emptied first, including the range series, so points from a
            // previous load can't linger; that is also why the bands must be replotted after the
            // base has filled the curves.
            PlotModel
                .Series.OfType<LineSeries>()
                .ToList()
                .ForEach(x => { x.Points.Clear(); });

            base.InitializeChartWithCurves();

            PlotRangeSeriesFor();
            UpdateMarkerElementsForCurves();
        }

        internal override void BuildChartSeries()
        {
            // The base series come first and SetMaskingModeFuncForSeries runs last, so the masking
            // closure is attached to every series, including the ones added here.
            base.BuildChartSeries();

            // Add in-situ lines
            ChartSeries.Add(new AirConductionSeries(InSituBrush, Direction, AudiogramCurveType.AC_insitu));
            ChartSeries.Add(new BoneConductionSeries(LinearSeriesBrush, Direction));
            ChartSeries.Add(new ComfortLevelSeries(LinearSeriesBrush, AudiogramCurveType.UCL));
            ChartSeries.Add(new ComfortLevelSeries(LinearSeriesBrush, AudiogramCurveType.MostComfortable));

            // Add Open/Closed series
            BuildPlotRangeSeries();

            // Set the Closure for the masking mode of each series
            SetMaskingModeFuncForSeries();
        }

        internal override void InitializePlotModel()
        {
            base.InitializePlotModel();

            // The delegates are assigned after base initialisation so the model created there
            // receives them.
            PlotModel.CanPlotPoint = CanPlotPoint;
            PlotModel.CanHandleClick = PlotModelCanHandleClick;
            PlotModel.MouseDownAction = PlotModelMouseDownAction;
        }

        protected override void OnCurvesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            base.OnCurvesCollectionChanged(sender, e);

            // A Reset can clear the whole collection, so the bands are redrawn from the current
            // range lists; other actions leave them unchanged.
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                PlotRangeSeriesFor();
            }
        }

        /// <summary>
        /// In Situ lines are the measured aided hearing and aided comfort curves
        /// </summary>
        protected bool IsInSituSeries(LineSeries linerSeries)
        {
            // A series that is not an AudiogramSeries counts as curve type None and so is never
            // in-situ.
            var audigramCurveType = (linerSeries as AudiogramSeries)?.CurveType ?? AudiogramCurveType.None;
            return audigramCurveType.Equals(AudiogramCurveType.AC_insitu) ||
                   audigramCurveType.Equals(AudiogramCurveType.UCL_insitu);
        }

        private bool PlotModelCanHandleClick()
        {
            // Clicks are handled only when the chart is plottable and editable; either flag being
            // false blocks editing.
            return IsPlottable && IsEditable;
        }

        private async void PlotModelMouseDownAction(OxyMouseDownEventArgs e)
        {
            if (!IsEditable)
            {
                // The delegate is read into a local once, so the same instance is checked for null
                // and then awaited.
                var readOnlyAction = IsReadOnlyAction;
                if (readOnlyAction != null)
                {
                    await readOnlyAction();
                }
            }
        }

        /// <summary>
        /// When building the series all series are defaulted to masking mode none and no response
        /// this method sets a closure for each series to get the correct mask for the current point.
        /// </summary>
        protected void SetMaskingModeFuncForSeries()
        {
            foreach (var series in ChartSeries)
            {
                if (series is AudiogramSeries audiogramSeries)
                {
                    // The pattern variable is new on each iteration, so each closure looks up the
                    // curve for its own series type.
                    audiogramSeries.GetMaskingForSeriesPoint = point => GetMaskingModeForSeriesPoint(point, audiogramSeries);
                }
            }
        }

        /// <summary>
        /// For Open/Closed Feeding
        /// </summary>
        private void PlotRangeSeriesFor(List<FittingRangeValue> fittingRange, string rangeID)
        {
            // RangeSeries derives from LineSeries here; when no series carries the rangeID (for
            // example, none were built), nothing is drawn but the model is still refreshed.
            LineSeries series = PlotModel?.Series?.OfType<RangeSeries>()?.FirstOrDefault(x => x.RangeID.Equals(rangeID, StringComparison.Ordinal));

            if (series != null && fittingRange != null && fittingRange.Any())
            {
                series.Points.Clear();
                // OrderBy plus ToList makes a new list, so the Reverse below leaves the caller's
                // list untouched.
                fittingRange = fittingRange.OrderBy(x => x.Frequency).ToList();
                // The outline runs along the minimums left to right and back along the maximums,
                // e.g. 250 Hz (10, 40) and 500 Hz (20, 50) give (250,10), (500,20), (500,50),
                // (250,40).
                fittingRange.ForEach(x => series.Points.Add(new DataPoint(x.Frequency, x.MinValue)));
                fittingRange.Reverse();
                fittingRange.ForEach(x => series.Points.Add(new DataPoint(x.Frequency, x.MaxValue)));
            }
            else
            {
                // A null or empty range clears that band instead of leaving old points.
                series?.Points.Clear();
            }

            PlotModel?.Refresh();
        }

        /// <summary>
        /// Builds the Open/Close Enabled ranges
        /// </summary>
        protected void BuildPlotRangeSeries()
        {
            // The range series are only created when IsPlottable is false; otherwise
            // PlotRangeSeriesFor finds no series and the bands stay empty.
            if (!IsPlottable)
            {
                ChartSeries.Add(new RangeSeries(CloseFittingRangeBrush, CLOSED, FillMode.None));
                ChartSeries.Add(new RangeSeries(OpenFittingRangeBrush, OPEN, FillMode.None));
            }
        }

        protected void PlotRangeSeriesFor()
        {
            PlotRangeSeriesFor(OpenFittingRange, OPEN);
            PlotRangeSeriesFor(ClosedFittingRange, CLOSED);
        }

        private bool CanPlotPoint(DataPoint dataPoint)
        {
            /* Explanation:
             * For a conventional audiogram, only points whose X matches an
             * Explicitly defined Frequency can be plotted.
             * Otherwise we are attempting to put and Octave point where only
             * CI frequencies exist
             */
            return XAxis.MergedPlotFrequencies.Contains(dataPoint.X);
        }

        /// <summary>
        /// When transitioning curve data from OxyPlot props to CyveZo Fuse class props
        /// the masking mode need to be set on the point before it is sent back to Fuse
        /// </summary>
        private void UpdateCurvePointMaskingMode(MaskingMode maskingMode, DataPoint point)
        {
            // Only the curve of CurrentCurveType is updated, and its point is found by frequency
            // after X is cast to short, which truncates any fractional part.
            var curve = Curves?.OfType<AudiogramCurve>()?.FirstOrDefault(x => x.Type.Equals(CurrentCurveType));
            if (curve != null)
            {
                var cyveZoPoint = curve.CurvePoints.FirstOrDefault(x => x.Frequency.Equals((short)point.X)) as AudiogramPoint;
                if (cyveZoPoint != null)
                {
                    // MaskedAndNoResponse sets both flags, Masked or NoResponse sets one, and any
                    // other mode clears both.
                    cyveZoPoint.IsMasked = maskingMode.Equals(MaskingMode.Masked) || maskingMode.Equals(MaskingMode.MaskedAndNoResponse);
                    cyveZoPoint.IsNoResponse = maskingMode.Equals(MaskingMode.NoResponse) || maskingMode.Equals(MaskingMode.MaskedAndNoResponse);
                }
            }
        }

        /// <summary>
        /// Checks the curve matching the series to see what the MaskingMode should be.
        /// Note that the curve is checked directly and NOT the point stored in the series.
        /// This is because of an issue where there could be a point in the series we did
        /// NOT create (Next Test, etc).  That said, none of the Masking updates are found
        /// in the series and must be checked against the curves.
        /// </summary>
        private MaskingMode GetMaskingModeForSeriesPoint(DataPoint point, AudiogramSeries series)
        {
            // CurrentMaskingMode is the result only when no AudiogramCurve of the series' type
            // exists.
            var maskingMode = CurrentMaskingMode;
            var curve = Curves?.OfType<AudiogramCurve>().FirstOrDefault(x => x.Type.Equals(series.CurveType));
            if (curve != null)
            {
                var cyveZoPoint = curve.CurvePoints.FirstOrDefault(x => x.Frequency.Equals((short)point.X)) as AudiogramPoint;
                // When the curve exists but has no point at this frequency, a null point is passed
                // on.
                maskingMode = GetMaskingModeForCurvePoint(cyveZoPoint);
            }

            return maskingMode;
        }

        /// <summary>
        /// When the brush changes for the InSitu or Unaided lines update
        /// the entire chart
        /// </summary>
        private void HandleSeriesBrushChanged(SolidColorBrush brush, bool isInSitu)
        {
            var isUpdated = false;
            ChartSeries?
                .OfType<CyveZoLineSeries>()
                .ToList()
                .ForEach(s =>
                {
                    // A series is restyled only when its in-situ classification matches the brush
                    // that changed, so AC_insitu and UCL_insitu series take InSituBrush and all
                    // others take LinearSeriesBrush.
                    if (s != null && isInSitu == IsInSituSeries(s))
                    {
                        s.UpdateBrush(brush);
                        // A refresh is needed only when a restyled series has points to draw.
                        isUpdated |= s.Points.Any();
                    }
                });

            if (isUpdated)
            {
                PlotModel?.Refresh();
            }
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            // Properties handled in this switch do not reach base.OnPropertyChanged; only
            // unmatched names are passed to the base.
            switch (e.Property.Name)
            {
                case "OpenFittingRange":
                    PlotRangeSeriesFor(OpenFittingRange, OPEN);
                    break;
                case "OpenFittingRangeBrush":
                    // The brush is taken from e.NewValue through as, so a value that is not a
                    // SolidColorBrush arrives as null.
                    HandleRangeBrushChanged(OPEN, e.NewValue as SolidColorBrush);
                    break;

                case "ClosedFittingRange":
                    // Each range property redraws only its own band; the other band keeps its
                    // points.
                    PlotRangeSeriesFor(ClosedFittingRange, CLOSED);
                    break;
                case "CloseFittingRangeBrush":
                    HandleRangeBrushChanged(CLOSED, e.NewValue as SolidColorBrush);
                    break;

                case "LinearSeriesBrush":
                    HandleSeriesBrushChanged(e.NewValue as SolidColorBrush, isInSitu: false);
                    break;
                case "InSituBrush":
                    HandleSeriesBrushChanged(e.NewValue as SolidColorBrush, isInSitu: true);
                    break;

                default:
                    base.OnPropertyChanged(e);
                    break;
            }
        }

        #endregion
    }
}
