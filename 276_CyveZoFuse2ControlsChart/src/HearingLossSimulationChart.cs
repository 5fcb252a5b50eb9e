/*
 * Sets up the hearing loss simulation chart: a plot model with a 125 to 8000 frequency X axis and
 * a 0 to 120 decibel Y axis, plus two line series for the normal and patient simulation curves. A
 * switch in OnPropertyChanged sends each dependency property change, by property name, to its
 * handler in this partial class.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

using OxyPlot.Axes;
using OxyPlot.Legends;

using CyveZo.Fuse2.Controls.Chart.Series;
using CyveZo.Fuse2.Controls.Chart.Support;
using CyveZo.XPlatform.Curves;

namespace CyveZo.Fuse2.Controls.Chart
{
    /// <summary />
    public partial class HearingLossSimulationChart : Chart
    {
        #region data members and properties

        /// <summary>
        /// Both series fields stay null until BuildChartSeries runs, and ReplacePoints does nothing
        /// for a null series.
        /// </summary>
        private PlainLineSeries _SimulationNormalSeries;

        private PlainLineSeries _SimulationPatientSeries;

        #endregion

        #region construction and initialization

        /// <summary />
        public HearingLossSimulationChart() { }

        #endregion

        #region protected and private methods

        /// <summary>
        /// Both curves use LinearSeriesBrush, so they differ only by width: the normal curve is
        /// drawn with thickness 1 and the patient curve with thickness 3. They are appended to
        /// Series in that order.
        /// </summary>
        internal override void BuildChartSeries()
        {
            _SimulationNormalSeries = new PlainLineSeries(LinearSeriesBrush, "SimulationNormalCurve") { StrokeThickness = 1 };
            _SimulationPatientSeries = new PlainLineSeries(LinearSeriesBrush, "SimulationPatientCurve") { StrokeThickness = 3 };

            PlotModel.Series.Add(_SimulationNormalSeries);
            PlotModel.Series.Add(_SimulationPatientSeries);
        }

        #endregion

        #region private methods

        /// <summary>
        /// Returns null for every curve, so no curve is matched to any series of this chart.
        /// </summary>
        internal override OxyPlot.Series.LineSeries GetCurveSeriesFromPlotModel(ICurve curve)
        {
            return null;
        }

        /// <summary />
        internal override void InitializePlotModel()
        {
            PlotModel = new ChartPlotModel(this.IsPlottable);

            #region X-axis

            PlotModel.Axes.Add(new FrequencyAxis(125, 8000, false, this.FrequencyText, this.SolidColorBrushToOxyColor(this.XAxisForeground)));

            #endregion X-axis

            #region Y-axis

            // The decibel bounds are set before the axis is built, so the DecibelAxis is created
            // with the 0 to 120 range.
            MinimumDecibel = 0;
            MaximumDecibel = 120;
            
            PlotModel.Axes.Add(new Support.DecibelAxis(IsAxisFlipped, MinimumDecibel, MaximumDecibel, this.DecibleText, this.SolidColorBrushToOxyColor(YAxisForeground), AxisTitlePosition));

            #endregion
        }

        #endregion

        #region protected methods

        /// <summary>
        /// Handles changes of the chart's dependency properties.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            // Matched property names are handled here and not passed on. Any other property goes
            // to base.OnPropertyChanged.
            switch (e.Property.Name)
            {
                case nameof(LinearSeriesBrush):
                    // A brush change recolors the PlainLineSeries, such as the two simulation
                    // curves. Bars take SimulatedBarBrush instead.
                    HandleSeriesBrushChanged(
                        PlotModel?.Series?.OfType<PlainLineSeries>(),
                        e.NewValue as SolidColorBrush);
                    break;

                case nameof(SimulatedBarBrush):
                    HandleSimulatedBarBrushChanged(e.NewValue as SolidColorBrush);
                    break;

                case nameof(SimulationBarPoints):
                    // Any IList<IPoint> is taken; only a null value clears the bars or curve.
                    HandleSimulationBarPointsChanged(e.NewValue as IEnumerable<IPoint>);
                    break;

                case nameof(SimulationNormalPoints):
                    HandleSimulationNormalPointsChanged(e.NewValue as IEnumerable<IPoint>);
                    break;

                case nameof(SimulationPatientPoints):
                    HandleSimulationPatientPointsChanged(e.NewValue as IEnumerable<IPoint>);
                    break;

                default:
                    base.OnPropertyChanged(e);
                    break;
            }
        }

        #endregion
    }
}
