using System.Windows;

namespace CyveZo.Fuse.Charting
{
    /// <summary>
    /// A shape drawn in chart values. It shares the chart's axis ranges, mapping modes and
    /// orientations; each measure pass rebuilds its geometry (<see cref="CacheDefiningGeometry"/>),
    /// whose points <see cref="RemapPoint"/> maps onto the shape's own extent, as
    /// <see cref="ChartCanvas"/> maps its children.
    /// </summary>
    public abstract class Shape : System.Windows.Shapes.Shape, IPlottable
    {
        private const FrameworkPropertyMetadataOptions AxisOptions = FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsRender;

        public static readonly DependencyProperty YMinimumProperty = Chart.AddPropertyOwner(typeof(Shape), Chart.YMinimumProperty, AxisOptions);
        public static readonly DependencyProperty YMaximumProperty = Chart.AddPropertyOwner(typeof(Shape), Chart.YMaximumProperty, AxisOptions);
        public static readonly DependencyProperty YMappingModeProperty = Chart.AddPropertyOwner(typeof(Shape), Chart.YMappingModeProperty, AxisOptions);
        public static readonly DependencyProperty YOrientationProperty = Chart.AddPropertyOwner(typeof(Shape), Chart.YOrientationProperty, AxisOptions);
        public static readonly DependencyProperty XMinimumProperty = Chart.AddPropertyOwner(typeof(Shape), Chart.XMinimumProperty, AxisOptions);
        public static readonly DependencyProperty XMaximumProperty = Chart.AddPropertyOwner(typeof(Shape), Chart.XMaximumProperty, AxisOptions);
        public static readonly DependencyProperty XMappingModeProperty = Chart.AddPropertyOwner(typeof(Shape), Chart.XMappingModeProperty, AxisOptions);
        public static readonly DependencyProperty XOrientationProperty = Chart.AddPropertyOwner(typeof(Shape), Chart.XOrientationProperty, AxisOptions);

        private readonly IRangeAxis _LinearXAxis = new LinearAxis();
        private readonly IRangeAxis _LinearYAxis = new LinearAxis();
        private readonly IRangeAxis _LogarithmicXAxis = new LogarithmicAxis();
        private readonly IRangeAxis _LogarithmicYAxis = new LogarithmicAxis();

        public double YMinimum { get { return (double)GetValue(YMinimumProperty); } set { SetValue(YMinimumProperty, value); } }
        public double YMaximum { get { return (double)GetValue(YMaximumProperty); } set { SetValue(YMaximumProperty, value); } }
        public MappingMode YMappingMode { get { return (MappingMode)GetValue(YMappingModeProperty); } set { SetValue(YMappingModeProperty, value); } }
        public AxisOrientation YOrientation { get { return (AxisOrientation)GetValue(YOrientationProperty); } set { SetValue(YOrientationProperty, value); } }
        public double XMinimum { get { return (double)GetValue(XMinimumProperty); } set { SetValue(XMinimumProperty, value); } }
        public double XMaximum { get { return (double)GetValue(XMaximumProperty); } set { SetValue(XMaximumProperty, value); } }
        public MappingMode XMappingMode { get { return (MappingMode)GetValue(XMappingModeProperty); } set { SetValue(XMappingModeProperty, value); } }
        public AxisOrientation XOrientation { get { return (AxisOrientation)GetValue(XOrientationProperty); } set { SetValue(XOrientationProperty, value); } }

        /// <summary>
        /// Builds the geometry that <see cref="System.Windows.Shapes.Shape.DefiningGeometry"/> returns.
        /// </summary>
        protected abstract void CacheDefiningGeometry();

        protected override Size MeasureOverride(Size constraint)
        {
            CacheDefiningGeometry();
            return base.MeasureOverride(constraint);
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            // The mapping follows the shape's extent, so a new size rebuilds the geometry.
            InvalidateMeasure();
        }

        /// <summary>
        /// Maps a point in chart values to the shape's pixels (an explicit Width or Height wins over
        /// the actual one).
        /// </summary>
        protected Point RemapPoint(double x, double y)
        {
            var xAxis = (XMappingMode == MappingMode.Linear) ? _LinearXAxis : _LogarithmicXAxis;
            var yAxis = (YMappingMode == MappingMode.Linear) ? _LinearYAxis : _LogarithmicYAxis;

            xAxis.LogicalMinimum = XMinimum;
            xAxis.LogicalMaximum = XMaximum;
            xAxis.Orientation = XOrientation;
            xAxis.PhysicalMinimum = 0.0;
            xAxis.PhysicalMaximum = Width.IsNaN() ? ActualWidth : Width;
            yAxis.LogicalMinimum = YMinimum;
            yAxis.LogicalMaximum = YMaximum;
            yAxis.Orientation = YOrientation;
            yAxis.PhysicalMinimum = 0.0;
            yAxis.PhysicalMaximum = Height.IsNaN() ? ActualHeight : Height;

            return new Point(xAxis.LogicalToPhysical(x), yAxis.LogicalToPhysical(y));
        }
    }
}
