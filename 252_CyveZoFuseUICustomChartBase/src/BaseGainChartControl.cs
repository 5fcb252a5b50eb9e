using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Globalization;

namespace CyveZo.Fuse.UI.CustomChartBase
{

	public abstract class BaseGainChartControl : UserControl
	{
		#region Constructor and Dependency Property definitions

		#region Private Fields
		/// <summary>
		/// These static lists are shared as default values by every instance. Mutating a control's
		/// default XAxisFrequencies in place changes it for all charts, and it does not raise a
		/// property change.
		/// </summary>
		private static List<int> _frequencies =
			new List<int> { 125, 250, 500, 750, 1000, 1500, 2000, 3000, 4000, 6000, 8000, 10000 };


		private static List<int> _dashedFrequencies = new List<int> { 750, 1500, 3000, 6000, 10000 };
		private static List<int> _dbSPLs = new List<int> { 10, 20, 30, 40, 50, 60, 70, 80, 90, 100 };
		private static List<int> _dasheddbSPLs = new List<int> { 10, 30, 50, 70, 90 };

		#endregion Private Fields

		#region Dependency Properties

		/// <summary>
		/// Dependency Property for the Background Color Brush of the chart.
		/// </summary>
		/// <remarks>[Ignore</remarks>
		public static readonly DependencyProperty ChartBackgroundProperty = DependencyProperty.Register("ChartBackground", typeof(Brush),
			typeof(BaseGainChartControl),
			new FrameworkPropertyMetadata(Brushes.Transparent, OnDependencyPropertyChanged));

		/// <summary>
		/// Dependency Property for the Border Color Brush of the chart.
		/// </summary>
		/// <remarks>[Ignore</remarks>
		public static readonly DependencyProperty ChartBorderColorProperty = DependencyProperty.Register("ChartBorderColor", typeof(Brush),
			typeof(BaseGainChartControl),
			new FrameworkPropertyMetadata(Brushes.Red, OnDependencyPropertyChanged));

		/// <summary>
		/// Dependency Property for the Border Thickness of the chart.
		/// </summary>
		/// <remarks>[Ignore</remarks>
		public static readonly DependencyProperty ChartBorderThicknessProperty = DependencyProperty.Register("ChartBorderThickness", typeof(double),
			typeof(BaseGainChartControl),
			new FrameworkPropertyMetadata(0.5, OnDependencyPropertyChanged));

		/// <summary>
		/// Dependency Property for the Grid Lines Color Brush of the chart.
		/// </summary>
		/// <remarks>[Ignore</remarks>
		public static readonly DependencyProperty ChartLinesColorProperty = DependencyProperty.Register("ChartLinesColor", typeof(Brush),
			typeof(BaseGainChartControl),
			new FrameworkPropertyMetadata(Brushes.LightGray, OnDependencyPropertyChanged));

		/// <summary>
		/// Dependency Property for the Grid Lines Thickness of the chart.
		/// </summary>
		/// <remarks>[Ignore</remarks>
		public static readonly DependencyProperty ChartLinesThicknessProperty = DependencyProperty.Register("ChartLinesThickness", typeof(double),
			typeof(BaseGainChartControl),
			new FrameworkPropertyMetadata(0.75, OnDependencyPropertyChanged));

		/// <summary>
		/// Dependency Property for the Left Column Margin controls the width of the Chart left inner margin.
		/// </summary>
		/// <remarks>[Ignore</remarks>
		public static readonly DependencyProperty ChartLeftColumnMarginProperty = DependencyProperty.Register("ChartLeftColumnMargin", typeof(GridLength),
			typeof(BaseGainChartControl),
			new FrameworkPropertyMetadata(new GridLength(1, GridUnitType.Star), OnDependencyPropertyChanged));

		/// <summary>
		/// Dependency Property for the Right Column Margin controls the width of the Chart right inner margin.
		/// </summary>
		/// <remarks>[Ignore</remarks>
		public static readonly DependencyProperty ChartRightColumnMarginProperty = DependencyProperty.Register("ChartRightColumnMargin", typeof(GridLength),
			typeof(BaseGainChartControl),
			new FrameworkPropertyMetadata(new GridLength(1, GridUnitType.Star), OnDependencyPropertyChanged));

		/// <summary>
		/// Dependency Property for the Up Row Margin controls the height of the Chart top inner margin.
		/// 	</summary>
		/// <remarks>[Ignore</remarks>
		public static readonly DependencyProperty ChartUpRowMarginProperty = DependencyProperty.Register("ChartUpRowMargin", typeof(GridLength),
			typeof(BaseGainChartControl),
			new FrameworkPropertyMetadata(new GridLength(2, GridUnitType.Star), OnDependencyPropertyChanged));

		/// <summary>
		/// Dependency Property for the Down Row Margin controls the height of the Chart bottom inner margin.
		/// 	</summary>
		public static readonly DependencyProperty ChartDownRowMarginProperty = DependencyProperty.Register("ChartDownRowMargin", typeof(GridLength),
			typeof(BaseGainChartControl),
			new FrameworkPropertyMetadata(new GridLength(2, GridUnitType.Star), OnDependencyPropertyChanged));

		/// <summary>
		/// Dependency Property for displaying
		/// /// the X axis and Y axis ticks. /// </summary>
		/// <value>
		/// <c>true</c> if [display xy axis ticks]; otherwise, <c>false</c>.
		/// </value>
		///<remarks></remarks>
		public static readonly DependencyProperty DisplayXYAxisTicksProperty = DependencyProperty.Register("DisplayXYAxisTicks", typeof(bool),
			typeof(BaseGainChartControl),
			new FrameworkPropertyMetadata(true, OnDependencyPropertyChanged));

		/// <summary>
		/// Dependency Property for displaying
		/// /// the X axis and Y axis lablels. /// </summary>
		/// <value>
		/// <c>true</c> if [display xy axis labels]; otherwise, <c>false</c>.
		/// </value>
		///<remarks></remarks>
		public static readonly DependencyProperty DisplayXYAxisLabelsProperty = DependencyProperty.Register("DisplayXYAxisLabels", typeof(bool),
			typeof(BaseGainChartControl),
			new FrameworkPropertyMetadata(true, OnDependencyPropertyChanged));

		/// <summary>
		/// Dependency Property for displaying
		/// /// the Unit of Measure Labels. /// </summary>
		/// <value>
		/// <c>true</c> if [Unit of Measure Labels]; otherwise, <c>false</c>.
		/// </value>
		///<remarks></remarks>
		public static readonly DependencyProperty DisplayUnitOfMeasureLabelsProperty = DependencyProperty.Register("DisplayUnitOfMeasureLabels", typeof(bool),
			typeof(BaseGainChartControl),
			new FrameworkPropertyMetadata(true, OnDependencyPropertyChanged));

		/// <summary>
		/// Dependency Property for displaying
		/// /// the grid lines. /// </summary>
		public static readonly DependencyProperty DisplayGridLinesProperty = DependencyProperty.Register("DisplayGridLines", typeof(bool),
			typeof(BaseGainChartControl),
			new FrameworkPropertyMetadata(true, OnDependencyPropertyChanged));

		public static readonly DependencyProperty DisplayHighlightedFrequenciesProperty = DependencyProperty.Register("DisplayHighlightedFrequencies", typeof(bool),
			typeof(BaseGainChartControl),
			new FrameworkPropertyMetadata(true, OnDependencyPropertyChanged));

		/// <summary>
		/// Dependency Property for Highlighted Frequencies rectangles fill color.
		/// </summary>
		public static readonly DependencyProperty HighlightedFrequenciesFillProperty = DependencyProperty.Register("HighlightedFrequenciesFill", typeof(Brush),
			typeof(BaseGainChartControl),
			new FrameworkPropertyMetadata(Brushes.Orange, OnDependencyPropertyChanged));

		/// <summary>
		/// Dependency Property for Highlighted Frequencies rectangles opacity value.
		/// </summary>
		public static readonly DependencyProperty HighlightedFrequenciesOpacityProperty = DependencyProperty.Register("HighlightedFrequenciesOpacity", typeof(double),
			typeof(BaseGainChartControl),
			new FrameworkPropertyMetadata(0.2, OnDependencyPropertyChanged));

		/// <summary>
		/// Dependency Property for event duration (first occurence).
		/// </summary>
		public static readonly DependencyProperty HighlightedFrequenciesDurationProperty = DependencyProperty.Register("HighlightedFrequenciesDuration", typeof(int),
			typeof(BaseGainChartControl),
			new FrameworkPropertyMetadata(3, OnDependencyPropertyChanged));

		/// <summary>
		/// Dependency Property for highlightedFrequencies.
		/// </summary>
		public static readonly DependencyProperty HighlightedFrequenciesProperty = DependencyProperty.Register("HighlightedFrequencies", typeof(IEnumerable<double>),
			typeof(BaseGainChartControl),
			new FrameworkPropertyMetadata(new List<double>(), OnDependencyPropertyChanged));

		/// <summary>
		/// Dependency Property for XAxisLabelSide.
		/// </summary>
		/// <value>The XAxisLabelSide.</value>
		/// <remarks></remarks>
		public static readonly DependencyProperty XAxisLabelSideProperty = DependencyProperty.Register("XAxisLabelSide", typeof(XAxisDisplay),
			typeof(BaseGainChartControl),
			new FrameworkPropertyMetadata(XAxisDisplay.Top, OnDependencyPropertyChanged));

		/// <summary>
		/// Dependency Property for XAxisLabel.
		/// /// </summary>
		/// <value>The XAxisLabel.</value>
		/// <remarks></remarks>
		public static readonly DependencyProperty XAxisLabelProperty = DependencyProperty.Register("XAxisLabel", typeof(string),
			typeof(BaseGainChartControl),
			new FrameworkPropertyMetadata(string.Empty, OnDependencyPropertyChanged));

		/// <summary>
		/// Dependency Property for XAxisUnitOfMeasureLabelProperty.
		/// /// </summary>
		/// <value>The XAxisUnitOfMeasureLabelProperty.</value>
		/// <remarks></remarks>
		public static readonly DependencyProperty XAxisUnitOfMeasureLabelProperty = DependencyProperty.Register("XAxisUnitOfMeasureLabel", typeof(string),
			typeof(BaseGainChartControl),
			new FrameworkPropertyMetadata("Hz", OnDependencyPropertyChanged));

		/// <summary>
		/// Dependency Property for YAxisLabelSide.
		/// /// </summary>
		/// <value>The YAxisLabelSide.</value>
		/// <remarks></remarks>
		public static readonly DependencyProperty YAxisLabelSideProperty = DependencyProperty.Register("YAxisLabelSide", typeof(YAxisDisplay),
			typeof(BaseGainChartControl),
			new FrameworkPropertyMetadata(YAxisDisplay.Left, OnDependencyPropertyChanged));

		/// <summary>
		/// Dependency Property for YAxisLabel.
		/// /// </summary>
		/// <value>The YAxisLabel.</value>
		/// <remarks></remarks>
		public static readonly DependencyProperty YAxisLabelProperty = DependencyProperty.Register("YAxisLabel", typeof(string),
			typeof(BaseGainChartControl),
			new FrameworkPropertyMetadata(string.Empty, OnDependencyPropertyChanged));

		/// <summary>
		/// Dependency Property for YAxisUnitOfMeasureLabelProperty.
		/// /// </summary>
		/// <value>The YAxisUnitOfMeasureLabelProperty.</value>
		/// <remarks></remarks>
		public static readonly DependencyProperty YAxisUnitOfMeasureLabelProperty = DependencyProperty.Register("YAxisUnitOfMeasureLabel", typeof(string),
			typeof(BaseGainChartControl),
			new FrameworkPropertyMetadata("dB", OnDependencyPropertyChanged));

		/// <summary>
		/// Dependency Property for IsNordic.
		/// </summary>
		public static readonly DependencyProperty IsNordicProperty = DependencyProperty.Register("IsNordic", typeof(bool),
			typeof(BaseGainChartControl),
			new FrameworkPropertyMetadata(false, OnDependencyPropertyChanged));

		#region Tick Items

		/// <summary>
		/// Background brush color for selected chart item
		/// </summary>
		public static readonly DependencyProperty TicksBackgroundProperty = DependencyProperty.Register("TicksBackground", typeof(Brush),
			typeof(BaseGainChartControl),
			new FrameworkPropertyMetadata(Brushes.Transparent, OnDependencyPropertyChanged));

		/// <summary>
		/// Foreground brush color for selected item
		/// </summary>
		public static readonly DependencyProperty TicksForegroundProperty = DependencyProperty.Register("TicksForeground", typeof(Brush),
			typeof(BaseGainChartControl),
			new FrameworkPropertyMetadata(Brushes.Black, OnDependencyPropertyChanged));

		// We need to interchange between frequencies and intensity depending on which graph
		/// <summary>
		/// Identifies the X axis frequencies dependency property.
		/// </summary>
		public static readonly DependencyProperty XAxisFrequenciesProperty = DependencyProperty.Register("XAxisFrequencies", typeof(List<int>),
			typeof(BaseGainChartControl),
			new FrameworkPropertyMetadata(_frequencies, OnDependencyPropertyChanged));

		/// <summary>
		/// Identifies the X axis dashed frequencies dependency property.
		/// </summary>
		public static readonly DependencyProperty XAxisDashedFrequenciesProperty = DependencyProperty.Register("XAxisDashedFrequencies", typeof(List<int>),
			typeof(BaseGainChartControl),
			new FrameworkPropertyMetadata(_dashedFrequencies, OnDependencyPropertyChanged));

		/// <summary>
		/// Identifies the X axis Input Levels dependency property.
		/// </summary>
		public static readonly DependencyProperty XAxisdB_SPLsProperty = DependencyProperty.Register("XAxisdB_SPLs", typeof(List<int>),
			typeof(BaseGainChartControl),
			new FrameworkPropertyMetadata(_dbSPLs, OnDependencyPropertyChanged));

		/// <summary>
		/// Identifies the X axis dashed Input Levels dependency property.
		/// </summary>
		public static readonly DependencyProperty XAxisDasheddB_SPLsProperty = DependencyProperty.Register("XAxisDasheddB_SPLs", typeof(List<int>),
			typeof(BaseGainChartControl),
			new FrameworkPropertyMetadata(_dasheddbSPLs, OnDependencyPropertyChanged));

		/// <summary>
		/// Identifies the X axis content dependency property.
		/// /// </summary>
		public static readonly DependencyProperty XAxisContentProperty = DependencyProperty.Register("XAxisContent", typeof(XAxisContentType),
			typeof(BaseGainChartControl),
			new FrameworkPropertyMetadata(XAxisContentType.Frequencies, OnDependencyPropertyChanged));

		/// <summary>
		/// Identifies the X axis scale dependency property.
		/// /// </summary>
		public static readonly DependencyProperty XAxisScaleProperty = DependencyProperty.Register("XAxisScale", typeof(XAxisScaleType),
			typeof(BaseGainChartControl),
			new FrameworkPropertyMetadata(XAxisScaleType.Logarithmic, OnDependencyPropertyChanged));

		/// <summary>
		/// Dependency property for the top of the Y axis
		/// </summary>
		/// <remarks>[Ignore</remarks>
		public static readonly DependencyProperty YAxis_Top_dBProperty = DependencyProperty.Register("YAxis_Top_dB", typeof(int),
			typeof(BaseGainChartControl),
			new FrameworkPropertyMetadata(-10, OnDependencyPropertyChanged));

		/// <summary>
		/// Dependency property for the bottom of the Y axis
		/// </summary>
		/// <remarks>[Ignore</remarks>
		public static readonly DependencyProperty YAxis_Bottom_dBProperty = DependencyProperty.Register("YAxis_Bottom_dB", typeof(int),
			typeof(BaseGainChartControl),
			new FrameworkPropertyMetadata(120, OnDependencyPropertyChanged));

		/// <summary>
		/// Dependency property for the Y axis tick increment
		/// </summary>
		/// <remarks></remarks>
		public static readonly DependencyProperty YTickIncrementProperty = DependencyProperty.Register("YTickIncrement", typeof(YTickIncrement),
			typeof(BaseGainChartControl),
			new FrameworkPropertyMetadata(YTickIncrement.Ten, OnDependencyPropertyChanged));
		#endregion Tick Items

		#endregion Dependency Properties

		/// <summary>
		/// Forwards a dependency property change to the chart control.
		/// </summary>
		private static void OnDependencyPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			// Every registered property routes through here. The derived chart decides in
			// OnBaseDependencyPropertyChanged what to redraw.
			if (d is BaseGainChartControl)
			{
				((BaseGainChartControl)d).OnBaseDependencyPropertyChanged(d, e);
			}
		}

		#endregion Constructor and Dependency Property definitions

		#region CLR Properties

		/// <summary>
		/// Gets the max intensity.
		/// </summary>
		/// <value>The max intensity.</value>
		public double MaxIntensity
		{
			get
			{
				// The Y axis may run in either direction. Returning the larger of top and bottom
				// keeps MaxIntensity independent of orientation; with the defaults, -10 and 120,
				// it gives 120.
				if (YAxis_Bottom_dB < YAxis_Top_dB)
					return YAxis_Top_dB;
				else
					return YAxis_Bottom_dB;
			}
		}

		/// <summary>
		/// Gets the min intensity.
		/// </summary>
		/// <value>The min intensity.</value>
		public double MinIntensity
		{
			get
			{
				// This returns the smaller of top and bottom regardless of direction; with the
				// defaults it gives -10.
				if (YAxis_Bottom_dB < YAxis_Top_dB)
					return YAxis_Bottom_dB;
				else
					return YAxis_Top_dB;
			}
		}

		/// <summary>
		/// Gets the max frequency.
		/// </summary>
		/// <value>The max frequency.</value>
		public int MaxFrequency
		{
			get
			{
				// When the X axis shows input levels, these "frequency" bounds actually hold the
				// first and last dB SPL values.
				if (XAxisContent == XAxisContentType.Frequencies)
				{
					// An empty or null list gives int.MaxValue, so callers see an unbounded range
					// instead of an exception.
					if ((XAxisFrequencies == null) || (XAxisFrequencies.Count < 1))
						return int.MaxValue;

					return XAxisFrequencies[XAxisFrequencies.Count - 1];
				}
				else
				{
					if ((XAxisdB_SPLs == null) || (XAxisdB_SPLs.Count < 1))
						return int.MaxValue;

					return XAxisdB_SPLs[XAxisdB_SPLs.Count - 1];
				}
			}
		}

		/// <summary>
		/// Gets the min frequency.
		/// </summary>
		/// <value>The min frequency.</value>
		public int MinFrequency
		{
			get
			{
				if (XAxisContent == XAxisContentType.Frequencies)
				{
					// An empty or null list gives int.MinValue, mirroring MaxFrequency.
					if ((XAxisFrequencies == null) || (XAxisFrequencies.Count < 1))
						return int.MinValue;

					return XAxisFrequencies[0];
				}
				else
				{
					if ((XAxisdB_SPLs == null) || (XAxisdB_SPLs.Count < 1))
						return int.MinValue;

					return XAxisdB_SPLs[0];
				}
			}
		}

		/// <summary>
		/// Gets or sets the width of the label column.
		/// </summary>
		public double ColLabelWidth { get; set; }

		/// <summary>
		/// Gets or sets the width of the tick column.
		/// </summary>
		public double ColTickWidth { get; set; }

		/// <summary>
		/// Gets or sets the height of the tick row.
		/// </summary>
		public double RowTickHeight { get; set; }

		/// <summary>
		/// Gets or sets the height of the label row.
		/// </summary>
		public double RowLabelHeight { get; set; }

		#endregion CLR Properties

		#region Controller section
		#region Dependency Property References

		/// <summary>
		/// Gets or sets the chart background.
		/// </summary>
		/// <value>The chart background.</value>
		/// <remarks></remarks>
		public Brush ChartBackground
		{
			get { return (Brush)GetValue(ChartBackgroundProperty); }
			set { SetValue(ChartBackgroundProperty, value); }
		}

		/// <summary>
		/// Gets or sets the chart border color.
		/// /// </summary>
		/// <value>The chart border color.</value>
		/// <remarks></remarks>
		public Brush ChartBorderColor
		{
			get { return (Brush)GetValue(ChartBorderColorProperty); }
			set { SetValue(ChartBorderColorProperty, value); }
		}

		/// <summary>
		/// Gets or sets the chart border thickness.
		/// /// </summary>
		/// <value>The chart border thickness.</value>
		/// <remarks></remarks>
		public double ChartBorderThickness
		{
			get { return (double)GetValue(ChartBorderThicknessProperty); }
			set { SetValue(ChartBorderThicknessProperty, value); }
		}

		/// <summary>
		/// Gets or sets the color of the chart lines.
		/// /// </summary>
		/// <value>The color of the chart lines.</value>
		/// <remarks></remarks>
		public Brush ChartLinesColor
		{
			get { return (Brush)GetValue(ChartLinesColorProperty); }
			set { SetValue(ChartLinesColorProperty, value); }
		}

		/// <summary>
		/// Gets or sets the chart lines thickness.
		/// /// </summary>
		/// <value>The chart lines thickness.</value>
		/// <remarks></remarks>
		public double ChartLinesThickness
		{
			get { return (double)GetValue(ChartLinesThicknessProperty); }
			set { SetValue(ChartLinesThicknessProperty, value); }
		}

		/// <summary>
		/// Gets or sets the chart left column margin.
		/// /// </summary>
		/// <value>The chart left column margin.</value>
		/// <remarks></remarks>
		public GridLength ChartLeftColumnMargin
		{
			get { return (GridLength)GetValue(ChartLeftColumnMarginProperty); }
			set { SetValue(ChartLeftColumnMarginProperty, value); }
		}

		/// <summary>
		/// Gets or sets the chart right column margin.
		/// /// </summary>
		/// <value>The chart right column margin.</value>
		/// <remarks></remarks>
		public GridLength ChartRightColumnMargin
		{
			get { return (GridLength)GetValue(ChartRightColumnMarginProperty); }
			set { SetValue(ChartRightColumnMarginProperty, value); }
		}

		/// <summary>
		/// Gets or sets the chart up row margin.
		/// /// </summary>
		/// <value>The chart up row margin.</value>
		/// <remarks></remarks>
		public GridLength ChartUpRowMargin
		{
			get { return (GridLength)GetValue(ChartUpRowMarginProperty); }
			set { SetValue(ChartUpRowMarginProperty, value); }
		}

		/// <summary>
		/// Gets or sets the chart down row margin.
		/// /// </summary>
		/// <value>The chart down row margin.</value>
		/// <remarks></remarks>
		public GridLength ChartDownRowMargin
		{
			get { return (GridLength)GetValue(ChartDownRowMarginProperty); }
			set { SetValue(ChartDownRowMarginProperty, value); }
		}

		/// <summary>
		/// Gets or sets a value indicating whether [display xy axis ticks].
		/// /// </summary>
		/// <value><c>true</c> if [display xy axis ticks]; otherwise, <c>false</c>.</value>
		/// <remarks></remarks>
		public bool DisplayXYAxisTicks
		{
			get { return (bool)GetValue(DisplayXYAxisTicksProperty); }
			set { SetValue(DisplayXYAxisTicksProperty, value); }
		}

		/// <summary>
		/// Gets or sets a value indicating whether [display xy axis labels].
		/// /// </summary>
		/// <value><c>true</c> if [display xy axis labels]; otherwise, <c>false</c>.</value>
		/// <remarks></remarks>
		public bool DisplayXYAxisLabels
		{
			get { return (bool)GetValue(DisplayXYAxisLabelsProperty); }
			set { SetValue(DisplayXYAxisLabelsProperty, value); }
		}

		/// <summary>
		/// Gets or sets a value indicating whether [display unit of measure labels].
		/// /// </summary>
		/// <value><c>true</c> if [Unit of Measure Labels]; otherwise, <c>false</c>.</value>
		/// <remarks></remarks>
		public bool DisplayUnitOfMeasureLabels
		{
			get { return (bool)GetValue(DisplayUnitOfMeasureLabelsProperty); }
			set { SetValue(DisplayUnitOfMeasureLabelsProperty, value); }
		}

		/// <summary>
		/// Gets or sets a value indicating whether [display grid lines].
		/// /// </summary>
		/// <value><c>true</c> if [display grid lines]; otherwise, <c>false</c>.</value>
		/// <remarks></remarks>
		public bool DisplayGridLines
		{
			get { return (bool)GetValue(DisplayGridLinesProperty); }
			set { SetValue(DisplayGridLinesProperty, value); }
		}

		public bool DisplayHighlightedFrequencies
		{
			get { return (bool)GetValue(DisplayHighlightedFrequenciesProperty); }
			set { SetValue(DisplayHighlightedFrequenciesProperty, value); }
		}

		/// <summary>
		/// Gets or sets the color of the highlighted frequencies rectangles.
		/// </summary>
		/// <value>The color</value>
		public Brush HighlightedFrequenciesFill
		{
			get { return (Brush)GetValue(HighlightedFrequenciesFillProperty); }
			set { SetValue(HighlightedFrequenciesFillProperty, value); }
		}

		/// <summary>
		/// Gets or sets the opacity of the highlighted frequencies rectangles. range [0-1]
		/// </summary>
		/// <value>The opacity</value>
		public double HighlightedFrequenciesOpacity
		{
			get { return (double)GetValue(HighlightedFrequenciesOpacityProperty); }
			set { SetValue(HighlightedFrequenciesOpacityProperty, value); }
		}

		/// <summary>
		/// Gets or sets the event duration.
		/// </summary>
		/// <value>if value is negative, never fade; otherwise, fade after 'duration'</value>
		public int HighlightedFrequenciesDuration
		{
			get { return (int)GetValue(HighlightedFrequenciesDurationProperty); }
			set { SetValue(HighlightedFrequenciesDurationProperty, value); }
		}

		/// <summary>
		/// Gets or sets the highlighted frequencies.
		/// </summary>
		/// <value>The IEnumerable list of the highlighted frequencies.</value>
		public IEnumerable<double> HighlightedFrequencies
		{
			get { return (IEnumerable<double>)GetValue(HighlightedFrequenciesProperty); }
			set { SetValue(HighlightedFrequenciesProperty, value); }
		}

		/// <summary>
		/// Gets or sets the X axis label side.
		/// </summary>
		/// <value>The XAxisLabelSide.</value>
		/// <remarks></remarks>
		public XAxisDisplay XAxisLabelSide
		{
			get { return (XAxisDisplay)GetValue(XAxisLabelSideProperty); }
			set { SetValue(XAxisLabelSideProperty, value); }
		}

		/// <summary>
		/// Gets or sets the X axis label.
		/// /// </summary>
		/// <value>The XAxisLabel.</value>
		/// <remarks></remarks>
		public string XAxisLabel
		{
			get { return (string)GetValue(XAxisLabelProperty); }
			set { SetValue(XAxisLabelProperty, value); }
		}

		/// <summary>
		/// Gets or sets the X axis label unit of measure.
		/// /// </summary>
		/// <value>The XAxisUnitOfMeasureLabel.</value>
		/// <remarks></remarks>
		public string XAxisUnitOfMeasureLabel
		{
			get { return (string)GetValue(XAxisUnitOfMeasureLabelProperty); }
			set { SetValue(XAxisUnitOfMeasureLabelProperty, value); }
		}

		/// <summary>
		/// Gets or sets the Y axis label side.
		/// /// </summary>
		/// <value>
		/// The YAxisLabelSide.
		/// </value>
		/// <remarks></remarks>
		public YAxisDisplay YAxisLabelSide
		{
			get { return (YAxisDisplay)GetValue(YAxisLabelSideProperty); }
			set { SetValue(YAxisLabelSideProperty, value); }
		}

		/// <summary>
		/// Gets or sets the Y axis label.
		/// /// </summary>
		/// <value>The YAxisLabel.</value>
		/// <remarks></remarks>
		public string YAxisLabel
		{
			get { return (string)GetValue(YAxisLabelProperty); }
			set { SetValue(YAxisLabelProperty, value); }
		}

		/// <summary>
		/// Gets or sets the Y axis label unit of measure.
		/// /// </summary>
		/// <value>The YAxisUnitOfMeasureLabel.</value>
		/// <remarks></remarks>
		public string YAxisUnitOfMeasureLabel
		{
			get { return (string)GetValue(YAxisUnitOfMeasureLabelProperty); }
			set { SetValue(YAxisUnitOfMeasureLabelProperty, value); }
		}

		/// <summary>
		/// Gets or sets a value indicating whether to display the chart as nordic type
		/// </summary>
		/// <value><c>true</c> if is nordic; otherwise, <c>false</c>.</value>
		public bool IsNordic
		{
			get { return (bool)GetValue(IsNordicProperty); }
			set { SetValue(IsNordicProperty, value); }
		}

		#region Tick Items

		/// <summary>
		/// Gets or sets the ticks background.
		/// </summary>
		/// <value>The ticks background.</value>
		public Brush TicksBackground
		{
			get { return (Brush)GetValue(TicksBackgroundProperty); }
			set { SetValue(TicksBackgroundProperty, value); }
		}

		/// <summary>
		/// Gets or sets the ticks foreground.
		/// </summary>
		/// <value>The ticks foreground.</value>
		public Brush TicksForeground
		{
			get { return (Brush)GetValue(TicksForegroundProperty); }
			set { SetValue(TicksForegroundProperty, value); }
		}

		// We need to interchange between frequencies and intensity depending on which graph
		/// <summary>
		/// Gets or sets the X axis frequencies.
		/// </summary>
		public List<int> XAxisFrequencies
		{
			get { return (List<int>)GetValue(XAxisFrequenciesProperty); }
			set { SetValue(XAxisFrequenciesProperty, value); }
		}

		/// <summary>
		/// Gets or sets the X axis dashed frequencies.
		/// </summary>
		public List<int> XAxisDashedFrequencies
		{
			get { return (List<int>)GetValue(XAxisDashedFrequenciesProperty); }
			set { SetValue(XAxisDashedFrequenciesProperty, value); }
		}

		/// <summary>
		/// Gets or sets the X axis Input Levels.
		/// </summary>
		public List<int> XAxisdB_SPLs
		{
			get { return (List<int>)GetValue(XAxisdB_SPLsProperty); }
			set { SetValue(XAxisdB_SPLsProperty, value); }
		}

		/// <summary>
		/// Gets or sets the X axis dashed Input Levels.
		/// </summary>
		public List<int> XAxisDasheddB_SPLs
		{
			get { return (List<int>)GetValue(XAxisDasheddB_SPLsProperty); }
			set { SetValue(XAxisDasheddB_SPLsProperty, value); }
		}

		/// <summary>
		/// Gets or sets the X axis.
		/// /// </summary>
		/// <value>The X axis.</value>
		/// <remarks></remarks>
		public XAxisContentType XAxisContent
		{
			get { return (XAxisContentType)GetValue(XAxisContentProperty); }
			set { SetValue(XAxisContentProperty, value); }
		}

		/// <summary>
		/// Gets or sets the X axis scale.
		/// /// </summary>
		/// <value>The X axis scale.</value>
		/// <remarks></remarks>
		public XAxisScaleType XAxisScale
		{
			get { return (XAxisScaleType)GetValue(XAxisScaleProperty); }
			set { SetValue(XAxisScaleProperty, value); }
		}

		/// <summary>
		/// Gets or sets the top of the Y axis
		/// </summary>
		public int YAxis_Top_dB
		{
			get { return (int)GetValue(YAxis_Top_dBProperty); }
			set { SetValue(YAxis_Top_dBProperty, value); }
		}

		/// <summary>
		/// Gets or sets the bottom of the Y axis
		/// </summary>
		public int YAxis_Bottom_dB
		{
			get { return (int)GetValue(YAxis_Bottom_dBProperty); }
			set { SetValue(YAxis_Bottom_dBProperty, value); }
		}

		/// <summary>
		/// Gets or sets the Y Tick Display (psychoacoustic models change by 5dB, etc.) /// </summary>
		/// <value>The Y tick increment.</value>
		/// <remarks></remarks>
		public YTickIncrement YTickIncrement
		{
			get { return (YTickIncrement)GetValue(YTickIncrementProperty); }
			set { SetValue(YTickIncrementProperty, value); }
		}
		#endregion Tick Items
		#region Protected Fields

		protected double _NordicScaleX = 1;
		protected double _NordicScaleY = 1;

		#endregion Protected Fields
		#endregion dependency property references

		#region Drawing Properties

		protected ChartAxisTick[] xTicks;
		protected List<ChartAxisTick> yTicks;
		#endregion Drawing Properties

		#region Drawing - Auto Set Grid Properties
		// Sets the sides of the grid after creates the margin of the chart relative to the grid.
		// -------------------------
		//|------------------------|
		//|   Chart                |
		//||------------------------
		protected double GridSideLeft;

		protected double GridSideRight;

		protected double GridSideTop;

		protected double GridSideBottom;

		/// <summary>
		/// This is a fraction of the control's rendered width and sets the half-width of a single
		/// highlight band.
		/// </summary>
		protected const double HighlightedFrequencyWidth = 0.01;
		/// <summary>
		/// The _ default nordic upper octave freq
		/// </summary>
		protected const double _NordicUpperOctaveFreq = 2000;
		/// <summary>
		/// The _ default nordic lower octave freq
		/// </summary>
		protected const double _NordicLowerOctaveFreq = 1000;
		/// <summary>
		/// The _ default nordic spacing between properties
		/// /// </summary>
		protected const double _NordicdBSpan = 20;
		/// <summary>
		/// The _ default def chart left and right space
		/// /// </summary>
		protected const double _InitialChartXMargin = 1;
		/// <summary>
		/// The _ default Chart up row and down row space
		/// </summary>
		protected const double _InitialChartYMargin = 2;
		#endregion Drawing - Auto Set Grid Properties

		#region Reference and Identifying Tools
		/// <summary>
		/// Adjust to different margins if certain properties do not apply.
		/// </summary>
		/// <param name="needsReDraw">if set to <c>true</c> [needs re draw].</param>
		protected void ReSetMarginsToNonNordic(ref bool needsReDraw)
		{
			// Only the numeric Value is compared, not the unit. A margin of 1 pixel counts as
			// already reset and keeps its pixel unit.
			if (ChartLeftColumnMargin.Value != _InitialChartXMargin || ChartRightColumnMargin.Value != _InitialChartXMargin)
			{
				// The flag is only ever raised, never cleared, so a caller can accumulate it
				// across several checks. Assigning the margins triggers the property-changed
				// callback as well.
				needsReDraw = true;
				ChartLeftColumnMargin = new GridLength(_InitialChartXMargin, GridUnitType.Star);
				ChartRightColumnMargin = new GridLength(_InitialChartXMargin, GridUnitType.Star);
			}
			if (ChartUpRowMargin.Value != _InitialChartYMargin || ChartDownRowMargin.Value != _InitialChartYMargin)
			{
				needsReDraw = true;
				ChartUpRowMargin = new GridLength(_InitialChartYMargin, GridUnitType.Star);
				ChartDownRowMargin = new GridLength(_InitialChartYMargin, GridUnitType.Star);
			}
		}

		/// <summary>
		/// Gets the type of the hz display.
		/// </summary>
		/// <param name="hz">The hz.</param>
		/// <returns></returns>
		protected static ChartAxisTick.DisplayType GetHzDisplayType(int hz)
		{
			// 750, 1500, 3000, 6000 and 10000 are dashed, and 0 and 16000 get no line. Every other
			// value is solid, including frequencies outside the defaults.
			if (_dashedFrequencies.Contains(hz))
			{
				return ChartAxisTick.DisplayType.Dashed;
			}
			else if ((hz != 0) && (hz != 16000))
			{
				return ChartAxisTick.DisplayType.Solid;
			}
			else
			{
				return ChartAxisTick.DisplayType.None;
			}
		}

		/// <summary>
		/// Gets the type of the input level display.
		/// </summary>
		/// <param name="val">Amount in Db.</param>
		/// <returns></returns>
		protected static ChartAxisTick.DisplayType GetInputLevelDisplayType(int val)
		{
			if (_dasheddbSPLs.Contains(val))
			{
				return ChartAxisTick.DisplayType.Dashed;
			}
			else
			{
				return ChartAxisTick.DisplayType.Solid;
			}
		}

		/// <summary>
		/// Sets the axis dependent on the content type passed in p.
		/// </summary>
		/// <param name="p">XAxisContentType for frequency or input level.</param>
		protected void SetAxis(XAxisContentType p)
		{
			// Frequencies are plotted on a logarithmic scale and input levels on a linear one.
			// Calling this overwrites any XAxisScale that was set explicitly.
			XAxisScale = p == XAxisContentType.Frequencies ? XAxisScaleType.Logarithmic : XAxisScaleType.Linear;
		}

		#endregion Reference and Identifying Tools

		#region Loading Properties

		/// <summary>
		/// Loads the X ticks.
		/// </summary>
		protected void LoadXTicks()
		{
			if (XAxisContent == XAxisContentType.Frequencies)
			{
				// The array length follows the list exactly and its order is kept. MinFrequency
				// and MaxFrequency read the first and last entries, so the list is expected to be
				// ascending. A null list throws here; the min and max getters guard against null,
				// but this does not.
				xTicks = new ChartAxisTick[XAxisFrequencies.Count];

				for (int i = 0; i < XAxisFrequencies.Count; i++)
				{
					ChartAxisTick chartAxisTick = new ChartAxisTick();
					chartAxisTick.Value = XAxisFrequencies[i];
					// The dashed style is decided from the fixed static list, not from
					// XAxisDashedFrequencies. Changing that property does not alter the styling.
					chartAxisTick.Display = GetHzDisplayType(XAxisFrequencies[i]);
					chartAxisTick.Name = ChartMathLib.GetHzDisplayName(XAxisFrequencies[i]);
					xTicks[i] = chartAxisTick;
				}
			}
			else
			{
				xTicks = new ChartAxisTick[XAxisdB_SPLs.Count];

				for (int i = 0; i < XAxisdB_SPLs.Count; i++)
				{
					ChartAxisTick chartAxisTick = new ChartAxisTick();
					chartAxisTick.Value = XAxisdB_SPLs[i];
					// Likewise, dashed input levels come from the fixed static list, not from
					// XAxisDasheddB_SPLs.
					chartAxisTick.Display = GetInputLevelDisplayType(XAxisdB_SPLs[i]);
					chartAxisTick.Name = (XAxisdB_SPLs[i]).ToString();
					xTicks[i] = chartAxisTick;
				}
			}
		}

		/// <summary>
		/// Loads the Y ticks.
		/// </summary>
		protected void LoadYTicks()
		{
			yTicks = new List<ChartAxisTick>();

			if (YAxis_Bottom_dB > YAxis_Top_dB)
			{
				// The top is numerically lower, so ticks ascend from top to bottom. The defaults,
				// -10 to 120 in steps of 10, give 14 ticks: -10, 0, …, 120. The +1 makes the
				// bottom value inclusive. A bottom that is not on the step grid is skipped; for
				// example, -10 to 115 step 10 ends at 110.
				for (int amplitude = YAxis_Top_dB; amplitude < (YAxis_Bottom_dB + 1); amplitude += (int)YTickIncrement)
				{
					ChartAxisTick chartAxisTick = new ChartAxisTick();
					// The invariant culture keeps minus signs and digits the same for every UI
					// locale.
					chartAxisTick.Name = amplitude.ToString(CultureInfo.InvariantCulture);
					chartAxisTick.Value = amplitude;
					chartAxisTick.Display = ChartAxisTick.DisplayType.Solid;
					yTicks.Add(chartAxisTick);
				}
			}
			else
			{
				// The top is higher or equal, so ticks descend, and the bottom is inclusive
				// through the -1. When top equals bottom, a single tick is produced. An increment
				// that casts to 0 would never end either loop.
				for (int amplitude = YAxis_Top_dB; amplitude > (YAxis_Bottom_dB - 1); amplitude -= (int)YTickIncrement)
				{
					ChartAxisTick chartAxisTick = new ChartAxisTick();
					chartAxisTick.Name = amplitude.ToString(CultureInfo.InvariantCulture);
					chartAxisTick.Value = amplitude;
					chartAxisTick.Display = ChartAxisTick.DisplayType.Solid;
					yTicks.Add(chartAxisTick);
				}
			}
		}

		#endregion Loading Properties

		/// <summary>
		/// Derived charts receive every property change here, including changes made during
		/// construction through the default metadata callbacks.
		/// </summary>
		protected abstract void OnBaseDependencyPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e);

		#region Highlighted Frequencies Properties

		/// <summary>
		/// Loads the highlights rectangles.
		/// </summary>
		public void HighlightFrequencies(Canvas mainChartCanvas, ChartCtrlProperties props)
		{
			// This returns with nothing drawn when highlighting is switched off or the property
			// has been set to null. The default value is an empty list, which falls through and
			// adds no rectangles.
			if (!DisplayHighlightedFrequencies || HighlightedFrequencies == null)
			{
				return;
			}

			// The sequence is materialised once, so that Count can be read without enumerating
			// HighlightedFrequencies again on every loop pass. A value that already implements
			// ICollection<double> is used as is.
			var sourceCollectionAsList = HighlightedFrequencies as ICollection<double> ?? new List<double>(HighlightedFrequencies);

			//Add a Rectangle for each freq
			foreach (double freq in HighlightedFrequencies)
			{
				// Calculate middle of highlight rectangle
				var xCoordColDefinition1 = ChartMathLib.ConvertHzToX(freq, props);

				// Calculate the index of highlighted frequency
				int index = XAxisFrequencies.FindIndex(p => p.ToString() == freq.ToString());

				// Calculate left rectangle border, considering: lowest display frequency, single frequency highlighted, other
				double left = props.FrequencyIndent;
				// The lowest displayed frequency has no left neighbour, so its band starts at the
				// frequency indent. The comparison is exact double equality against
				// props.MinFrequency.
				if (freq != props.MinFrequency)
				{
					// The band width depends on how many frequencies are highlighted in total and
					// on whether this one has a neighbouring tick. A single highlight gets a fixed narrow band around its X.
					// Several highlights each reach halfway to their neighbouring ticks.
					if (sourceCollectionAsList.Count == 1 || index < 1)
					{
						// The half-width is 1% of the control's rendered width, truncated to whole
						// pixels by Convert.ToInt32. For example, a RenderSize.Width of 850 gives
						// 8.5, which rounds to an 8 px half-width (banker's rounding). That is a
						// 16 px wide band.
						left = xCoordColDefinition1 - Convert.ToInt32(RenderSize.Width * HighlightedFrequencyWidth);
					}
					else
					{
						// With two or more highlights, the left edge is halfway to the previous
						// tick on XAxisFrequencies. This needs freq to be an exact member of that
						// list and not its first entry. The index comes from a string match, so
						// 1000.0 matches the tick 1000, but 1000.5 matches nothing and gives -1.
						var chartLeftColWidth = ChartMathLib.ConvertHzToX(XAxisFrequencies[index - 1], props);
						left = xCoordColDefinition1 - (xCoordColDefinition1 - chartLeftColWidth) / 2;
					}
				}

				// Calculate right rectangle border, considering: highest display frequency,single frequency highlighted, other
				double right = mainChartCanvas.ActualWidth - props.FrequencyIndent;
				// The highest displayed frequency has no right neighbour, so its band runs to the
				// canvas width minus the indent.
				if (freq != props.MaxFrequency)
				{
					if (sourceCollectionAsList.Count == 1 || index < 0 || index >= XAxisFrequencies.Count - 1)
					{
						right = xCoordColDefinition1 + Convert.ToInt32(RenderSize.Width * HighlightedFrequencyWidth);
					}
					else
					{
						// Likewise, the right edge is halfway to the next tick. For example, a
						// highlight at 1000 Hz with 1500 Hz next extends half the X distance
						// toward 1500. This needs freq not to be the last entry of
						// XAxisFrequencies.
						var chartRightColWidth = ChartMathLib.ConvertHzToX(XAxisFrequencies[index + 1], props);
						right = xCoordColDefinition1 + (chartRightColWidth - xCoordColDefinition1) / 2;
					}
				}

				// Add & animate the rectangle
				AddFreqencyRectangle(mainChartCanvas, left, right);
			}
		}

		/// <summary>
		/// Adds the frequency rectangle.
		/// </summary>
		/// <param name="mainChartCanvas">The main chart canvas.</param>
		/// <param name="left">The left border.</param>
		/// <param name="right">The right border</param>
		private void AddFreqencyRectangle(Canvas mainChartCanvas, double left, double right)
		{
			// Do not try add a rectangle if the canvas is not yet initialized
			if (mainChartCanvas.ActualWidth == 0)
			{
				// Before layout, ActualWidth is 0 and the rectangle height would be 0 too, so the
				// call adds nothing. A caller has to call HighlightFrequencies again after the
				// canvas has been measured.
				return;
			}

			var newRect = new Rectangle();
			// Every rectangle gets the same Name. Code that looks rectangles up by name cannot
			// tell them apart.
			newRect.Name = "newR";
			newRect.Height = mainChartCanvas.ActualHeight;
			// Math.Abs keeps the width non-negative when right falls left of left. WPF rejects a
			// negative Width.
			newRect.Width = Math.Abs(right - left);
			newRect.Fill = HighlightedFrequenciesFill;
			newRect.Opacity = HighlightedFrequenciesOpacity;
			mainChartCanvas.Children.Add(newRect);
			Canvas.SetTop(newRect, 0);
			Canvas.SetLeft(newRect, left);

			// A negative duration keeps the band at its set opacity indefinitely. Zero or more
			// fades it to fully transparent over that many whole seconds. With zero, it disappears
			// immediately.
			if (HighlightedFrequenciesDuration >= 0)
			{
				var _doubleAnim = new DoubleAnimation();
				_doubleAnim.From = HighlightedFrequenciesOpacity;
				_doubleAnim.To = 0;
				// The value is read as seconds. The default of 3 fades the band out over 3 s.
				_doubleAnim.Duration = new Duration(new TimeSpan(0, 0, 0, HighlightedFrequenciesDuration));

				// The animation overrides the local Opacity for as long as it holds. The rectangle
				// stays on the canvas after fading, transparent, until something clears the canvas
				// children.
				newRect.BeginAnimation(OpacityProperty, _doubleAnim);
			}
		}

		#endregion Highlighted Frequencies Properties

		/// <summary>
		/// Resets the X and Y ticks.
		/// </summary>
		protected void ResetTicks()
		{
			// After a reset the tick collections are null until LoadXTicks and LoadYTicks run
			// again, so readers have to check for null.
			xTicks = null;
			yTicks = null;
		}
		#endregion Controller section
	}
}
