using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace CyveZo.Fuse.Charting
{
    /// <summary>
    /// A series of points (<see cref="SeriesPoint"/> items) on the chart's axes: each item's
    /// <see cref="SeriesItem"/> sits on the series' <see cref="ChartCanvas"/> at the point's X and Y,
    /// and once the canvas has arranged them <see cref="Points"/> holds their positions, in chart
    /// values, for the series' line.
    /// </summary>
    public class LineSeries : ItemsControl, IPlottable
    {
        public static readonly DependencyProperty YMinimumProperty = Chart.AddPropertyOwner(typeof(LineSeries), Chart.YMinimumProperty);
        public static readonly DependencyProperty YMaximumProperty = Chart.AddPropertyOwner(typeof(LineSeries), Chart.YMaximumProperty);
        public static readonly DependencyProperty YMappingModeProperty = Chart.AddPropertyOwner(typeof(LineSeries), Chart.YMappingModeProperty);
        public static readonly DependencyProperty YOrientationProperty = Chart.AddPropertyOwner(typeof(LineSeries), Chart.YOrientationProperty);
        public static readonly DependencyProperty XMinimumProperty = Chart.AddPropertyOwner(typeof(LineSeries), Chart.XMinimumProperty);
        public static readonly DependencyProperty XMaximumProperty = Chart.AddPropertyOwner(typeof(LineSeries), Chart.XMaximumProperty);
        public static readonly DependencyProperty XMappingModeProperty = Chart.AddPropertyOwner(typeof(LineSeries), Chart.XMappingModeProperty);
        public static readonly DependencyProperty XOrientationProperty = Chart.AddPropertyOwner(typeof(LineSeries), Chart.XOrientationProperty);

        private static readonly DependencyPropertyKey PointsPropertyKey =
            DependencyProperty.RegisterReadOnly("Points", typeof(PointCollection), typeof(LineSeries), new FrameworkPropertyMetadata(null));

        public static readonly DependencyProperty PointsProperty = PointsPropertyKey.DependencyProperty;

        static LineSeries()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(LineSeries), new FrameworkPropertyMetadata(typeof(LineSeries)));
            IsTabStopProperty.OverrideMetadata(typeof(LineSeries), new FrameworkPropertyMetadata(false));
        }

        public LineSeries()
        {
            ChartCanvas.AddChildrenArrangedHandler(this, (sender, e) => MakePoints());
        }

        public double YMinimum { get { return (double)GetValue(YMinimumProperty); } set { SetValue(YMinimumProperty, value); } }
        public double YMaximum { get { return (double)GetValue(YMaximumProperty); } set { SetValue(YMaximumProperty, value); } }
        public MappingMode YMappingMode { get { return (MappingMode)GetValue(YMappingModeProperty); } set { SetValue(YMappingModeProperty, value); } }
        public AxisOrientation YOrientation { get { return (AxisOrientation)GetValue(YOrientationProperty); } set { SetValue(YOrientationProperty, value); } }
        public double XMinimum { get { return (double)GetValue(XMinimumProperty); } set { SetValue(XMinimumProperty, value); } }
        public double XMaximum { get { return (double)GetValue(XMaximumProperty); } set { SetValue(XMaximumProperty, value); } }
        public MappingMode XMappingMode { get { return (MappingMode)GetValue(XMappingModeProperty); } set { SetValue(XMappingModeProperty, value); } }
        public AxisOrientation XOrientation { get { return (AxisOrientation)GetValue(XOrientationProperty); } set { SetValue(XOrientationProperty, value); } }

        public PointCollection Points
        {
            get { return (PointCollection)GetValue(PointsProperty); }
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new SeriesItem();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is SeriesItem;
        }

        /// <summary>
        /// A <see cref="SeriesPoint"/>'s container follows the point's X, Y and alignment.
        /// </summary>
        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);

            if (item is SeriesPoint)
            {
                BindingOperations.SetBinding(element, ChartCanvas.XProperty, new Binding("X") { Source = item });
                BindingOperations.SetBinding(element, ChartCanvas.YProperty, new Binding("Y") { Source = item });
                BindingOperations.SetBinding(element, ChartCanvas.DrawingAlignmentProperty, new Binding("DrawingAlignment") { Source = item });
            }
        }

        /// <summary>
        /// The line runs through the arranged items in item order.
        /// </summary>
        protected virtual void MakePoints()
        {
            var points = new PointCollection();
            foreach (object item in Items)
            {
                DependencyObject container = ItemContainerGenerator.ContainerFromItem(item);
                if (container != null)
                {
                    points.Add(GetPoint(item, container));
                }
            }

            SetPoints(points);
        }

        protected virtual Point GetPoint(object item, DependencyObject container)
        {
            return new Point(ChartCanvas.GetX(container), ChartCanvas.GetY(container));
        }

        protected void SetPoints(PointCollection points)
        {
            SetValue(PointsPropertyKey, points);
        }
    }
}
