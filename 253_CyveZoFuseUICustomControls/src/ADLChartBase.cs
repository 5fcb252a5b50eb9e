/*
 * Provides an abstract WPF chart base that keeps its data and appearance in dependency properties
 * and leaves the actual rendering to a subclass's Draw. Most property change callbacks call Draw.
 * The data point collection and each point's PropertyChanged are also hooked, so adding, removing
 * or editing a point redraws the chart too. Mouse events raised on data points reach the public
 * events through internal relay methods. SetProperties copies an ADLParameter into these
 * properties one at a time, so each changed value can cause its own redraw.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using CyveZo.Fuse.ADLEVFTCommon;
using CyveZo.Fuse.ADL;

namespace CyveZo.Fuse.UI.CustomControls
{
	public abstract class ADLChartBase : UserControl
	{
		/// <summary>
		/// Called from most change callbacks, from the collection handler and from every point
		/// edit. An override must therefore cope with being called many times in a row. It must
		/// also cope with partial state, such as labels or the Y range set while ADLDataPoints is
		/// still null or still holds the old collection.
		/// </summary>
		abstract public void Draw();

		/// <summary>
		/// Shared, mutable effect instance set up in the constructor. A Direction of 360 degrees
		/// points the same way as 0, and ShadowDepth offsets the shadow 3 units in that direction.
		/// </summary>
		public DropShadowEffect DropShadow = new DropShadowEffect();
		/// <summary>
		/// Infinite width and height, which a WPF Measure call treats as unconstrained. An element
		/// measured with it reports its full desired size. It is internal, so derived charts in the
		/// assembly can reuse it.
		/// </summary>
		internal Size measureSize = new Size(Double.PositiveInfinity, Double.PositiveInfinity);

		#region Constructor
		public ADLChartBase()
		{
			DropShadow.Direction = 360;
			DropShadow.Opacity = 0.395;
			DropShadow.ShadowDepth = 3;            
		}

		#endregion Constructor

		#region DependencyProperties

		#region ADLDataPoint
		public ADLDataPoints ADLDataPoints
		{
			get { return (ADLDataPoints)GetValue(ADLDataPointsProperty); }
			set { SetValue(ADLDataPointsProperty, value); }
		}
		public static readonly DependencyProperty ADLDataPointsProperty = DependencyProperty.Register("ADLDataPoints", typeof(ADLDataPoints), typeof(ADLChartBase), new UIPropertyMetadata(null, OnADLDataPointsChanged));
		/// <summary>
		/// Unhooks the old collection and its items and hooks the new ones, so a replaced
		/// collection stops triggering redraws. When the new value is null, the method returns
		/// before touching anything; otherwise it redraws once the new items are hooked.
		/// </summary>
		private static void OnADLDataPointsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			if (d == null || e.NewValue == null) return;
			var chart = d as ADLChartBase;
			var point = e.NewValue as ADLDataPoints;
			var oldPoints = e.OldValue as ADLDataPoints;

			if (chart == null || point == null) return;

			if (oldPoints != null)
			{
				oldPoints.CollectionChanged -= chart.ADLDataPoints_CollectionChanged;
				foreach (var i in oldPoints)
				{
					i.PropertyChanged -= chart.Chart_PropertyChanged;
				}
			}
			// By the time this callback runs, the property already holds e.NewValue, so
			// chart.ADLDataPoints is the same collection as point.
			chart.ADLDataPoints.CollectionChanged += chart.ADLDataPoints_CollectionChanged;
			foreach (var i in chart.ADLDataPoints)
			{
				i.PropertyChanged += chart.Chart_PropertyChanged;
			}
			chart.Draw();
		}
		#endregion ADLDataPoint

		#region DataPointBorderBrush
		public Brush DataPointBorderBrush
		{
			get { return (Brush)GetValue(DataPointBorderBrushProperty); }
			set { SetValue(DataPointBorderBrushProperty, value); }
		}
		/// <summary>
		/// Defaults to white. Changing it triggers a full redraw.
		/// </summary>
		public static readonly DependencyProperty DataPointBorderBrushProperty = DependencyProperty.Register("DataPointBorderBrush", typeof(Brush), typeof(ADLChartBase), new UIPropertyMetadata(Brushes.White, OnDataPointBorderBrushChanged));
		private static void OnDataPointBorderBrushChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var chart = d as ADLChartBase;
			if (chart != null)
				chart.Draw();
		}
		#endregion DataPointBorderBrush

		#region InnerBorderBrush
		public Brush InnerBorderBrush
		{
			get { return (Brush)GetValue(InnerBorderBrushProperty); }
			set { SetValue(InnerBorderBrushProperty, value); }
		}
		/// <summary>
		/// Registered without a change callback, so setting it does not call Draw. The new brush
		/// only appears once something else causes a redraw.
		/// </summary>
		public static readonly DependencyProperty InnerBorderBrushProperty = DependencyProperty.Register("InnerBorderBrush", typeof(Brush), typeof(ADLChartBase), new UIPropertyMetadata(Brushes.LightGray));
		#endregion InnerBorderBrush

		#region InnerBorderThickness
	    public Thickness InnerBorderThickness
		{
			get { return (Thickness)GetValue(InnerBorderThicknessProperty); }
			set { SetValue(InnerBorderThicknessProperty, value); }
		}
		/// <summary>
		/// Also has no change callback, so a new thickness takes effect only on the next redraw.
		/// </summary>
		public static readonly DependencyProperty InnerBorderThicknessProperty =    DependencyProperty.Register("InnerBorderThickness",    typeof(Thickness),    typeof(ADLChartBase),    new UIPropertyMetadata(new Thickness(0)));
		#endregion InnerBorderThickness

		#region NegativeNumberBrush
		public Brush NegativeNumberBrush
		{
			get { return (Brush)GetValue(NegativeNumberBrushProperty); }
			set { SetValue(NegativeNumberBrushProperty, value); }
		}
		/// <summary>
		/// Defaults to a dark red solid brush made from RGB 191, 36, 36.
		/// </summary>
		public static readonly DependencyProperty NegativeNumberBrushProperty = DependencyProperty.Register("NegativeNumberBrush", typeof(Brush), typeof(ADLChartBase), new UIPropertyMetadata(new SolidColorBrush(Color.FromRgb(191, 36, 36)), OnNegativeNumberBrushChanged));
		private static void OnNegativeNumberBrushChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var chart = d as ADLChartBase;
			if (chart != null)
				chart.Draw();
		}
		#endregion NegativeNumberBrush

		#region StrokeThickness
		public double StrokeThickness
		{
			get { return (double)GetValue(StrokeThicknessProperty); }
			set { SetValue(StrokeThicknessProperty, value); }
		}
		/// <summary>
		/// The default is written as (double)2 because WPF requires the metadata default to match
		/// the registered Double type exactly. An int literal would fail at registration.
		/// </summary>
		public static readonly DependencyProperty StrokeThicknessProperty = DependencyProperty.Register("StrokeThickness", typeof(Double), typeof(ADLChartBase), new UIPropertyMetadata((double)2, OnStrokeThicknessChanged));
		private static void OnStrokeThicknessChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var chart = d as ADLChartBase;
			if (chart != null)
				chart.Draw();
		}
		#endregion StrokeThickness

		#region XLabel
		public string XLabel
		{
			get { return (string)GetValue(XLabelProperty); }
			set { SetValue(XLabelProperty, value); }
		}
		public static readonly DependencyProperty XLabelProperty = DependencyProperty.Register("XLabel", typeof(string), typeof(ADLChartBase), new UIPropertyMetadata("X Label", OnXLabelChanged));
		private static void OnXLabelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var chart = d as ADLChartBase;
			if (chart != null)
				chart.Draw();
		}
		#endregion XLabel

		#region YLabel
		public string YLabel
		{
			get { return (string)GetValue(YLabelProperty); }
			set { SetValue(YLabelProperty, value); }
		}
		public static readonly DependencyProperty YLabelProperty = DependencyProperty.Register("YLabel", typeof(string), typeof(ADLChartBase), new UIPropertyMetadata("Y Label", OnYLabelChanged));
		private static void OnYLabelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var chart = d as ADLChartBase;
			if (chart != null)
				chart.Draw();
		}
		#endregion YLabel

		#region YMax
		public int YMax
		{
			get { return (int)GetValue(YMaxProperty); }
			set { SetValue(YMaxProperty, value); }
		}
		/// <summary>
		/// With the defaults, the Y range is 0 to 300 with 5 ticks. The three properties are
		/// independent, and nothing here checks that YMin stays below YMax.
		/// </summary>
		public static readonly DependencyProperty YMaxProperty = DependencyProperty.Register("YMax", typeof(int), typeof(ADLChartBase), new UIPropertyMetadata(300, OnYMaxChanged));
		private static void OnYMaxChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var chart = d as ADLChartBase;
			if (chart != null)
				chart.Draw();
		}
		#endregion YMax

		#region YMin
		public int YMin
		{
			get { return (int)GetValue(YMinProperty); }
			set { SetValue(YMinProperty, value); }
		}
		public static readonly DependencyProperty YMinProperty = DependencyProperty.Register("YMin", typeof(int), typeof(ADLChartBase), new UIPropertyMetadata(0, OnYMinChanged));
		private static void OnYMinChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var chart = d as ADLChartBase;
			if (chart != null)
				chart.Draw();
		}
		#endregion YMin

		#region YTickCount
		public int YTickCount
		{
			get { return (int)GetValue(YTickCountProperty); }
			set { SetValue(YTickCountProperty, value); }
		}
		public static readonly DependencyProperty YTickCountProperty = DependencyProperty.Register("YTickCount", typeof(int), typeof(ADLChartBase), new UIPropertyMetadata(5, OnYTickCountChanged));
		private static void OnYTickCountChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var chart = d as ADLChartBase;
			if (chart != null)
				chart.Draw();
		}
		#endregion YTickCount

		#endregion DependencyProperties

		#region Events

		public delegate void DataPointMouseLeaveEventHandler(object sender, MouseEventArgs e);
		public event DataPointMouseLeaveEventHandler DataPointMouseLeave;
		/// <summary>
		/// Forwards the original sender and event args unchanged, so a subscriber receives the
		/// element that raised the mouse event rather than the chart. The method is internal so it
		/// can be attached as a handler from within the assembly.
		/// </summary>
		internal void DataPoint_MouseLeave(object sender, MouseEventArgs e)
		{
			if (DataPointMouseLeave != null)
				DataPointMouseLeave(sender, e);
		}

		
		public delegate void DataPointMouseEnterEventHandler(object sender, MouseEventArgs e);
		public event DataPointMouseEnterEventHandler DataPointMouseEnter;
		internal void DataPoint_MouseEnter(object sender, MouseEventArgs e)
		{
			if (DataPointMouseEnter != null)
				DataPointMouseEnter(sender, e);
		}

		public delegate void DataPointClickedEventHandler(object sender, MouseButtonEventArgs e);
		public event DataPointClickedEventHandler DataPointClicked;

		/// <summary>
		/// Relays a mouse-down as DataPointClicked. No button filtering is done, so any button
		/// press is forwarded.
		/// </summary>
		internal void DataPoint_MouseDown(object sender, MouseButtonEventArgs e)
		{
			if (DataPointClicked != null)
				DataPointClicked(sender, e);
		}

		#endregion Events

		/// <summary>
		/// Keeps item subscriptions in step with the collection. For a Replace, the new items are
		/// hooked and the old ones are unhooked. For a Reset, both item lists are null, so only the
		/// redraw happens. Each item is cast to ADLDataPoint, so an item of another type would
		/// throw here.
		/// </summary>
		void ADLDataPoints_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			if (e.NewItems != null)
				foreach (ADLDataPoint i in e.NewItems)
				{
					i.PropertyChanged += Chart_PropertyChanged;
				}
			if (e.OldItems != null)
				foreach (ADLDataPoint i in e.OldItems)
				{
					i.PropertyChanged -= Chart_PropertyChanged;
				}
			Draw();
		}
		/// <summary>
		/// Redraws on any property change of any point, without looking at the property name.
		/// </summary>
		void Chart_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			Draw();
		}

		/// <summary>
		/// Assigns the properties one by one, and each one whose value changes fires its own Draw.
		/// For example, a parameter with YMax 100, YMin 10 and YTicks 4, applied to a chart at its
		/// defaults, redraws at least three times. The parameter itself must not be null.
		/// </summary>
		public void SetProperties(ADLParameter parameter)
		{
			XLabel = "";
			// When the parameter has no YLabel, the chart keeps whatever YLabel it already had,
			// while XLabel is always cleared to an empty string.
			if (parameter.YLabel != null)
				YLabel = parameter.YLabel.StringValue;
			// Setting the collection runs OnADLDataPointsChanged, which moves the subscriptions to
			// the new points and redraws. This happens before the Y range is applied, so that draw
			// still uses the previous YMax and YMin.
			ADLDataPoints = parameter.ADLDataPoints;
			YMax = parameter.YMax;
			YMin = parameter.YMin;
			YTickCount = parameter.YTicks;
		}
	}
}
