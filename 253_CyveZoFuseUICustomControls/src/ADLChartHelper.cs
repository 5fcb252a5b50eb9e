/*
 * Raises PropertyChanged through WPF's weak-event PropertyChangedEventManager from one shared
 * proxy, and builds charts and chart thumbnails for ADL parameters. The Create methods make a pie,
 * line or bar chart and fill it through SetChartProperties. GetProgramIndex finds a data point in
 * the per-program pie of either grid, and UpdateSliceStatus uses that index to select or deselect
 * slices. CreateThumb enlarges a chart, shrinks it into a Viewbox and adds a border, a shadow and
 * a caption.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using System.Windows.Media;
using CyveZo.Fuse.ADL;
using CyveZo.Fuse.ADLEVFTCommon;
using CyveZo.Fuse.Common;

namespace CyveZo.Fuse.UI.CustomControls
{
	public class PropertyChangedEventManagerProxy
	{
		/// <summary>
		/// Created when the type is initialized, so the listener registration in the constructor
		/// runs once per application domain.
		/// </summary>
		static PropertyChangedEventManagerProxy _Singleton = new PropertyChangedEventManagerProxy();
		readonly NotifyPropertyChangedProxy _NotifyPropertyChangedProxy;
		readonly System.Windows.IWeakEventListener _WeakEventListener;

		PropertyChangedEventManagerProxy()
		{
			_NotifyPropertyChangedProxy = new NotifyPropertyChangedProxy();
			_WeakEventListener = new WeakListenerStub();
			// An empty property name subscribes the stub to changes of every property on the proxy
			// source; the fields keep both objects reachable while the manager refers to them
			// weakly.
			System.ComponentModel.PropertyChangedEventManager.AddListener(_NotifyPropertyChangedProxy, _WeakEventListener, string.Empty);
		}

		public void RaisePropertyChanged(object sender, string propertyName)
		{
			// Handlers receive the caller's sender, not the proxy object.
			_NotifyPropertyChangedProxy.Raise(sender, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
		}

		public static PropertyChangedEventManagerProxy Instance
		{
			get { return _Singleton; }
		}

		class NotifyPropertyChangedProxy : System.ComponentModel.INotifyPropertyChanged
		{
			public void Raise(object sender, System.ComponentModel.PropertyChangedEventArgs e)
			{
				if (PropertyChanged != null)
				{
					PropertyChanged(sender, e);
				}
			}

			/// <summary>
			/// The empty delegate keeps the event non-null from the start.
			/// </summary>
			public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged = delegate { };
		}

		class WeakListenerStub : System.Windows.IWeakEventListener
		{
			public bool ReceiveWeakEvent(Type managerType, object sender, EventArgs e)
			{
				// Reports every event as handled and otherwise ignores it.
				return true;
			}
		}
	}

	// helper to create charts
	public class ADLChartHelper
	{
		/// <summary>
		/// Selects slice i only when it equals programIndex and selectDataPoint is true, and
		/// deselects it otherwise. Example: programIndex 2 selects Paths[2], while i = 3 deselects
		/// Paths[3]; a null pie or an out-of-range i changes nothing.
		/// </summary>
		public static void UpdateSliceStatus(int programIndex, PieChart pie, int i, bool selectDataPoint)
		{
			if (pie != null && i < pie.Paths.Count)
			{
				if (i == programIndex && selectDataPoint)
					pie.SelectDataPoint(pie.Paths[i]);
				else
					pie.DeselectDataPoint(pie.Paths[i]);
			}
		}

		/// <summary>
		/// Matches by reference in the chart's ADLParameter data points; null arguments or no match
		/// give -1. The chart's DataContext must be an ADLParameter.
		/// </summary>
		private static int GetProgramIndex(PieChart chart,
			ADLDataPoint dataPoint)
		{
			if ((null != dataPoint) &&
				(null != chart))
			{
				ADLParameter param =
					chart.DataContext as ADLParameter;

				for (int i = 0; i < param.ADLDataPoints.Count; i++)
				{
					if (dataPoint == param.ADLDataPoints[i])
						return i;
				}
			}

			return -1;
		}

		/// <summary>
		/// Searches the right grid's pie first and checks the left grid only if that finds nothing.
		/// A child that is not a PieChart becomes null, giving -1.
		/// </summary>
		public static int GetProgramIndex(ADLDataPoint dataPoint,
			Grid rightChart, Grid leftChart, int useTimePerProgramPieChartIndex)
		{
			int programIndex = -1;

			if (rightChart.Children.Count > useTimePerProgramPieChartIndex)
				programIndex =
					GetProgramIndex(rightChart.Children[useTimePerProgramPieChartIndex] as PieChart,
						dataPoint);

			if ((programIndex < 0) &&
				(leftChart.Children.Count > useTimePerProgramPieChartIndex))
				programIndex =
					GetProgramIndex(leftChart.Children[useTimePerProgramPieChartIndex] as PieChart,
						dataPoint);

			return programIndex;
		}

		public static PieChart CreatePie(ADLParameter param)
		{
			PieChart pie = new PieChart();
			SetChartProperties(pie, param);

			return pie;
		}

		public static LineGraph CreateLineGraph(ADLParameter param)
		{
			LineGraph lg = new LineGraph();
			SetChartProperties(lg, param);

			return lg;
		}

		public static BarChart CreateBarChart(ADLParameter param)
		{
			BarChart bc = new BarChart();
			SetChartProperties(bc, param);

			return bc;
		}

		public static E2EChart CreateE2EChart(ADLPageViewModel vm)
		{
			return new E2EChart(vm.DirRight_DirLeft, vm.OmniRight_DirLeft,
				vm.DirRight_OmniLeft, vm.OmniRight_OmniLeft);
		}

		public static InvalidDataChart CreateInvalidDataChart(string param)
		{
			return new InvalidDataChart { Message = param };
		}

		public static void SetChartProperties(ADLChartBase chart, ADLParameter param)
		{
			// XLabel is always cleared, and YLabel keeps its current value when the parameter has
			// none.
			chart.XLabel = string.Empty;

			if (null != param.YLabel)
				chart.YLabel = param.YLabel.StringValue;

			chart.ADLDataPoints = param.ADLDataPoints;
			chart.YMax = param.YMax;
			chart.YMin = param.YMin;
			chart.YTickCount = param.YTicks;
		}

		public static Viewbox CreateViewBox(UIElement elem)
		{
			Viewbox vb = new Viewbox();
			vb.Height = 75;
			vb.Width = 125;
			vb.Child = elem;

			return vb;
		}

		public static UIElement CreateThumb(UIElement elem, ObjectName Name)
		{
			// The Viewbox scales this 450x300 chart uniformly into 125x75. The smaller factor,
			// 75/300 = 0.25, wins, so the chart shows at 112.5x75.
			if (elem is FrameworkElement)
			{
				FrameworkElement felem = (FrameworkElement)elem;
				felem.Height = 300;
				felem.Width = 450;
			}

			Viewbox vb = CreateViewBox(elem);

			vb.Margin = new Thickness(3);
			Border border = new Border();
			border.CornerRadius = new CornerRadius(3);
			border.BorderBrush = Brushes.White;
			border.BorderThickness = new Thickness(2);
			LinearGradientBrush lgb = new LinearGradientBrush(Colors.White, Colors.LightGray, 90);
			border.Background = lgb;
			border.Child = vb;
			border.VerticalAlignment = VerticalAlignment.Center;
			border.HorizontalAlignment = HorizontalAlignment.Center;
			DropShadowEffect dse = new DropShadowEffect();
			// A direction of 360 degrees equals 0, which casts the shadow to the right.
			dse.Direction = 360;
			dse.Opacity = .395;
			dse.ShadowDepth = 3;
			border.Effect = dse;
			StackPanel pane = new StackPanel();
			pane.Children.Add(border);

			Label lbl = new Label();
			lbl.Margin = new Thickness(0, 4, 0, 0);
			lbl.Content = Name;
			lbl.HorizontalAlignment = HorizontalAlignment.Center;
			lbl.HorizontalContentAlignment = HorizontalAlignment.Center;
			pane.Children.Add(lbl);

			// The result stacks the bordered chart above its centered caption.
			pane.VerticalAlignment = VerticalAlignment.Center;
			return pane;
		}
	}
}
