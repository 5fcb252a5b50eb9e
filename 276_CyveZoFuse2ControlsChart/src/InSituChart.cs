/*
 * Draws an audiogram chart for in-situ measurements, limits where new points may be placed, and
 * keeps a crosshair aligned with a bound point. BuildChartSeries creates the in-situ, standard and
 * range series. InitializeChart and InitializePlotModel then connect the plot model's callbacks to
 * this class's handlers. When a point is added to an in-situ AC or UCL series, OnPreviewAddPoint
 * checks it against the maximum and noise-floor range series, which GetCurveSeriesFromPlotModel
 * finds through the range ID constants. Crosshair moves are queued on the dispatcher whenever
 * layout, the axis transform or CrossPoint changes, and a mouse click publishes the clicked data
 * point through ContextPoint.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using CyveZo.Fuse2.Controls.Chart.Series;
using CyveZo.Fuse2.Controls.Chart.Support;
using CyveZo.XPlatform.Curves;
using OxyPlot;
using OxyPlot.Series;
using System.Collections.ObjectModel;

namespace CyveZo.Fuse2.Controls.Chart
{
    public class InSituChart : CounselingChart
    {
		/// <summary>
		/// These range IDs link the RangeSeries built in BuildChartSeries to the ordinal-comparison
		/// lookups in GetCurveSeriesFromPlotModel, so a changed ID must match in both places or the
		/// lookup yields null.
		/// </summary>
		private const string INSITU_MPO = "InsituMPO";
		private const string INSITU_NOISE_FLOOR = "InsituNoiseFloor";
		private const string INSITU_EXTENDED_RANGE = "InsituExtendedRange";

		public static readonly DependencyProperty ContextPointProperty = DependencyProperty.Register("ContextPoint", typeof(IPoint), typeof(InSituChart));
		public static readonly DependencyProperty CrossPointProperty = DependencyProperty.Register("CrossPoint", typeof(IPoint), typeof(InSituChart));
		public static readonly DependencyProperty CrossHairBrushProperty = DependencyProperty.Register("CrossHairBrush", typeof(SolidColorBrush), typeof(InSituChart), new PropertyMetadata(new SolidColorBrush(Color.FromRgb(0x00, 0x99, 0x33))));
		public static readonly DependencyProperty CrossHairTooltipProperty = DependencyProperty.Register("CrossHairTooltip", typeof(String), typeof(InSituChart), new PropertyMetadata("Set property called CrossHairTooltip"));
		/// <summary>
		/// Because the default is a reference type, WPF gives this one collection to every chart
		/// that does not set the property itself, so changing it changes the allowed set for all of
		/// them.
		/// </summary>
		public static readonly DependencyProperty AllowedFrequenciesProperty =
			DependencyProperty.Register("AllowedFrequencies", typeof(ObservableCollection<short>), typeof(InSituChart),
				new PropertyMetadata(new ObservableCollection<short> { 125, 250, 500, 750, 1000, 1500, 2000, 3000, 4000, 6000, 8000 }));
		public static readonly DependencyProperty InsituMPOBrushProperty = DependencyProperty.Register("InsituMPOBrush", typeof(SolidColorBrush), typeof(InSituChart), new PropertyMetadata(new SolidColorBrush(Color.FromArgb(200, 217, 217, 217))));
		public static readonly DependencyProperty InsituNoiseFloorBrushProperty = DependencyProperty.Register("InsituNoiseFloorBrush", typeof(SolidColorBrush), typeof(InSituChart), new PropertyMetadata(new SolidColorBrush(Color.FromArgb(200, 217, 217, 217))));
		public static readonly DependencyProperty InsituExtendedRangeBrushProperty = DependencyProperty.Register("InsituExtendedRangeBrush", typeof(SolidColorBrush), typeof(InSituChart), new PropertyMetadata(new SolidColorBrush(Color.FromArgb(200, 242, 242, 242))));
		public static readonly DependencyProperty InsituMPOTooltipTextProperty = DependencyProperty.Register("InsituMPOTooltipText", typeof(String), typeof(InSituChart), new PropertyMetadata("Set property called InsituMPOTooltipText"));
		public static readonly DependencyProperty InsituNoiseFloorTooltipTextProperty = DependencyProperty.Register("InsituNoiseFloorTooltipText", typeof(String), typeof(InSituChart), new PropertyMetadata("Set property called InsituNoiseFloorTooltipText"));
		public static readonly DependencyProperty ExtendedRegionTooltipTextProperty = DependencyProperty.Register("ExtendedRegionTooltipText", typeof(String), typeof(InSituChart), new PropertyMetadata("Set property called ExtendedRegionTooltipText"));
		public static readonly DependencyProperty InSituACToolTipProperty = DependencyProperty.Register("InSituACToolTip", typeof(String), typeof(InSituChart), new PropertyMetadata("Set property called InSituACToolTipProperty"));
		/// <summary>
		/// Assigned in InitializeChart and null before that or when no AC_insitu series exists,
		/// which is why every use of it is null-guarded.
		/// </summary>
		private AudiogramSeries _InsituSeries;

		public IPoint ContextPoint
		{
			get { return (IPoint)GetValue(ContextPointProperty); }
			set { SetValue(ContextPointProperty, value); }
		}

		public IPoint CrossPoint
		{
			get { return (IPoint)GetValue(CrossPointProperty); }
			set { SetValue(CrossPointProperty, value); }
		}

		public SolidColorBrush CrossHairBrush
		{
			get { return (SolidColorBrush)GetValue(CrossHairBrushProperty); }
			set { SetValue(CrossHairBrushProperty, value); }
		}

		public string CrossHairTooltip
		{
			get { return (string)GetValue(CrossHairTooltipProperty); }
			set { SetValue(CrossHairTooltipProperty, value); }
		}

		public ObservableCollection<short> AllowedFrequencies
		{
			get { return (ObservableCollection<short>)GetValue(AllowedFrequenciesProperty); }
			set { SetValue(AllowedFrequenciesProperty, value); }
		}

		public SolidColorBrush InsituMPOBrush
		{
			get { return (SolidColorBrush)GetValue(InsituMPOBrushProperty); }
			set { SetValue(InsituMPOBrushProperty, value); }
		}

		public SolidColorBrush InsituNoiseFloorBrush
		{
			get { return (SolidColorBrush)GetValue(InsituNoiseFloorBrushProperty); }
			set { SetValue(InsituNoiseFloorBrushProperty, value); }
		}

		public SolidColorBrush InsituExtendedRangeBrush
		{
			get { return (SolidColorBrush)GetValue(InsituExtendedRangeBrushProperty); }
			set { SetValue(InsituExtendedRangeBrushProperty, value); }
		}

		public string InsituMPOTooltipText
		{
			get { return (string)GetValue(InsituMPOTooltipTextProperty); }
			set { SetValue(InsituMPOTooltipTextProperty, value); }
		}

		public string InsituNoiseFloorTooltipText
		{
			get { return (string)GetValue(InsituNoiseFloorTooltipTextProperty); }
			set { SetValue(InsituNoiseFloorTooltipTextProperty, value); }
		}

		public string ExtendedRegionTooltipText
		{
			get { return (string)GetValue(ExtendedRegionTooltipTextProperty); }
			set { SetValue(ExtendedRegionTooltipTextProperty, value); }
		}

		public string InSituACToolTip
		{
			get { return (string)GetValue(InSituACToolTipProperty); }
			set { SetValue(InSituACToolTipProperty, value); }
		}

		public InSituChart()
		{

		}

		/// <summary>
		/// The IsChartInitialized check makes the setup run once; the series lookup after
		/// base.InitializeChart reads ChartSeries, so that list must already be filled.
		/// </summary>
		internal override void InitializeChart()
		{
			if (IsChartInitialized == false)
			{
				base.InitializeChart();

				// The "== true" comparison counts null entries and mismatching curve types as no
				// match, so the result is the first AC_insitu AudiogramSeries or null.
				_InsituSeries = ChartSeries?.OfType<AudiogramSeries>().FirstOrDefault(x => x?.CurveType.Equals(AudiogramCurveType.AC_insitu) == true);

				// Any axis transform change moves the crosshair again, because its screen position
				// depends on the transform.
				XAxis.TranformChangedAction = () => ResetCrosshairs();

				if (_InsituSeries != null)
				{
					// The in-situ series asks the chart for each point's masking mode, which is
					// read from the matching AudiogramPoint of the in-situ curve.
					_InsituSeries.GetMaskingForSeriesPoint = (point) =>
					{
						return GetMaskingModeForSeriesPoint(point);
					};
				}

				SetInsituACToolTip();
			}
		}

		internal override void InitializePlotModel()
		{
			base.InitializePlotModel();
			// Only points whose X, truncated to short, is in AllowedFrequencies can be plotted;
			// clicks become ContextPoint updates, and right-click and mouse-move handling are
			// switched off.
			PlotModel.CanPlotPoint = point => IsValidInsituPoint(point);
			PlotModel.MouseDownAction = (point) => OnPlotModelMouseDown(point);
			PlotModel.RightClickAction = null;
			PlotModel.MouseMoveAction = null;
			PlotModel.PreviewAddPoint = OnPreviewAddPoint;
		}

		/// <summary>
		/// Returns dp to accept the point or null to reject it. Only AC_insitu and UCL_insitu
		/// series are limited; all other series, and cases where either limit curve is missing or
		/// empty, accept dp unchanged.
		/// </summary>
		private DataPoint? OnPreviewAddPoint(LineSeries series, DataPoint dp)
		{
			if (!(series is AudiogramSeries audiogramSeries))
			{
				return dp;
			}
			if (audiogramSeries.CurveType == AudiogramCurveType.AC_insitu || audiogramSeries.CurveType == AudiogramCurveType.UCL_insitu)
			{
				var maxMPOCurve = GetCurveSeriesFromPlotModel(Curves?.FirstOrDefault(x => x is DomainCurve domainCurve && domainCurve.CurveType.Equals(XPlatform.Curves.CurveType.MaximumToneAmplitude)));
				var minFloorCurve = GetCurveSeriesFromPlotModel(Curves?.FirstOrDefault(x => x is DomainCurve domainCurve && domainCurve.CurveType.Equals(XPlatform.Curves.CurveType.MinimumToneAmplitude)));
				// Both limit series must exist and have points; otherwise control falls through to
				// the final return and the point is accepted.
				if (maxMPOCurve?.Points.Count > 0 && minFloorCurve?.Points.Count > 0)
				{
					var maxMPOPoint = maxMPOCurve.Points.FirstOrDefault(x => x.X == dp.X);
					var minFlootPoint = minFloorCurve.Points.FirstOrDefault(x => x.X == dp.X);
					// FirstOrDefault on a DataPoint struct returns a default value when nothing
					// matches, so comparing X again confirms that both curves really have a point
					// at this frequency.
					if (maxMPOPoint.X == dp.X && minFlootPoint.X == dp.X)
					{
						if (dp.Y > maxMPOPoint.Y)
						{
							return null;
						}
						if (dp.Y < minFlootPoint.Y)
						{
							return null;
						}
						return dp;
					}

					// Between curve points, the limit is the first curve point to the right of
					// dp.X.
					var maxMPO = maxMPOCurve.Points.Where(x => x.X > dp.X).DefaultIfEmpty(maxMPOCurve.Points.Last()).First();
					// If dp.X lies before the first or beyond the last curve point, the nearest
					// end point of the curve is used as the limit.
					var maxMPOMinusOneY = maxMPOCurve.Points.TakeWhile(p => p.X < maxMPO.X || maxMPO.X <= dp.X).DefaultIfEmpty(maxMPO).Last();
					// The limit is the midpoint of the two neighbouring Y values. For example,
					// with MPO points (1000,100) and (2000,110) and dp.X 1500, the neighbours are
					// those two points, y1 = 5 + 100 = 105, and a dp.Y above 105 is rejected.
					var y1 = (maxMPO.Y - maxMPOMinusOneY.Y) / 2 + maxMPOMinusOneY.Y;
					if (dp.Y > y1)
					{
						return null;
					}

					// The noise floor is handled the same way, but its midpoint y2 is a lower
					// limit, so points below it are rejected.
					var maxFloor = minFloorCurve.Points.Where(x => x.X > dp.X).DefaultIfEmpty(minFloorCurve.Points.Last()).First();
					var maxFloorMinusOneY = minFloorCurve.Points.TakeWhile(p => p.X < maxFloor.X || maxFloor.X <= dp.X).DefaultIfEmpty(maxFloor).Last();
					var y2 = (maxFloor.Y - maxFloorMinusOneY.Y) / 2 + maxFloorMinusOneY.Y;
					if (dp.Y < y2)
					{
						return null;
					}
					return dp;
				}
			}
				return dp;
		}

		/// <summary>
		/// The list is rebuilt from scratch. In-situ series are added before the standard AC/UCL
		/// series, so type-based FirstOrDefault lookups reach them first.
		/// </summary>
		internal override void BuildChartSeries()
		{
			ChartSeries = new List<LineSeries>();

			ChartSeries.Add(new AirConductionSeries(InSituBrush, Direction, AudiogramCurveType.AC_insitu));
			ChartSeries.Add(new ComfortLevelSeries(InSituUCLBrush, AudiogramCurveType.UCL_insitu));
			ChartSeries.Add(new AirConductionSeries(LinearSeriesBrush, Direction, AudiogramCurveType.AirConduction));
			ChartSeries.Add(new ComfortLevelSeries(LinearSeriesBrush, AudiogramCurveType.UCL));

			// The fill directions swap when the axis is flipped, so the extended range and MPO
			// bands fill away from the noise-floor band on the screen in either orientation.
			var extendedRangeFillMode = IsAxisFlipped ? FillMode.Down : FillMode.Up;
			var noiseFloorFillMode = IsAxisFlipped ? FillMode.Up : FillMode.Down;
			ChartSeries.Add(new RangeSeries(InsituExtendedRangeBrush, INSITU_EXTENDED_RANGE, extendedRangeFillMode)
			{
				InterpolationAlgorithm = InterpolationAlgorithms.CanonicalSpline,
				ToolTip = ExtendedRegionTooltipText
			});
			// Tooltips are copied from the properties when the series are built, so later changes
			// to the tooltip properties do not reach these series through this method.
			ChartSeries.Add(new RangeSeries(InsituMPOBrush, INSITU_MPO, extendedRangeFillMode) { ToolTip = InsituMPOTooltipText });
			ChartSeries.Add(new RangeSeries(InsituNoiseFloorBrush, INSITU_NOISE_FLOOR, noiseFloorFillMode) { ToolTip = InsituNoiseFloorTooltipText });

			AddSpeechBanana();
		}

		private void SetInsituACToolTip()
		{
			if (_InsituSeries != null)
			{
				_InsituSeries.ToolTip = InSituACToolTip;
			}
		}
		/// <summary>
		/// Domain curves map to range series by curve type, audiogram curves map to the
		/// AudiogramSeries with the same type, and any other curve goes to the base lookup. A
		/// domain curve of a type not listed returns null.
		/// </summary>
		internal override LineSeries GetCurveSeriesFromPlotModel(ICurve curve)
		{
			LineSeries lineSeries = null;
			if (curve is DomainCurve domainCurve)
			{
				switch (domainCurve.CurveType)
				{
					case XPlatform.Curves.CurveType.MinimumToneAmplitude:
						lineSeries = ChartSeries?.OfType<RangeSeries>().FirstOrDefault(x => x.RangeID.Equals(INSITU_NOISE_FLOOR, StringComparison.Ordinal));
						break;
					// A curve of Unknown type is drawn on the extended-range band.
					case XPlatform.Curves.CurveType.Unknown:
						lineSeries = ChartSeries?.FirstOrDefault(x => (x as RangeSeries)?.RangeID.Equals(INSITU_EXTENDED_RANGE, StringComparison.Ordinal) == true);
						break;
					case XPlatform.Curves.CurveType.MaximumToneAmplitude:
						lineSeries = ChartSeries?.OfType<RangeSeries>().FirstOrDefault(x => x.RangeID.Equals(INSITU_MPO, StringComparison.Ordinal));
						break;
				}
			}
			else
			{
				if (curve is IAudiogramCurve audiogramCurve)
				{
					lineSeries = ChartSeries?.OfType<AudiogramSeries>().FirstOrDefault(s => s.CurveType == audiogramCurve.Type);
				}
				else
				{
					lineSeries = base.GetCurveSeriesFromPlotModel(curve);
				}
			}

			return lineSeries;
		}

		/// <summary>
		/// Only IsEnabled and the default case forward to the base class; the other handled
		/// properties are consumed here.
		/// </summary>
		protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
		{
			switch (e.Property.Name)
			{
				// Changes to the plot area geometry or to plottability move the crosshair on the
				// next dispatcher pass.
				case "PlotAreaLeft":
				case "PlotAreaTop":
				case "IsPlottable":
				case "PlotAreaWidth":
				case "PlotAreaHeight":
					ResetCrosshairs();
					break;
				case "CrossPoint":
					MoveCrossHairsToCrossPoint();
					break;
				case "IsEnabled":
					MoveCrossHairsToCrossPoint();
					base.OnPropertyChanged(e);
					break;
				case "InsituMPOTooltipText":
					SetInsituACToolTip();
					break;
				// Air-conduction visibility is handled here for the standard AirConduction curve
				// only.
				case "IsACVisible":
					HandleCurveVisibility(AudiogramCurveType.AirConduction, (bool)e.NewValue, false);
					break;
				default:
					base.OnPropertyChanged(e);
					break;
			}
		}

		protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
		{
			base.OnRenderSizeChanged(sizeInfo);
			ResetCrosshairs();
			// Re-measuring is queued on the application dispatcher instead of being run inside the
			// current size-change callback.
			Application.Current.Dispatcher.BeginInvoke(() => InvalidateMeasure());
		}

		/// <summary>
		/// After the base update, the marker elements of the in-situ AC and UCL curves are
		/// refreshed; null curves from the getters are passed as they are.
		/// </summary>
		internal override void PostUpdateAction()
		{
			base.PostUpdateAction();
			UpdateMarkerElementsForCurve(GetInsituCurve());
			UpdateMarkerElementsForCurve(GetInSituUCLCurve());
		}

		private void MoveCrossHairsToCrossPoint()
		{
			// A null CrossPoint leaves the crosshair where it is.
			if (CrossPoint != null)
			{
				MoveCrossHairsToDataPoint(new DataPoint(CrossPoint.Frequency, CrossPoint.Intensity), CrossHairTooltip);
			}
		}

		private void OnPlotModelMouseDown(OxyMouseDownEventArgs e)
		{
			// Screen coordinates are converted to data coordinates, and the X value is truncated
			// to short, so 1000.7 becomes frequency 1000; this click path does not check the
			// frequency against AllowedFrequencies.
			DataPoint point = PlotModel.GenerateNewDataPoint(e.Position.X, e.Position.Y);
			ContextPoint = new AudiogramPoint((short)point.X, point.Y);
		}

		/// <summary>
		/// The curve's model point is updated first, then the series marker, so that both show the
		/// same mode.
		/// </summary>
		private void SetMaskingModeForInsituPoint(MaskingMode maskingMode, DataPoint point)
		{
			UpdateAudiogramCurvePointMaskingMode(maskingMode, point);
			UpdateSeriesPointMaskingMode(maskingMode, point);
		}

		private void UpdateSeriesPointMaskingMode(MaskingMode maskingMode, DataPoint point)
		{
			_InsituSeries?.UpdateMarkerElementForPoint(maskingMode, point);
		}

		private void UpdateAudiogramCurvePointMaskingMode(MaskingMode maskingMode, DataPoint point)
		{
			var curve = GetInsituCurve();
			if (curve != null)
			{
				// Points are matched by frequency truncated to short; when there is no match, or
				// the match is not an AudiogramPoint, nothing changes.
				if (curve.CurvePoints.FirstOrDefault(x => x.Frequency.Equals((short)point.X)) is AudiogramPoint insituPoint)
				{
					// MaskedAndNoResponse sets both flags, Masked or NoResponse set one each, and
					// any other mode clears both.
					insituPoint.IsMasked = maskingMode.Equals(MaskingMode.Masked) || maskingMode.Equals(MaskingMode.MaskedAndNoResponse);
					insituPoint.IsNoResponse = maskingMode.Equals(MaskingMode.NoResponse) || maskingMode.Equals(MaskingMode.MaskedAndNoResponse);
				}
			}
		}

		private ICurve GetInsituCurve()
		{
			// Returns the first AudiogramCurve of type AC_insitu, or null when Curves is null or
			// has no such curve.
			return Curves?.OfType<AudiogramCurve>().FirstOrDefault(x => x.Type.Equals(AudiogramCurveType.AC_insitu));
		}

		private ICurve GetInSituUCLCurve()
		{
			return Curves?.OfType<AudiogramCurve>().FirstOrDefault(x => x.Type.Equals(AudiogramCurveType.UCL_insitu));
		}

		private void ResetCrosshairs()
		{
			// Nothing is done until the plot model and both axes exist; the move is then queued so
			// it runs after the current layout or transform update.
			if (PlotModel == null || YAxis == null || XAxis == null) return;
			Dispatcher.BeginInvoke(() => MoveCrossHairsToCrossPoint());
		}

		private bool IsValidInsituPoint(DataPoint point)
		{
			// The cast truncates, so 1000.4 counts as 1000 and passes with the default list, while
			// 1100 does not.
			return AllowedFrequencies.Contains((short)point.X);
		}

		private MaskingMode GetMaskingModeForSeriesPoint(DataPoint point)
		{
			// p is null when there is no in-situ curve or no point at this frequency, and that
			// null is passed on to GetMaskingModeForCurvePoint.
			AudiogramPoint p = (GetInsituCurve() as AudiogramCurve)?.CurvePoints.OfType<AudiogramPoint>().FirstOrDefault(x => x.Frequency.Equals((short)point.X));
			return GetMaskingModeForCurvePoint(p);
		}
    }
}
