/*
 * Draws two independent sets of audiogram curves on one plot. Each set has six series. Index 0 is
 * fed by Curves and uses the first brushes and Direction. Index 1 is fed by Curves2 and uses the
 * second brushes, Direction2, and the second line style and marker settings. OnPropertyChanged
 * sends each property change to the right set, where it clears and refills points, recolors,
 * redirects or restyles, and then refreshes the plot model. A curve is matched to a series by the
 * collection that holds it and by its curve type. Listening to Curves2 starts when the control is
 * loaded and stops when it is unloaded.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using CyveZo.Fuse2.Controls.Chart.Series;
using CyveZo.Fuse2.Controls.Chart.Support;
using CyveZo.XPlatform.Curves;
using Series = OxyPlot.Series.Series;

namespace CyveZo.Fuse2.Controls.Chart
{
    public class DualAudiogramChart : ConventionalAudiogramChart
    {
        /// <summary>
        /// Backing array for the two series groups; it stays null until the AudiogramSeries getter
        /// first runs.
        /// </summary>
        private List<AudiogramSeries>[] _AudiogramSeries;

        /// <summary>
        /// Builds both groups once, on first access, taking the brushes, directions and marker flag
        /// in effect at that moment; later changes reach the existing series through
        /// OnPropertyChanged. The first group always shows markers, while the second follows
        /// SecondLinearSeriesDisplayMarker.
        /// </summary>
        private List<AudiogramSeries>[] AudiogramSeries
        {
            get
            {
                if (_AudiogramSeries == null)
                {
                    // The array is assigned before the style call below, so the nested
                    // AudiogramSeries access in UpdatesSecondLinearSeriesStyle returns this array
                    // instead of building it again.
                    _AudiogramSeries = new List<AudiogramSeries>[2];
                    _AudiogramSeries[0] = GetAudiogramSeries(LinearSeriesBrush, InSituBrush, Direction, true);
                    _AudiogramSeries[1] = GetAudiogramSeries(SecondLinearSeriesBrush, SecondInSituBrush, Direction2, SecondLinearSeriesDisplayMarker);

                    // Applies any style that was set before the series existed; it does nothing
                    // unless Curves2 is non-null and the string parses.
                    UpdatesSecondLinearSeriesStyle(SecondLinearSeriesStyle);
                }

                return _AudiogramSeries;
            }
        }

        public static readonly DependencyProperty Curves2Property
            = DependencyProperty.Register("Curves2", 
                                          typeof(ObservableCollection<ICurve>),
                                          typeof(DualAudiogramChart));

        public ObservableCollection<ICurve> Curves2
        {
            get { return (ObservableCollection<ICurve>)GetValue(Curves2Property); }
            set { SetValue(Curves2Property, value); }
        }

        public static readonly DependencyProperty Direction2Property
            = DependencyProperty.Register("Direction2",
                                          typeof(Direction),
                                          typeof(DualAudiogramChart));

        public Direction Direction2
        {
            get { return (Direction)GetValue(Direction2Property); }
            set { SetValue(Direction2Property, value); }
        }

        public static readonly DependencyProperty SecondLinearSeriesBrushProperty
            = DependencyProperty.Register("SecondLinearSeriesBrush",
                                          typeof(SolidColorBrush),
                                          typeof(DualAudiogramChart));

        public SolidColorBrush SecondLinearSeriesBrush
        {
            get { return (SolidColorBrush)GetValue(SecondLinearSeriesBrushProperty); }
            set { SetValue(SecondLinearSeriesBrushProperty, value); }
        }

        /// <summary>
        /// Holds the name of an OxyPlot LineStyle value for the second group; the change callback
        /// reapplies it to the existing series.
        /// </summary>
        public static readonly DependencyProperty SecondLinearSeriesStyleProperty
            = DependencyProperty.Register("SecondLinearSeriesStyle",
                                          typeof(string),
                                          typeof(DualAudiogramChart),
                                          new PropertyMetadata(null, OnLineStyleChanged));

        public string SecondLinearSeriesStyle
        {
            get { return (string)GetValue(SecondLinearSeriesStyleProperty); }
            set { SetValue(SecondLinearSeriesStyleProperty, value); }
        }

        private static void OnLineStyleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var audiogramChart = (DualAudiogramChart)d;
            audiogramChart.UpdatesSecondLinearSeriesStyle((string)e.NewValue);
        }

        /// <summary>
        /// Defaults to true, so the second group shows markers unless this is turned off.
        /// </summary>
        public static readonly DependencyProperty SecondLinearSeriesDisplayMarkerProperty
            = DependencyProperty.Register("SecondLinearSeriesDisplayMarker",
                                          typeof(bool),
                                          typeof(DualAudiogramChart), new PropertyMetadata(true, OnDisplayMarkerChanged));

        public bool SecondLinearSeriesDisplayMarker
        {
            get { return (bool)GetValue(SecondLinearSeriesDisplayMarkerProperty); }
            set { SetValue(SecondLinearSeriesDisplayMarkerProperty, value); }
        }

        private static void OnDisplayMarkerChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var audiogramChart = (DualAudiogramChart)d;
            audiogramChart.UpdatesSecondLinearSeriesDisplayMarker((bool)e.NewValue);
        }

        /// <summary>
        /// The default is an opaque solid brush, used by the in-situ series of the second group.
        /// </summary>
        public static readonly DependencyProperty SecondInSituBrushProperty
            = DependencyProperty.Register("SecondInSituBrush",
                                          typeof(SolidColorBrush),
                                          typeof(AudiogramChart),
                                          new PropertyMetadata(new SolidColorBrush(Color.FromArgb(255, 138, 138, 92))));

        public SolidColorBrush SecondInSituBrush
        {
            get { return (SolidColorBrush)GetValue(SecondInSituBrushProperty); }
            set { SetValue(SecondInSituBrushProperty, value); }
        }

        /// <summary>
        /// Each listed frequency that matches an x-axis tick adds an asterisk to that tick's label.
        /// </summary>
        public static readonly DependencyProperty StarredFrequenciesProperty
            = DependencyProperty.Register("StarredFrequencies",
                                          typeof(ObservableCollection<short>),
                                          typeof(DualAudiogramChart),
                                          new PropertyMetadata(null));

        public ObservableCollection<short> StarredFrequencies
        {
            get { return (ObservableCollection<short>)GetValue(StarredFrequenciesProperty); }
            set { SetValue(StarredFrequenciesProperty, value); }
        }

        /// <summary>
        /// Runs only once; the label formatter is installed after base initialization, because
        /// HandleStarredFrequenciesChanged does nothing while PlotModel or its XAxis is null.
        /// </summary>
        internal override void InitializeChart()
        {
            if (!IsChartInitialized)
            {
                base.InitializeChart();
                
                HandleStarredFrequenciesChanged();
            }
        }

        protected override void OnLoadedCompleted()
        {
            base.OnLoadedCompleted();

            // Pairs with StopListeningToCurveChanges in OnUnloadedCompleted, so handlers on
            // Curves2 are attached only while the control is loaded.
            ListenToCurveChanges(Curves2);
        }

        protected override void OnUnloadedCompleted()
        {
            base.OnUnloadedCompleted();

            StopListeningToCurveChanges(Curves2);
        }

        /// <summary>
        /// ChartSeries is rebuilt from group 0 and then group 1, which gives twelve line series
        /// before the plot range series and masking setup are added.
        /// </summary>
        internal override void BuildChartSeries()
        {
            ChartSeries = new List<LineSeries>();
            
            AudiogramSeries.ToList().ForEach(s => ChartSeries.AddRange(s));

            BuildPlotRangeSeries();
            SetMaskingModeFuncForSeries();
        }

        /// <summary>
        /// The y range is fixed at -10 to 130 dB and the x range at 125 to 8000 Hz.
        /// </summary>
        internal override void InitializePlotModel()
        {
            PlotModel = new ChartPlotModel();

            MinimumDecibel = -10;
            MaximumDecibel = 130;

            PlotModel.Axes.Add(new FrequencyAxis(125, 8000, true, FrequencyText, SolidColorBrushToOxyColor(XAxisForeground)));
            PlotModel.Axes.Add(new DecibelAxis(IsAxisFlipped, MinimumDecibel, MaximumDecibel, DecibleText, SolidColorBrushToOxyColor(YAxisForeground), AxisTitlePosition, 10));
        }

        /// <summary>
        /// Each group is cleared and refilled only when its collection is non-null; if a collection
        /// is null, the points already in that group stay in place.
        /// </summary>
        internal override void InitializeChartWithCurves()
        {
            if (Curves != null)
            {
                AudiogramSeries[0].ForEach(s => s.Points.Clear());
                AddCurvesToChart(Curves);
                UpdateMarkerElementsForCurves(Curves);
            }

            if (Curves2 != null)
            {
                AudiogramSeries[1].ForEach(s => s.Points.Clear());
                AddCurvesToChart(Curves2);
                UpdateMarkerElementsForCurves(Curves2);
            }

            PlotRangeSeriesFor();
        }

        /// <summary>
        /// Finds the series that draws a curve: the group is chosen from the collection holding the
        /// curve, and the series from the curve's type. For example, an AC_insitu curve in Curves2
        /// maps to the second AirConductionSeries of group 1.
        /// </summary>
        internal override LineSeries GetCurveSeriesFromPlotModel(ICurve curve)
        {
            LineSeries series = null;
            // A curve that is not an AudiogramCurve falls back to None, and None never matches
            // a series.
            AudiogramCurveType curveType = (curve as AudiogramCurve)?.Type ?? AudiogramCurveType.None;

            var list = GetAudiogramSeriesListForCurve(curve);
            if (list != null && !curveType.Equals(AudiogramCurveType.None))
            {
                // Takes the first series in the group with an equal CurveType; if no series
                // matches, the result is null.
                series = list.OfType<AudiogramSeries>().FirstOrDefault(s => s.CurveType.Equals(curveType));

                // The series exists, but is it part of the curve stored in the plotModel?
                if (PlotModel?.Series.FirstOrDefault(s => series == s) == null)
                {
                    // This also applies when PlotModel is null, because the null-conditional
                    // comparison then yields null.
                    series = null;
                }
            }

            return series;
        }

        private void HandleStarredFrequenciesChanged()
        {
            if (PlotModel?.XAxis != null)
            {
                // Builds tick labels from the frequency, using integer thousands. For example, 500
                // gives "500", 2000 gives "2K" and 1500 gives "1K". If StarredFrequencies holds
                // 2000 twice, the label becomes "2K**", and a null list leaves the plain label.
                PlotModel.XAxis.LabelFormatter = (double x) =>
                {
                    // The double tick value is truncated to a short before formatting and
                    // comparing.
                    var freq = (short)x;
                    var result = freq >= 1000 ? $"{freq / 1000}K" : freq.ToString();
                    return StarredFrequencies?.Where(q => q == freq).Aggregate(result, (current, q) => current + "*") ?? result;
                };
            }
        }

        /// <summary>
        /// Swaps one group to a new collection. The old collection is unsubscribed before the
        /// points are cleared, and the new one is subscribed after they are refilled. With no
        /// PlotModel yet, nothing changes, not even the listeners.
        /// </summary>
        private void HandleCurvesChanged(ObservableCollection<ICurve> oldCurves, ObservableCollection<ICurve> newCurves, List<AudiogramSeries> audiogramSeries)
        {
            if (PlotModel == null)
            {
                return;
            }

            StopListeningToCurveChanges(oldCurves);

            // Clears points from every series in the group, not just series whose types appear in
            // the new curves, so stale data from the old collection is removed.
            audiogramSeries.ForEach(s => s?.Points.Clear());
            AddCurvesToChart(newCurves);

            ListenToCurveChanges(newCurves);
            UpdateMarkerElementsForCurves(newCurves);

            PlotModel.Refresh(true);
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            switch (e.Property.Name)
            {
                case "StarredFrequencies":
                    HandleStarredFrequenciesChanged();
                    break;

                case "Curves":
                    // Curves feeds group 0, and Curves2 below feeds group 1.
                    HandleCurvesChanged(e.OldValue as ObservableCollection<ICurve>, e.NewValue as ObservableCollection<ICurve>, AudiogramSeries[0]);
                    break;

                case "Curves2":
                    HandleCurvesChanged(e.OldValue as ObservableCollection<ICurve>, e.NewValue as ObservableCollection<ICurve>, AudiogramSeries[1]);
                    // Reapplies the second style and marker settings after the swap; both calls do
                    // nothing while Curves2 is null.
                    UpdatesSecondLinearSeriesStyle(SecondLinearSeriesStyle);
                    UpdatesSecondLinearSeriesDisplayMarker(SecondLinearSeriesDisplayMarker);
                    break;

                // Updates the non-in-situ series of the group, with IsInSituSeries deciding which
                // series count as in-situ; the InSitu cases below update the rest.
                case "LinearSeriesBrush":
                    UpdateSeriesBrush(AudiogramSeries[0], e.NewValue as SolidColorBrush, false);
                    break;

                case "SecondLinearSeriesBrush":
                    UpdateSeriesBrush(AudiogramSeries[1], e.NewValue as SolidColorBrush, false);
                    break;

                case "InSituBrush":
                    UpdateSeriesBrush(AudiogramSeries[0], e.NewValue as SolidColorBrush, true);
                    break;

                case "SecondInSituBrush":
                    UpdateSeriesBrush(AudiogramSeries[1], e.NewValue as SolidColorBrush, true);
                    break;

                case "Direction":
                    var direction = (Direction)e.NewValue;
                    // Direction is pushed to every series in group 0, and the data is refreshed so
                    // that the change is redrawn.
                    AudiogramSeries[0]?.OfType<AudiogramSeries>()?.ToList().ForEach(x => x.Direction = direction);
                    PlotModel?.Refresh(true);
                    break;

                case "Direction2":
                    var direction2 = (Direction)e.NewValue;
                    AudiogramSeries[1]?.OfType<AudiogramSeries>()?.ToList().ForEach(x => x.Direction = direction2);
                    PlotModel?.Refresh(true);
                    break;

                // Any other property, such as the ones handled by the base chart, goes to the base
                // implementation.
                default:
                    base.OnPropertyChanged(e);
                    break;
            }
        }

        /// <summary>
        /// Changes only the series whose style differs, and only when Curves2 is set and the string
        /// parses to a LineStyle name such as "Dash". Enum.TryParse also accepts numeric text. If
        /// the string is blank or unparsable, nothing changes.
        /// </summary>
        private void UpdatesSecondLinearSeriesStyle(string lineStyleValue)
        {
            bool isUpdated = false;
            LineStyle lineStyle = (LineStyle)0;
            if (Curves2 != null && !string.IsNullOrWhiteSpace(lineStyleValue) && Enum.TryParse(lineStyleValue, out lineStyle))
            {
                AudiogramSeries[1].ForEach(delegate(AudiogramSeries line)
                {
                    if (!line.LineStyle.Equals(lineStyle))
                    {
                        line.LineStyle = lineStyle;
                        // A redraw is requested only when a restyled series has points, since
                        // empty series look the same either way.
                        isUpdated |= line.Points.Any();
                    }
                });
            }

            if (isUpdated)
            {
                PlotModel?.Refresh(true);
            }
        }

        /// <summary>
        /// Uses the same pattern as the style update: only differing series change, and a refresh
        /// happens only when a changed series has points.
        /// </summary>
        private void UpdatesSecondLinearSeriesDisplayMarker(bool displayMarker)
        {
            bool isUpdated = false;
            if (Curves2 != null)
            {
                AudiogramSeries[1].ForEach(delegate(AudiogramSeries line)
                {
                    if (!line.DisplayMarker.Equals(displayMarker))
                    {
                        line.DisplayMarker = displayMarker;
                        isUpdated |= line.Points.Any();
                    }
                });
            }

            if (isUpdated)
            {
                PlotModel?.Refresh(true);
            }
        }

        /// <summary>
        /// Returns six series in a fixed order: air conduction, air conduction in situ, bone
        /// conduction, UCL, most comfortable, and UCL in situ. The two in-situ series use
        /// inSituBrush, the rest use brush, and only the air and bone conduction series take a
        /// direction.
        /// </summary>
        private List<AudiogramSeries> GetAudiogramSeries(SolidColorBrush brush, SolidColorBrush inSituBrush, Direction direction, bool displayMarker)
        {
            return new List<AudiogramSeries>
            {
                new AirConductionSeries(brush, direction, AudiogramCurveType.AirConduction)
                {
                    DisplayMarker = displayMarker,
                    RenderOxyMethod = true
                },
                new AirConductionSeries(inSituBrush, direction, AudiogramCurveType.AC_insitu)
                {
                    DisplayMarker = displayMarker,
                    RenderOxyMethod = true
                },
                new BoneConductionSeries(brush, direction)
                {
                    DisplayMarker = displayMarker,
                    RenderOxyMethod = true
                },
                new ComfortLevelSeries(brush, AudiogramCurveType.UCL)
                {
                    DisplayMarker = displayMarker,
                    RenderOxyMethod = true
                },
                new ComfortLevelSeries(brush, AudiogramCurveType.MostComfortable)
                {
                    DisplayMarker = displayMarker,
                    RenderOxyMethod = true
                },
                new ComfortLevelSeries(inSituBrush, AudiogramCurveType.UCL_insitu)
                {
                    DisplayMarker = displayMarker,
                    RenderOxyMethod = true
                }
            };
        }

        /// <summary>
        /// Matches by reference. If a curve is in both collections, group 0 wins, and a curve in
        /// neither collection gives null.
        /// </summary>
        private List<AudiogramSeries> GetAudiogramSeriesListForCurve(ICurve curve)
        {
            List<AudiogramSeries> list = null;
            if (Curves?.Any(c => curve == c) ?? false)
            {
                list = AudiogramSeries[0];
            }
            else if (Curves2?.Any(c => curve == c) ?? false)
            {
                list = AudiogramSeries[1];
            }
            return list;
        }

        /// <summary>
        /// Copies the collection to a list before iterating, then updates markers curve by curve; a
        /// null collection is skipped.
        /// </summary>
        private void UpdateMarkerElementsForCurves(ObservableCollection<ICurve> curves)
        {
            if (curves != null)
            {
                curves.ToList().ForEach(curve => UpdateMarkerElementsForCurve(curve));
            }
        }

        /// <summary>
        /// A null brush is ignored. Only series whose in-situ status matches isInSitu are
        /// recolored, and the refresh passes false, unlike the point-changing paths, which pass
        /// true.
        /// </summary>
        private void UpdateSeriesBrush(List<AudiogramSeries> audiogramSeries, SolidColorBrush brush, bool isInSitu)
        {
            if (brush == null)
            {
                return;
            }

            bool isUpdated = false;
            audiogramSeries?.ForEach(s =>
            {
                if (s != null && isInSitu == IsInSituSeries(s))
                {
                    s.UpdateBrush(brush);
                    isUpdated |= s.Points.Any();
                }
            });

            if (isUpdated)
            {
                PlotModel?.Refresh(false);
            }
        }
    }
}
