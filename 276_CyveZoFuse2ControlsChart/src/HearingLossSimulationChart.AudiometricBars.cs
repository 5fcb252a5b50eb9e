/*
 * Draws bars and two curves on a hearing loss simulation chart from lists of frequency/intensity
 * points. Four dependency properties hold a bar brush and three point lists, and their changes
 * reach the handlers here through the chart's OnPropertyChanged switch. Bar points become one
 * RangeSeries each, rising from the Y axis's minimum visible intensity to the point's intensity.
 * Normal and patient points fill the two line series that BuildChartSeries creates.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

using OxyPlot;

using CyveZo.Fuse2.Controls.Chart.Series;
using CyveZo.Fuse2.Controls.Chart.Support;
using CyveZo.XPlatform.Curves;

namespace CyveZo.Fuse2.Controls.Chart
{
    partial class HearingLossSimulationChart
    {
        #region dependency properties

        /// <summary>
        /// Identifies the <see cref="SimulatedBarBrush"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty SimulatedBarBrushProperty = DependencyProperty.Register(
            nameof(SimulatedBarBrush),
            typeof(SolidColorBrush),
            typeof(HearingLossSimulationChart),
            new PropertyMetadata(new SolidColorBrush(Color.FromArgb(byte.MaxValue, 138, 138, 92)))); // Some yellowish shade?

        /// <summary>
        /// Identifies the <see cref="SimulationBarPoints"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty SimulationBarPointsProperty = DependencyProperty.Register(
            nameof(SimulationBarPoints),
            typeof(IList<IPoint>),
            typeof(HearingLossSimulationChart),
            new PropertyMetadata(null));

        /// <summary>
        /// Identifies the <see cref="SimulationNormalPoints"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty SimulationNormalPointsProperty = DependencyProperty.Register(
            nameof(SimulationNormalPoints),
            typeof(IList<IPoint>),
            typeof(HearingLossSimulationChart),
            new PropertyMetadata(null));

        /// <summary>
        /// Identifies the <see cref="SimulationPatientPoints"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty SimulationPatientPointsProperty = DependencyProperty.Register(
            nameof(SimulationPatientPoints),
            typeof(IList<IPoint>),
            typeof(HearingLossSimulationChart),
            new PropertyMetadata(null));

        /// <summary>
        /// Gets or sets the SimulatedBarBrush property. 
        /// </summary>
        public SolidColorBrush SimulatedBarBrush
        {
            get => (SolidColorBrush)GetValue(SimulatedBarBrushProperty);
            set => SetValue(SimulatedBarBrushProperty, value);
        }

        /// <summary>
        /// Gets or sets the SimulationBarPoints property. 
        /// </summary>
        public IList<IPoint> SimulationBarPoints
        {
            get => (IList<IPoint>)GetValue(SimulationBarPointsProperty);
            set => SetValue(SimulationBarPointsProperty, value);
        }

        /// <summary>
        /// Gets or sets the SimulationNormalPoints property. 
        /// </summary>
        public IList<IPoint> SimulationNormalPoints
        {
            get => (IList<IPoint>)GetValue(SimulationNormalPointsProperty);
            set => SetValue(SimulationNormalPointsProperty, value);
        }

        /// <summary>
        /// Gets or sets the SimulationPatientPoints property.
        /// </summary>
        public IList<IPoint> SimulationPatientPoints
        {
            get => (IList<IPoint>)GetValue(SimulationPatientPointsProperty);
            set => SetValue(SimulationPatientPointsProperty, value);
        }

        #endregion

        #region eventhandling

        /// <summary>
        /// A null brush is ignored. Otherwise each existing RangeSeries is re-initialized with the
        /// new brush. The model is refreshed only if at least one of those series holds points, so
        /// a brush change with no bars drawn causes no redraw; bars added later read
        /// SimulatedBarBrush directly.
        /// </summary>
        private void HandleSimulatedBarBrushChanged(SolidColorBrush brush)
        {
            if (brush == null) return;

            var isUpdated = false;
            
            // ToList is needed because ForEach is a List method. isUpdated is captured by the
            // lambda and ORed across all series.
            PlotModel?.Series?
                .OfType<RangeSeries>().ToList()
                .ForEach(s =>
                {
                    s.Initialize(brush);
                    isUpdated |= s.Points.Any();
                });

            if (isUpdated)
            {
                this.PlotModel?.Refresh();
            }
        }

        /// <summary>
        /// A null series, as the fields are until BuildChartSeries assigns them, leads to no change
        /// and no refresh. A null points list leaves the series cleared. Each point maps Frequency
        /// to X and Intensity to Y, in list order.
        /// </summary>
        private void ReplacePoints(OxyPlot.Series.LineSeries series, IEnumerable<IPoint> points)
        {
            if (series != null)
            {
                ClearSeries(series);

                if (points != null)
                {
                    foreach (var p in points)
                    {
                        series.Points.Add(new DataPoint(p.Frequency, p.Intensity));
                    }
                }

                this.PlotModel?.Refresh();
            }
        }

        /// <summary>
        /// Every change rebuilds all bars: existing RangeSeries are removed first, then one bar is
        /// added per point. A null list therefore leaves no bars, and the refresh still runs.
        /// </summary>
        private void HandleSimulationBarPointsChanged(IEnumerable<IPoint> points)
        {
            ClearBarRanges();

            points?
                .ToList()
                .ForEach(p => AddBarRangeForPoint(p));

            PlotModel?.Refresh();
        }

        private void HandleSimulationNormalPointsChanged(IEnumerable<IPoint> points)
        {
            ReplacePoints(_SimulationNormalSeries, points);
        }

        private void HandleSimulationPatientPointsChanged(IEnumerable<IPoint> points)
        {
            ReplacePoints(_SimulationPatientSeries, points);
        }

        #endregion

        #region helpers

        /// <summary>
        /// Removes every RangeSeries in the model, not only those added from bar points. ToList
        /// snapshots the filtered sequence so that removing from Series does not alter the
        /// collection while it is being enumerated.
        /// </summary>
        private void ClearBarRanges()
        {
            PlotModel?.Series?.OfType<RangeSeries>()?.ToList()?
                .ForEach(r => PlotModel.Series.Remove(r));
        }

        /// <summary>
        /// A bar is a RangeSeries whose lower edge (Points) lies at the minimum visible intensity
        /// and whose upper edge (Points2) lies at the point's intensity, between two X values
        /// around the frequency. Its title is the frequency as text, and nothing is added without a
        /// plot model.
        /// </summary>
        private void AddBarRangeForPoint(IPoint point)
        {
            var plotModel = this.PlotModel;
            if (plotModel == null) return;

            var range = new RangeSeries(SimulatedBarBrush, point.Frequency.ToString());
            // The half-width is 25 below 1000 and 60 from 1000 up: a point at 500 spans 475 to
            // 525, and one at 2000 spans 1940 to 2060.
            var delta = point.Frequency < 1000 ? 25 : 60;
            var bottom = plotModel.YAxis.MinViewIntensity;
            var top = point.Intensity;

            var left = point.Frequency - delta;
            var right = point.Frequency + delta;

            range.Points.Add(new DataPoint(left, bottom));
            range.Points.Add(new DataPoint(right, bottom));
            
            range.Points2.Add(new DataPoint(left, top));
            range.Points2.Add(new DataPoint(right, top));

            PlotModel.Series.Add(range);
        }

        #endregion
    }
}
