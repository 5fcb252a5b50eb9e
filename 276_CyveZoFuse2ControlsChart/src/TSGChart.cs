using CyveZo.Fuse2.Controls.Chart.Series;
using CyveZo.Fuse2.Controls.Chart.Support;
using CyveZo.XPlatform.Curves;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace CyveZo.Fuse2.Controls.Chart {
	public class TSGChart : global::CyveZo.Fuse2.Controls.Chart.Chart {

		#region Constants

		private const string TSG_HL = "TSG_HL";
		private const string TSG_DBSPL = "TSG_DBSPL";
		private const int DBSPL_MINIMUM = 0;
		private const int DBSPL_MAXIMUM = 160;
		private const int DBHL_MINIMUM = -10;
		private const int DBHL_MAXIMUM = 130;

		#endregion

		#region Fields

		private DecibelAxis _DbSPLAxis;
		private DecibelAxis _DbHLAxis;

		/// <summary>
		/// Both range IDs, so a brush change recolours the dB HL and dB SPL regions together.
		/// </summary>
		private static readonly List<string> TSG_RANGES = new List<string> { TSG_HL, TSG_DBSPL };

		#endregion

		#region Properties

		public bool IsDbSPL {
			get { return (bool)GetValue(IsDbSPLProperty); }
			set { SetValue(IsDbSPLProperty, value); }
		}

		public Direction SeriesDirection {
			get { return (Direction)GetValue(SeriesDirectionProperty); }
			set { SetValue(SeriesDirectionProperty, value); }
		}

		public SolidColorBrush TSGRegionBrush {
			get { return (SolidColorBrush)GetValue(TSGRegionBrushProperty); }
			set { SetValue(TSGRegionBrushProperty, value); }
		}

		#endregion

		#region Public routines

		#endregion

		#region internal methods

		/// <summary>
		/// Creates the chart series on the chart.
		/// This method is called after initializing the plot and setting the properties for the chart.
		/// </summary>
		internal override void BuildChartSeries() {
			// The two RangeSeries share a brush and fill mode and differ only by RangeID.
			// ToggleDBAxis and GetCurveSeriesFromPlotModel look them up by that ID, so the IDs
			// must stay distinct.
			ChartSeries = new List<OxyPlot.Series.LineSeries>() {
				new AirConductionSeries(LinearSeriesBrush, SeriesDirection, AudiogramCurveType.AirConduction),
				new RangeSeries(TSGRegionBrush, TSG_HL, FillMode.Down, LinearSeriesBrush) {
					InterpolationAlgorithm = OxyPlot.InterpolationAlgorithms.CanonicalSpline,
					IsVisible = !IsDbSPL
				},
				new RangeSeries(TSGRegionBrush, TSG_DBSPL, FillMode.Down, LinearSeriesBrush) {
					InterpolationAlgorithm = OxyPlot.InterpolationAlgorithms.CanonicalSpline,
					IsVisible = IsDbSPL
				}
			};
		}

		/// <summary>
		/// Gets the first curve series matching the spectified curve ICurve type.
		/// </summary>
		/// <param name="curve">The specified curve.</param>
		/// <returns></returns>
		internal override OxyPlot.Series.LineSeries GetCurveSeriesFromPlotModel(ICurve curve) {
			OxyPlot.Series.LineSeries result = null;

			if (curve is DomainCurve) {
				//TSG uses the same domain curve types, so we must use the flag to target the right one. One is for DBSPL and the other is for DBHL.
				string rangeID = IsDbSPL ? TSG_DBSPL : TSG_HL;
				// Both range series come from the same domain curve type, so IsDbSPL picks the
				// series whose RangeID matches the axis now shown. If no such series exists, null
				// is returned.
				result = PlotModel.Series?.OfType<RangeSeries>().FirstOrDefault(x => x.RangeID == rangeID);
			} else if (curve is AudiogramCurve) {
				result = PlotModel.Series.OfType<AirConductionSeries>().FirstOrDefault();
			}

			return result;
		}

		/// <summary>
		/// Initializes the plot model object.
		/// </summary>
		internal override void InitializePlotModel() {
			PlotModel = new ChartPlotModel(IsPlottable, null);

			PlotModel.Axes.Add(new FrequencyAxis(0, 8000, false, FrequencyText, SolidColorBrushToOxyColor(XAxisForeground), null, null, Support.AxisTitlePosition.Middle));

			// The starting limits follow IsDbSPL: 0 to 160 for dB SPL, -10 to 130 for dB HL.
			MinimumDecibel = GetDecibelAxisMinimum(IsDbSPL);
			MaximumDecibel = GetDecibelAxisMaximum(IsDbSPL);
			DecibleAxisStepSize = 10;

			// Both axes are built once and kept in fields so that ToggleDBAxis can swap them in
			// and out without rebuilding them.
			_DbSPLAxis = new DecibelAxis(true, DBSPL_MINIMUM, DBSPL_MAXIMUM, DecibleText, SolidColorBrushToOxyColor(YAxisForeground), AxisTitlePosition, DecibleAxisStepSize);
			_DbHLAxis = new DecibelAxis(false, DBHL_MINIMUM, DBHL_MAXIMUM, DecibleText, SolidColorBrushToOxyColor(YAxisForeground), AxisTitlePosition, 10);

			// Only one decibel axis is in the model at a time. ChartPlotModel.YAxis returns the
			// first DecibelAxis, so two at once would make the lookup ambiguous.
			PlotModel.Axes.Add(IsDbSPL ? _DbSPLAxis : _DbHLAxis);
		}

		#endregion

		#region Ovewridable methods

		/// <summary>
		/// Pseudo override method. Occurs when any of the dependency properties get changed.
		/// </summary>
		/// <param name="e"></param>
		protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e) {
			switch (e.Property.Name) {
				case nameof(IsDbSPL):
					// The axis swap and the visibility of the range series are handled together in
					// ToggleDBAxis.
					ToggleDBAxis((bool)e.NewValue);
					break;
				case nameof(DecibleText):
					// Empty or blank titles are ignored, and only the axis now shown gets the new
					// title. The hidden axis keeps its old title until it is set again.
					if (e.NewValue is string text && !string.IsNullOrWhiteSpace(text)) {
						if (IsDbSPL) {
							if (_DbSPLAxis != null) {
								_DbSPLAxis.Title = text.ToString();
							}
						} else if (_DbHLAxis != null) {
							_DbHLAxis.Title = text.ToString();
						}
					}
					break;

				case nameof(LinearSeriesBrush):
					var acSeries = ChartSeries?.OfType<AirConductionSeries>();
					HandleSeriesBrushChanged(acSeries, e.NewValue as SolidColorBrush);
					break;
				// Both range series are recoloured, whichever one is visible.
				case nameof(TSGRegionBrush): {
					HandleRangesBrushChanged(TSG_RANGES, e.NewValue as SolidColorBrush, null);
				}
				break;
				// Properties not handled here fall through to the base chart.
				default:
					base.OnPropertyChanged(e);
					break;
			}
		}

		#endregion

		#region Methods

		/// <summary>
		/// Turns the Decibel axis on or off depending on the flag.
		/// </summary>
		/// <param name="isDbSPL">if set to <c>true</c>, the dB SPL axis is shown.</param>
		private void ToggleDBAxis(bool isDbSPL) {
			// The property can change before InitializePlotModel has run. In that case there are
			// no axes to swap yet.
			if (PlotModel == null) {
				return;
			}

			// The old axis is removed before the new one is added, so the model never holds both
			// decibel axes.
			if (isDbSPL) {
				PlotModel.Axes.Remove(_DbHLAxis);
				PlotModel.Axes.Add(_DbSPLAxis);
			} else {
				PlotModel.Axes.Remove(_DbSPLAxis);
				PlotModel.Axes.Add(_DbHLAxis);
			}

			//Change TSG Series visibility
			RangeSeries hlRange = PlotModel.Series?
				.OfType<RangeSeries>()
				.FirstOrDefault(x => x.RangeID == TSG_HL);

			// Exactly one range series is visible: the dB HL region when dB HL is shown, the dB
			// SPL region otherwise.
			if (hlRange != null) {
				hlRange.IsVisible = !isDbSPL;
			}

			RangeSeries dbsplRange = PlotModel.Series?
				.OfType<RangeSeries>()
				.FirstOrDefault(x => x.RangeID == TSG_DBSPL);

			if (dbsplRange != null) {
				dbsplRange.IsVisible = isDbSPL;
			}

			// Passing true lets the updated action run after the debounced redraw.
			PlotModel.Refresh(true);
		}

		private int GetDecibelAxisMinimum(bool isDbSPL) {
			return isDbSPL ? DBSPL_MINIMUM : DBHL_MINIMUM;
		}

		private int GetDecibelAxisMaximum(bool isDbSPL) {
			return isDbSPL ? DBSPL_MAXIMUM : DBHL_MAXIMUM;
		}

		#endregion

		#region DependencyProperties

		/// <summary>
		/// The default of true means the chart starts on the dB SPL scale.
		/// </summary>
		public static readonly new DependencyProperty IsDbSPLProperty = DependencyProperty.Register(
			nameof(IsDbSPL),
			typeof(bool),
			typeof(TSGChart),
			new PropertyMetadata(true));

		public static readonly new DependencyProperty SeriesDirectionProperty = DependencyProperty.Register(
			nameof(SeriesDirection),
			typeof(Direction),
			typeof(TSGChart));

		public static readonly DependencyProperty TSGRegionBrushProperty = DependencyProperty.Register(
			nameof(TSGRegionBrush),
			typeof(SolidColorBrush),
			typeof(TSGChart),
			new PropertyMetadata(new SolidColorBrush(Colors.Gray)));

		#endregion
	}
}
